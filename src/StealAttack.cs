/*
 * Enemy attack that steals from its target instead of just hitting it. When attack input arrives,
 * it picks a random theft the target allows: an item, a heart or gold. After the attack delay, the
 * coroutine hits the target, takes the chosen thing, and hands the resulting object to the
 * ObjectCarrier. The AI then switches to fleeing. When carrying ends, EndCarrying switches the
 * steering to FleeUnderGaze.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ObjectCarrier))]
public class StealAttack : EpicAttack
{
	/// <summary>
	/// Codes passed from GetStealRandomOption to the switch in Steal; -1 means nothing can be
	/// stolen.
	/// </summary>
	const int STEAL_ITEM = 0;
	const int STEAL_HEART =  1;
	const int STEAL_TREASURE =  2;
	const int STEAL_TYPES = 3;
	
	ObjectCarrier carrier;
	
	/// <summary>
	/// The attack counts as running only while its animation plays.
	/// </summary>
	public override bool isAttacking
	{
		get
		{
			return animation.IsPlaying (attackAnimationName);
		}
	}

	public GameObject stealEffect;
	
	protected override void OnAwake ()
	{
		base.OnAwake ();
		
		carrier = GetComponent<ObjectCarrier> ();
	}
	
	/// <summary>
	/// Each available theft is added once, so each is equally likely: a target with gold and 3
	/// hitpoints but no stealable item gets treasure or heart at 50% each.
	/// </summary>
	int GetStealRandomOption(GameCharacter target)
	{
		List<int> stealOptions = new List<int> ();
		Inventory inventory = target.GetComponent<Inventory>();
		
		if (inventory != null)
		{
			List<Item> itemList = inventory.GetItemList ();
			
			foreach (Item item in itemList)
			{
				if (item != null)
				{
					// The cast assumes every inventory item is an EpicItem; one stealable item is
					// enough, hence the break.
					if (((EpicItem)item).canBeStolen)
					{
						stealOptions.Add (STEAL_ITEM);
						break;
					}
				}
			}
		}

		if (target.GetStatAsInt("Gold") > 0)
		{
			stealOptions.Add (STEAL_TREASURE);
		}

		// Requiring more than 1 hitpoint means a heart theft never takes the last point.
		if (target.hitpoints > 1)
		{
			stealOptions.Add (STEAL_HEART);
		}
		
		if (stealOptions.Count > 0)
		{
			return stealOptions[UnityEngine.Random.Range (0, stealOptions.Count)];  
		}

		return -1;
	}
	
	protected override bool EpicHandleAttack (GameCharacter target)
	{
		if (character.isActive && ((EpicEnemy)character).levelStarted)
		{
			// No new theft starts while the carrier already holds something or an attack animation
			// is playing.
			if (carrier.isCarrying == false && controls.GetAttack() && !isAttacking && target != null)
			{
				int stealOption = GetStealRandomOption(target);

				if (stealOption != -1)
				{
					StartAttack ();

					float delay = character.GetStatAsFloat("Attack Delay", 0.2f);

					// The theft runs later in the coroutine; true only reports that the attack
					// began.
					StartCoroutine (Steal (target, delay, stealOption));
		
					return true;
				}
			}
		}

		return false;
	}
	
	GameObject StealItem(Inventory targetInventory)
	{
		
		// Stealable items are gathered again because the inventory may have changed during the
		// delay.
		List<Item> itemList = targetInventory.GetItemList ();
		List<Item> stealableItems = new List<Item>();
		
		foreach (Item item in itemList)
		{
			if (item != null)
			{				
				if (((EpicItem)item).canBeStolen)
				{
					stealableItems.Add (item);
				}
			}
		}
		
		if (stealableItems.Count > 0)
		{
			Item stolenItem = stealableItems[UnityEngine.Random.Range (0, stealableItems.Count)];  
			
			if (stolenItem != null)
			{
				if (stealEffect != null)
				{
					GameObject effect = (GameObject)GameObject.Instantiate (stealEffect);
					// The effect is placed at the item's on-ground offset, under its current
					// parent, before the item leaves the inventory.
					effect.transform.parent = stolenItem.transform.parent;
					effect.transform.localPosition = ((EpicItem)stolenItem).onGroundEffectOffset;
				}
				
				targetInventory.Steal (stolenItem);
				carrier.GrabItem (stolenItem);
				
				return stolenItem.gameObject;
			}
		}
		
		return null;
	}

	GameObject StealHeart(GameCharacter target)
	{
		// The target loses 1 HP, and a small HP collectible is spawned for the carrier.
		target.ReduceHP (1);
		
		return carrier.GrabCollectible("collectible_hp_small");
	}

	GameObject StealTreasure(GameCharacter target)
	{
		int treasure = target.GetStatAsInt ("Gold");

		if (treasure == 0)
		{
			return null;
		}

		NumberStringPair[] sizes = EpicData.epicInstance.collectibleSizes;
		
		string prefabName = "collectible_treasure_";
		
		// Scans sizes from last to first and takes the first that fits. With sizes 1, 10, 50 and
		// 30 gold, it takes the 10 and leaves 20. If none fits, gold is unchanged and the prefab
		// name is only the prefix.
		for (int i=sizes.Length-1; i>=0; i--)
		{
			if (sizes[i].number <= treasure)
			{
				treasure -= sizes[i].number;

				prefabName += sizes[i].name;
				break;
			}
		}

		target.SetStat ("Gold", treasure.ToString());
		
		return carrier.GrabCollectible(prefabName);
	}

	IEnumerator Steal (GameCharacter target, float delay, int stealOption)
	{
		yield return new WaitForSeconds (delay);

		if (character.isDead)
		{
			yield break;
		}
		
		// An interrupted attack clears the flag and steals nothing.
		if (attackInterrupted)
		{
			attackInterrupted = false;
			yield break;
		}

		Vector3 difference = character.GetDifferenceTo (target.cachedPosition, false);
		
		// Range is checked after the delay, so a target that moved away escapes.
		if (target != null && IsWithinRange (target))
		{
			target.Hit (character, difference);
			
			GameObject targetItem = null;

			UIBase.instance.ShowFloater ("Stolen", target, "steal");
			
			switch(stealOption)
			{
			case STEAL_ITEM:
				Inventory targetInventory = target.GetComponent<Inventory>();

				targetItem = StealItem(targetInventory);
				break;
			case STEAL_TREASURE:
				targetItem = StealTreasure(target);
				break;
			case STEAL_HEART:
				targetItem = StealHeart(target);
				break;
			}

			// If the charge can't be interrupted into Flee, the steering mode is set to Flee
			// directly.
			if (!((SteeringAIControl)controls).InterruptCharge(SteeringMode.Flee))
			{
				((SteeringAIControl)controls).steeringMode = SteeringMode.Flee;			
			}
			
			// EndCarrying is passed as the callback for when carrying finishes.
			carrier.StartCarrying (targetItem, EndCarrying);
		}
	}

	public void EndCarrying (GameObject item)
	{
		((SteeringAIControl)controls).steeringMode = SteeringMode.FleeUnderGaze;
		
		carrier.EndCarrying (item);
	}
}
