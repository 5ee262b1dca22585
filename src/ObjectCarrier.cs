/*
 * Lets a GameCharacter carry one object attached to a named bone. StartCarrying records the
 * object, switches idle and run animation variations and hands the object to its CarryableEntity.
 * It then makes its collider a trigger, places it by ball, sign or chest offsets and registers it
 * with ExplodeItems when present. EndCarrying and Throw undo this, returning carried characters to
 * the RandomTilemap. Positions come from inspector ItemOffset entries matched by item slot or
 * collectable name, with defaults when none match. Collectibles are taken from ObjectPool and
 * attached on their own path.
 */
using System;
using UnityEngine;

public class ObjectCarrier : MonoBehaviour {
	private bool _isCarrying;
	public bool isCarrying {
		get {
			return _isCarrying;
		}
	}

	public string animationVariation = "_Carry";
	public string carryingBone = "Arm_Upper_L";
	public GameObject[] startWithObjects;
	public float throwPower = 1f;
	public string throwAnimation = "throw";
	public string chestPostfix = "_treasurer";
	public bool carryChest;

	/// <summary>
	/// Cached in Awake, since StartCarrying checks for ExplodeItems on every call.
	/// </summary>
	private bool hasExploder;
	/// <summary>
	/// The object now carried; cleared by EndCarrying.
	/// </summary>
	private GameObject currentObject;
	private GameCharacter character;

	public ItemOffset[] itemOffsets;
	public ItemOffset collectableOffset;
	public ItemOffset bombOffset;
	public ItemOffset chestOffset;
	
	[System.Serializable]
	public class ItemOffset {
		public ItemSlot slot;
		public string collectableName;
		public Vector3 offset;
		public Vector3 rotation;
	}

	private void Awake() {
		character = GetComponent<GameCharacter>();
		hasExploder = GetComponent<ExplodeItems>() != null;
	}
	
	private void Start() {
		if (startWithObjects != null) {
			if (startWithObjects.Length > 0) {
				GameObject startObject = null;
				
				// A chest is spawned through RandomTilemap; otherwise one prefab from
				// startWithObjects is chosen at random. EndCarrying is the callback ExplodeItems
				// gets.
				if (carryChest) {
					startObject = RandomTilemap.instance.SpawnChest(((GameObject) Resources.Load("Prefabs/Objects/epic_chest_treasure_treasurer", typeof(GameObject))), transform.position, false);

					currentObject = startObject;
				} else {
					startObject = (GameObject)Instantiate(startWithObjects[UnityEngine.Random.Range(0, startWithObjects.Length)]);
				}
				
				if (startObject != null) {
					StartCarrying(startObject, EndCarrying);
				}
			}
		}
	}
	
	#region Throwing and putting down
	public void Throw() {
		// Kept in a local because EndCarrying clears currentObject.
		GameObject thrown = currentObject;
		thrown.transform.parent = RandomTilemap.instance.transform;
		EndCarrying(currentObject);
		thrown.transform.localScale = Vector3.one;
		Collectible collectible = thrown.GetComponent<Collectible>();
		if (collectible != null) {
			collectible.Grabbed(false);
		}
		
		if (thrown.rigidbody != null) {
			// A throwPower of 1 gives an impulse of 10 forward and 5 up.
			thrown.rigidbody.AddForce(transform.forward*10*throwPower + Vector3.up*5*throwPower, ForceMode.Impulse);
		}
	}

	public void EndCarrying(GameObject item) {
		// Null items are ignored.
		if (item == null) {
			return;
		}
		
		currentObject = null;

		CarryGameCharacter(item, false);
		CarryableEntity carryable = item.GetComponent<CarryableEntity>();
		if (carryable != null) {
			carryable.EndedCarrying();
			if (carryable.hittableOnCarry) {
				character.SetHittable(true);
			}
		}
		
		if (item.rigidbody) {
			item.rigidbody.isKinematic = false;
		}
		
		if (item.collider != null) {
			item.collider.isTrigger = false;
		}

		EpicItem epicItem = item.GetComponent<EpicItem>();
		if (epicItem != null) {
			epicItem.SetOnGround(true);
		}

		// For a dead character the carry flag and animation variations are left unchanged, so
		// isCarrying stays true.
		if (character.isDead) {
			return;
		}

		_isCarrying = false;
		character.SetIdleAnimationVariation("");
		character.SetRunAnimationVariation("");
	}

	#endregion
	
	#region Carrying objects

	public void CarryBall(GameObject bomb) {
		bomb.transform.parent = transform.FindByName(carryingBone);
		bomb.transform.localPosition = bombOffset.offset;
		bomb.transform.localRotation = Quaternion.Euler(bombOffset.rotation);
		// Kinematic so physics does not pull the ball off the bone.
		bomb.rigidbody.isKinematic = true;
	}

	public void CarryChest(GameObject chest) {
		chest.transform.parent = transform.FindByName(carryingBone);
		chest.transform.localPosition = chestOffset.offset;
		chest.transform.localRotation = Quaternion.Euler(chestOffset.rotation);
		chest.collider.enabled = false;
	}

