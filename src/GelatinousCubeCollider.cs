/*
 * Trigger volume of a cube enemy that holds characters and items inside it. A character that
 * enters gets a Movement Speed Multiplier state set to slow and its own timer, and Update calls
 * TickCharacterInside for it each interval, to damage it or to heal the parent's current target.
 * Collectibles and items that enter are made kinematic, parented to bindTransform and drift toward
 * a random point near offset, up to collectibleLimit of them. Killed stops all this and, unless
 * dieAfterHeal is set, removes the slow states and throws the held items back onto the tilemap.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GelatinousCubeCollider : MonoBehaviour {

	public float damageInterval = 1f;
	public bool explodeBombs;
	public int heal;
	public int damage = 1;
	public int casualHeal;
	public bool healTarget;
	public bool dieAfterHeal;
	 /// <summary>
	 /// Characters queued here lose their slow state and tick timer at the end of the next Update,
	 /// after its loops over the dictionaries, which could not be changed while being enumerated;
	 /// each must still be a key of currentStatModifiers.
	 /// </summary>
	 protected List<GameCharacter> releasedCharacters;
	 protected List<Transform> releasedTransforms;
	public int casualDamage;
	public int collectibleLimit = 5;
	public float casualDamageInterval = 1.5f;
	public float slow = 0.5f;
	public float stunTime;

	/// <summary>
	/// A character gets a key here, and in tickTimes, when it enters, and loses it on exit, on
	/// release or, for this dictionary only, when the cube is killed.
	/// </summary>
	private Dictionary<GameCharacter, StatModifierState> currentStatModifiers;
	private Dictionary<GameCharacter, float> tickTimes;
	private List<GameObject> currentCollectibles;
	private Dictionary<Transform, Vector3> targetPositions;

	private void Awake() {
		currentStatModifiers = new Dictionary<GameCharacter, StatModifierState>();
		tickTimes = new Dictionary<GameCharacter, float>();
		currentCollectibles = new List<GameObject>();
		targetPositions = new Dictionary<Transform, Vector3>();
		releasedCharacters = new List<GameCharacter>();
		releasedTransforms = new List<Transform>();
	}

	private void OnTriggerExit(Collider other) {
		var character = other.GetComponent<GameCharacter>();
		// Cubes are skipped, so cubes never slow one another.
		if (character != null && !(character is GelatinousCube) && currentStatModifiers.ContainsKey(character)) {
			character.characterStates.RemoveState(currentStatModifiers[character]);
			currentStatModifiers.Remove(character);
			tickTimes.Remove(character);
		}
	}

	private bool killed;

	public void Killed() {
		enabled = false;
		killed = true;


		// With dieAfterHeal the method returns before removing slow states and before releasing
		// the held items.
		if (dieAfterHeal) {
			return;
		}

		// Remove stat modifiers
		foreach (var character in currentStatModifiers.Keys) {
			if (character == null) continue;
			character.characterStates.RemoveState(currentStatModifiers[character]);
		}
		currentStatModifiers.Clear();

		// Enable collectibles
		foreach (var go in currentCollectibles) {
			if (go != null) {
				EnableCollectible(go, true);
			}
		}
	}

	protected void EnableCollectible(GameObject go, bool enable) {
		var col = go.GetComponent<Collectible>();
		if (col != null) {
			col.enabled = enable;
		}

		if (go.rigidbody) {
			go.rigidbody.isKinematic = !enable;
			if (enable) {
				// Pushes the released item away from the cube's center with force 100 within
				// radius 10.
				go.rigidbody.AddExplosionForce(100, transform.position, 10);
					
			}
		}		

		if (enable) {
			var collectible = go.GetComponent<Collectible>();
			if (collectible != null) {
				collectible.SetDefaultRotation();
			}
		}

		if (go.collider) {
			go.collider.isTrigger = !enable;
		}

		foreach (var anim in go.transform.FindComponents<Animation>()) {
			anim.enabled = enable;
		}

		var epicItem = go.GetComponent<EpicItem>();
		if (epicItem != null) {
			epicItem.SetOnGround(enable);
		}

		if (enable) {
			go.transform.parent = RandomTilemap.instance.transform;
			go.transform.localScale = Vector3.one;
		} else {
			// By default this is the child named "middle" of the collider's parent, so the
			// collider must have a parent.
			go.transform.parent = bindTransform;

			currentCollectibles.Add(go);		
			// Dictionary.Add throws on a key it already holds; OnTriggerEnter checks
			// currentCollectibles before calling this.
			targetPositions.Add(go.transform, UnityEngine.Random.insideUnitSphere * 0.3f + offset);
		}
	}
	protected virtual Vector3 offset { get { return Vector3.zero; } }


	protected virtual Transform bindTransform { get { return transform.parent.FindByName("middle"); } }


	private void OnTriggerEnter(Collider other) {
		// Stays off after Killed, so nothing new is slowed or picked up.
		if (!enabled) return;

		var character = other.GetComponent<GameCharacter>();
		if (character != null && !(character is GelatinousCube)) {
			StatModifierState smod;
			if (currentStatModifiers.ContainsKey(character)) {
				smod = currentStatModifiers[character];
			} else {
				// A character coming back in reuses its existing state, and only the modifier
				// below is set again to the current slow.
				smod = character.characterStates.Add<StatModifierState>(100);
				smod.stat = "Movement Speed Multiplier";
				currentStatModifiers.Add(character, smod);
				tickTimes.Add(character, 0);
			}
			smod.modifier = slow;
		}

		if (other.GetComponent<Collectible>() != null || other.GetComponent<EpicItem>() != null) {
			// With collectibleLimit 5, a sixth item passes through untouched.
			if (!currentCollectibles.Contains(other.gameObject) && currentCollectibles.Count < collectibleLimit) {
				EnableCollectible(other.gameObject, false);
			}

		}

		var bomb = other.GetComponent<EpicBomb>();
		if (bomb != null && explodeBombs) {
			bomb.Explode();
		}
	}

	protected virtual void TickCharacterInside(GameCharacter character) {
		// Only the parent's current targeting target is healed; every other character is damaged
		// and gets stunTime as both stun values, and with dieAfterHeal the parent enemy dies right
		// after one heal.
		if (healTarget && character == transform.parent.GetComponent<BaseTargeting>().GetTarget()) {
			character.RecoverHP(EpicSettings.casual ? casualHeal : heal);
			if (dieAfterHeal) {
				var cube = transform.parent.GetComponent<EpicEnemy>();
				cube.Die(false);
			}
		} else {
			character.ReduceHP(EpicSettings.casual ? casualDamage : damage);
			character.HitTaken(Vector3.zero, 0, stunTime, stunTime, false);
		}
	}

	/// <summary>
	/// Called every frame for each held transform; does nothing here.
	/// </summary>
	protected virtual void TickOtherObjects(Transform t) {
		
	}

	private void Update() {
		if (killed) {
			return;
		}

		foreach (var swallowed in targetPositions.Keys) {
			if (swallowed != null) {
				// A factor of deltaTime * 0.5 closes about 0.8% of the remaining gap per frame at
				// 60 fps, so items ease in and only approach the target.
				swallowed.localPosition = Vector3.Lerp(swallowed.localPosition, targetPositions[swallowed], Time.deltaTime * 0.5f);
				TickOtherObjects(swallowed);
			}
		}

		if (currentStatModifiers.Count > 0) {
			foreach (var character in currentStatModifiers.Keys) {
				if (character != null && !character.isDead) {
					tickTimes[character] += Time.deltaTime;
					// The timer starts at 0, so with damageInterval 1 the first tick comes just
					// over a second after entry and then again each second; dead characters keep
					// their timer but are not ticked.
					if (tickTimes[character] > (EpicSettings.casual ? casualDamageInterval : damageInterval)) {
						tickTimes[character] = 0;
						TickCharacterInside(character);
					}
				}
			}
		}

		foreach (var t in releasedTransforms) {
			targetPositions.Remove(t);
			currentCollectibles.Remove(t.gameObject);
		}

		foreach (var c in releasedCharacters) {
			if (c != null) {
				c.characterStates.RemoveState(currentStatModifiers[c]);
				currentStatModifiers.Remove(c);
				tickTimes.Remove(c);
			}
		}

		if (releasedTransforms.Count > 0) {
			releasedTransforms.Clear();
		}

		if (releasedCharacters.Count > 0) {
			releasedCharacters.Clear();
		}
	}
}
