/*
 * Equippable item that handles its visuals across being equipped, dropped and used. OnEquip
 * disables the Collectible component and SetOnGround(true) enables it again, so the item is
 * collectible only while it lies on the ground. SetOnGround also builds or hides the shadow, the
 * ground effect and the idle animation. Used creates one effect object per prefab index on first
 * call and reuses it afterwards, and OnOnDestroy removes those objects.
 */
using UnityEngine;

public class EpicItem : Item
{
	public enum EffectRoot {
		Item,
		Character,
		CharacterBone,
		ItemBone
	}
	public EffectRoot effectRoot;
	public string rootBone;
	public GameObject[] effectPrefabs;
	/// <summary>
	/// Parallel to effectPrefabs and filled lazily by Used; a null slot means that effect has not
	/// been created yet.
	/// </summary>
	GameObject[] effectObjects;
	public Vector3 effectOffset = Vector3.zero;
	public Vector3 effectRotation = Vector3.zero;
	public Vector3 effectScale = new Vector3(1,1,1);
	public Vector3 defaultRotation;
	public bool playAnimationWhileOnGround;
	public bool canBeStolen = true;
	public GameObject onGroundEffectPrefab;
	public Vector3 onGroundEffectOffset;
	public bool canAttack = true;
	GameObject onGroundEffect;
	public int tier;
	Transform shadow;
	public GameObject equipEffectPrefab;

	public override void OnEquip (GameCharacter character, bool startup = false)
	{
		// The base always receives false for startup; here the flag only decides whether the equip
		// effect is spawned.
		base.OnEquip(character, false);
		if (HasStat("Hitpoints"))
		{
			if (character.isPlayerCharacter)
			{
				((GameUI)UIBase.instance).UpdateHearts(character.hitpoints, character.maxHitpoints);
			}
		}
		if (!startup)
		{
			if (equipEffectPrefab != null)
			{
				GameObject g = Instantiate(equipEffectPrefab) as GameObject;
				g.transform.parent = myTransform;
				g.transform.localPosition = onGroundEffectOffset;
			}
		}
		GetComponent<Collectible>().enabled = false;
	}
	public string upgradeableStat;
	public void SetItemLevel (int level, float[] levels)
	{
		// Level 0 leaves the stats untouched, so levels[0] is never read.
		if (level == 0)
		{
			return;
		}
		if (upgradeableStat == "Damage")
		{
			float damage = levels[level];
			// Damage is spread around the table value: for 8, Min Damage becomes 6 and Max Damage
			// becomes 10.
			SetStat("Min Damage", Mathf.RoundToInt(damage * 0.75f).ToString());
			SetStat("Max Damage", Mathf.RoundToInt(damage * 1.25f).ToString());
		}
		else
		{
			float value = levels[level];
			SetStat(upgradeableStat, value.ToString());
			if (upgradeableStat == "Hitpoints")
			{
				// Relies on the item being equipped; max hitpoints are recomputed and the hearts
				// display is refreshed.
				equippingCharacter.UpdateMaxHitpoints();
				((GameUI)UIBase.instance).UpdateHearts(equippingCharacter.hitpoints, equippingCharacter.maxHitpoints);
			}
		}
	}
	
	public void SetOnGround (bool b)
	{
		if (b)
		{
			
			
			// Picking the item up destroys the shadow, after which Unity's null check reports it
			// as null, so it is built again on the next drop.
			if(shadow == null)
			{
				shadow = ShadowPlane.AddTo(transform);
			}
			else
			{
				shadow.gameObject.SetActive(true);
			}
			transform.parent = EpicLevel.currentRoom.transform;
			transform.rotation = Quaternion.Euler(defaultRotation);
			if (playAnimationWhileOnGround)
			{
				animation.Play();
			}
			if (onGroundEffectPrefab != null)
			{
				if (onGroundEffect == null)
				{
					onGroundEffect = Instantiate(onGroundEffectPrefab) as GameObject;
					onGroundEffect.transform.parent = transform;
					onGroundEffect.transform.localPosition = onGroundEffectOffset;
				}
				else
				{
					onGroundEffect.SetActive(true);
				}
			}
			GetComponent<Collectible>().enabled = true;
		}
		else
		{
			if (shadow != null)
			{
				Destroy(shadow.gameObject);
			}
			if (playAnimationWhileOnGround)
			{
				animation.Stop();
			}
			// The ground effect is only deactivated, so the same instance is reused on the next
			// drop.
			if (onGroundEffect != null)
			{
				onGroundEffect.SetActive(false);
			}
		}
	}
	
	protected override void OnOnDestroy ()
	{
		base.OnOnDestroy();
		// Effects rooted on the character or left in world space are not children of the item, so
		// they are removed explicitly here.
		if (effectObjects != null)
		{
			foreach (GameObject o in effectObjects)
			{
				if (o != null)
				{
					Debug.Log("Destroying " + o.name);
					Destroy(o);
				}
			}
		}
	}
	
	public void Used (int effectIndex)
	{
		if (effectPrefabs != null  &&  effectPrefabs.Length > effectIndex)
		{
			if (effectObjects == null)
			{
				effectObjects = new GameObject[effectPrefabs.Length];
			}
			if (effectObjects[effectIndex] == null)
			{
				GameObject g = Instantiate(effectPrefabs[effectIndex]) as GameObject;
				switch (effectRoot)
				{
				case EffectRoot.Item:
					g.transform.parent = transform;
					break;
				case EffectRoot.Character:
					g.transform.position = equippingCharacter.transform.position + effectOffset;
					g.transform.rotation = equippingCharacter.transform.rotation;
					break;
				case EffectRoot.CharacterBone:
					g.transform.parent = equippingCharacter.transform.FindByName(rootBone);
					break;
				case EffectRoot.ItemBone:
					g.transform.parent = transform.FindByName(rootBone);
					break;
				}
				// Offset and rotation are applied locally only when the effect is parented; the
				// Character case has already set them in world space.
				if (g.transform.parent != null)
				{
					g.transform.localPosition = effectOffset;
					g.transform.localRotation = Quaternion.Euler(effectRotation);
				}
				g.transform.localScale = effectScale;
				if (g.animation != null)
				{
					// The effect animation plays at the wielder's Attack Speed stat, or 1 if the
					// stat is absent.
					g.animation[g.animation.clip.name].speed = equippingCharacter.GetStatAsFloat("Attack Speed", 1);
				}
				effectObjects[effectIndex] = g;
			}
			else
			{
				GameObject g = effectObjects[effectIndex];
				g.SetActive(true);
				// Unparented effects stay where they were spawned, so each reuse moves them back
				// to the character.
				if (g.transform.parent == null)
				{
					g.transform.position = equippingCharacter.transform.position + effectOffset;
					g.transform.rotation = equippingCharacter.transform.rotation;
				}
				Animation anim = g.animation;
				// Falls back to the first child's animation when the effect root has none.
				if (anim == null && g.transform.childCount > 0)
				{
					anim = g.transform.GetChild(0).animation;
				}
				if (anim != null)
				{

					anim[anim.clip.name].speed = equippingCharacter.GetStatAsFloat("Attack Speed", 1);
					anim.Rewind();
					anim.Play();
				}
			}
		}
	}
}
