/*
 * Keeps a character's items and one equipped item per slot, and passes equip and unequip events to
 * both the item and the GameCharacter on the same GameObject. Items enter through AddPrefab or
 * Equip and leave through Remove or Steal, and stolen ones come back through ReclaimStolenItems.
 * Load rebuilds everything from prefab names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
	private List<Item> items = new List<Item>();
	/// <summary>
	/// One entry per ItemSlot value, indexed by the slot's integer.
	/// </summary>
	private Item[] equipped = new Item[Enum.GetValues(typeof(ItemSlot)).Length];
	private List<Item> stolenItems = new List<Item>();
	private GameCharacter _character;

	private GameCharacter character
	{
		get
		{
			if(_character == null)
			{
				_character = GetComponent<GameCharacter>();
			}
			return _character;
		}
	}

	public List<Item> GetItemList(bool equippedOnly = true)
	{
		List<Item> list = new List<Item>();
		foreach(Item item in items)
		{
			// With equippedOnly true, an item counts only if it currently fills its own slot.
			if(item != null && (!equippedOnly || equipped[(int)item.slot] == item))
			{
				list.Add(item);
			}
		}
		return list;
	}

	public Item GetEquipped(ItemSlot slot)
	{
		return equipped[(int)slot];
	}

	public Item GetEquippedWeapon()
	{
		return GetEquipped(ItemSlot.Weapon);
	}

	public Item[] GetAllEquippedItems()
	{
		// Returns a copy, so callers can't change which items are equipped.
		return (Item[])equipped.Clone();
	}

	public void Add(Item item)
	{
		Equip(item);
	}

	public Item AddPrefab(Item prefab)
	{
		Item item = (Item)Instantiate(prefab);
		// Keeps the prefab's name in place of the "(Clone)" suffix that Instantiate adds.
		item.name = prefab.name;
		item.transform.parent = transform;
		item.gameObject.SetActive(false);
		items.Add(item);
		return item;
	}

	public void Equip(Item item, bool startup = false)
	{
		if(!items.Contains(item))
		{
			items.Add(item);
		}
		int index = (int)item.slot;
		Item previous = equipped[index];
		if(previous == item)
		{
			return;
		}
		// The new item is already in the slot before the previous item's unequip callbacks run.
		equipped[index] = item;
		if(previous != null)
		{
			Unequipped(previous);
		}
		item.OnEquip(character, startup);
		character.ItemEquipped(item);
	}

	public void Remove(Item item)
	{
		items.Remove(item);
		int index = (int)item.slot;
		if(equipped[index] == item)
		{
			equipped[index] = null;
			Unequipped(item);
		}
		else
		{
			item.gameObject.SetActive(false);
		}
	}

	public void Steal(Item item)
	{
		Remove(item);
		stolenItems.Add(item);
	}

	public void ReclaimStolenItems(Item particularItem = null)
	{
		// Iterates a snapshot because matching entries are removed during the loop. A null
		// particularItem reclaims all of them, and destroyed items are dropped without being
		// reclaimed.
		foreach(Item item in stolenItems.ToArray())
		{
			if(particularItem != null && item != particularItem)
			{
				continue;
			}
			stolenItems.Remove(item);
			if(item != null)
			{
				character.Reclaim(item);
			}
		}
	}

	public void Load(List<string> itemNames)
	{
		foreach(Item item in items)
		{
			if(item != null)
			{
				Destroy(item.gameObject);
			}
		}
		items.Clear();
		equipped = new Item[equipped.Length];
		foreach(string itemName in itemNames)
		{
			Item prefab = Item.Load(itemName);
			if(prefab != null)
			{
				// A later name for the same slot replaces the earlier item, which is unequipped
				// but stays in items.
				Equip(AddPrefab(prefab), true);
			}
		}
	}

	private void Unequipped(Item item)
	{
		item.OnUnequip();
		character.ItemUnequipped(item);
	}
}
