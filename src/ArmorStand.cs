/*
 * Shows collected items on throne-room stands. Each stand adds itself to a static list on awake
 * and hides its placeholder children. LoadStands passes saved data to every registered stand, and
 * LoadItems then shows the placeholders whose names match collected items, hiding the whole stand
 * when none match. Stands leave the list when destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmorStand : EpicTargetableEntity
{
	private List<string> myItems;
	private static List<ArmorStand> stands;

	public static void LoadStands (ThroneRoomData data)
	{
		if(stands != null)
		{
			foreach(ArmorStand stand in stands)
			{
				stand.LoadItems(data);
			}
		}
	}

	public override void Acquired(ThroneRoomData data)
	{
		base.Acquired(data);

		LoadItems(data);
	}

	public void LoadItems (ThroneRoomData data)
	{
		if(data == null || !data.AnyCollectedItems())
		{
			gameObject.SetActive(false);
			return;
		}
		myItems = new List<string>();
		bool hasItems = false;
		// Only children tagged ItemPlaceholder are touched, and a child's name serves as the item
		// id.
		foreach(Transform child in transform)
		{
			if(child.tag == "ItemPlaceholder")
			{
				// EpicDebugger.allArmor shows every placeholder regardless of the saved data.
				if(EpicDebugger.allArmor || (data != null && data.HasCollectedItem(child.name)))
				{
					myItems.Add(child.name);
					child.gameObject.SetActive(true);
					hasItems = true;
				}else
				{
					child.gameObject.SetActive(false);
				}
			}
		}
		if(!hasItems)
		{
			gameObject.SetActive(false);
		}
	}

	protected override void OnOnDestroy ()
	{
		stands.Remove(this);
		// Dropping the empty list lets the next awake start a new one, while LoadStands skips its
		// loop while the list is null.
		if(stands.Count == 0)
		{
			stands = null;
		}
	}

	protected override void OnAwake ()
	{
		base.OnAwake();
		foreach(Transform child in transform)
		{
			if(child.tag == "ItemPlaceholder")
			{
				child.gameObject.SetActive(false);
			}
		}

		if(stands == null)
		{
			stands = new List<global::ArmorStand>();
		}

		stands.Add(this);
	}

	protected override void Confirmed ()
	{
		if(myItems == null)
		{
			return;
		}
	}
}