	public void GrabItem(Item targetItem) {
		targetItem.transform.parent = transform.FindByName(carryingBone);
		ItemOffset offset = GetItemOffset(targetItem);
		targetItem.transform.localPosition = offset.offset;
		targetItem.transform.localRotation = Quaternion.Euler(offset.rotation);
		targetItem.gameObject.SetActive(true);
	}

	private ItemOffset GetItemOffset(Item item) {
		foreach (ItemOffset offset in itemOffsets) {
			if (offset.slot == item.slot) {
				return offset;
			}
		}

		// No slot match gives a new ItemOffset with zero offset and rotation.
		return new ItemOffset();
	}
	
	private ItemOffset GetCollectibleOffset(string collectible) {
		// Matches itemOffsets by collectable name and falls back to collectableOffset.
		foreach (ItemOffset offset in itemOffsets) {
			if (offset.collectableName == collectible) {
				return offset;
			}
		}
		return collectableOffset;
	}

	public void CarrySign(EpicQuestSign sign) {
		sign.transform.parent = transform.FindByName(carryingBone);
		sign.transform.localPosition = sign.offset;
		sign.transform.localRotation = Quaternion.Euler(sign.rotation);
	}

	#endregion
	
	#region Returning items

	public void ReturnItem() {
		// Acts only when the carried object is an EpicItem and the player is a living King; it
		// needs an ExplodeItems component.
		if (currentObject != null && currentObject.GetComponent<EpicItem>() != null) {
			King king = GameData.instance.GetPlayer() as King;
			if (king != null && !king.isDead) {
				EpicItem item = currentObject.GetComponent<EpicItem>();
				EndCarrying(currentObject);
				GetComponent<ExplodeItems>().DropCarriedItem();
				((King) GameData.instance.GetPlayer()).ReclaimItems(item);
			}
		}
	}

	private void CarryGameCharacter(GameObject targetItem, bool carry) {
		// Carried characters go kinematic at the bone origin with their RigidbodyController off;
		// on release they return to the tilemap upright and are activated.
		GameCharacter carried = targetItem.GetComponent<GameCharacter>();
		if (carried != null) {
			carried.rigidbody.isKinematic = carry;

			if (carry) {
				carried.startAsActive = false;
				carried.visibleWhenInactive = true;
				carried.transform.parent = transform.FindByName(carryingBone);
				carried.transform.localPosition = Vector3.zero;
				carried.GetComponent<RigidbodyController>().enabled = false;
			} else {
				carried.transform.parent = RandomTilemap.instance.transform;
				carried.transform.rotation = Quaternion.identity;
				carried.Activate();
			}
		}
	}

	#endregion

	public void StartCarrying(GameObject targetItem, ExplodeItems.LostTempItem endCarryingCallback) {
		if (targetItem != null) {
			currentObject = targetItem;

			character.SetIdleAnimationVariation(animationVariation);
			character.SetRunAnimationVariation(animationVariation);

			_isCarrying = true;
			
			CarryGameCharacter(targetItem, true);
			
			CarryableEntity carryable = targetItem.GetComponent<CarryableEntity>();
			if (carryable != null) {
				carryable.StartedCarrying(character as EpicCharacter);
				if (carryable.hittableOnCarry) {
					// Made unhittable for the carry; EndCarrying makes the character hittable
					// again.
					character.SetHittable(false);
				}
				
				if (carryable.isBall) {
					CarryBall(targetItem);
				}
				
				if (carryable is EpicQuestSign) {
					CarrySign(carryable as EpicQuestSign);
				}
			}

			if (targetItem.collider != null) {
				// Trigger while carried, set back to solid by EndCarrying.
				targetItem.collider.isTrigger = true;
			}

			if (targetItem.GetComponent<Chest>() != null) {
				CarryChest(targetItem);
			}

			EpicItem epicItem = targetItem.GetComponent<EpicItem>();
			if (epicItem != null) {
				epicItem.SetOnGround(false);
			}

			if (hasExploder) {
				GetComponent<ExplodeItems>().AddItem(targetItem, endCarryingCallback);
			}
		}
	}
	
	#region Dealing with consumables
	private void CarryCollectible(GameObject collectible) {
		collectible.GetComponent<Collectible>().Grabbed(true);
		collectible.transform.parent = transform.FindByName(carryingBone);
		// Drops the "(Clone)" suffix Unity adds to instantiated objects, so the name can match
		// collectableName entries.
		string cleanName = collectible.name.Replace("(Clone)", string.Empty).Trim();
		collectible.transform.localPosition = GetCollectibleOffset(cleanName).offset;
		collectible.transform.localRotation = Quaternion.Euler(GetCollectibleOffset(cleanName).rotation);
	}
	
	public GameObject GrabCollectible(string collectibleName) {
		// Loaded by path under Prefabs/Collectibles, so the passed name matches offsets without
		// cleanup.
		GameObject collectible = ObjectPool.Instantiate("Prefabs/Collectibles/" + collectibleName, Vector3.zero, Quaternion.identity);
		collectible.GetComponent<Collectible>().Grabbed(true);
		collectible.transform.parent = transform.FindByName(carryingBone);
		collectible.transform.localPosition = GetCollectibleOffset(collectibleName).offset;
		collectible.transform.localRotation = Quaternion.Euler(GetCollectibleOffset(collectibleName).rotation);
		return collectible;
	}
	#endregion
}
