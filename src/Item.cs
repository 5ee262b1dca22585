/*
 * Inventory entry loaded from Resources. When equipped it parents itself to a named bone of the
 * character, or to the character's root, resets to the local origin and activates; unequipping
 * deactivates it.
 */
using UnityEngine;

public class Item : Entity
{
	public ItemSlot slot;
	public string attachBone;
	public float minimumColliderSize = 0.25f;
	[HideInInspector]
	public GameCharacter equippingCharacter;

	public static Item Load(string name)
	{
		// Returns null when no prefab of that name exists, and Inventory.Load skips such names.
		return (Item)Resources.Load("Prefabs/Objects/" + name, typeof(Item));
	}

	public virtual void OnEquip(GameCharacter character, bool startup = false)
	{
		equippingCharacter = character;
		Transform bone = string.IsNullOrEmpty(attachBone) ? null : character.transform.FindByName(attachBone);
		myTransform.parent = bone != null ? bone : character.transform;
		myTransform.localPosition = Vector3.zero;
		myTransform.localRotation = Quaternion.identity;
		gameObject.SetActive(true);
	}

	public virtual void OnUnequip()
	{
		equippingCharacter = null;
		gameObject.SetActive(false);
	}
}
