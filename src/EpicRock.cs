/*
 * A rock that only bombs can damage. Each bomb hit flashes it, drops treasure and shrinks it, and
 * the final hit may spawn a monster before destroying it. hitpoints also selects which size child
 * is visible.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ExplodeItems))]
public class EpicRock : Entity
{

	public GameObject explosionEffetPrefab;
	public float[] treasureMultipliers;
	public int hitTreasureAmount = 3;
	public int destroyTreasureAmount = 10;

	public int hitpoints = 3;
	public string[] sizes = new string[]{"small", "medium", "large"};
	public string alwaysVisible = "effect";
	
	public float monsterSpawnProbability = 0.5f;
	
	public string treasure = "Prefabs/Collectibles/collectible_treasure_large";
	
	public float treasureProbability = 0.2f;
	
	Material[] materials;
	void SetVisibleChild (string name)
	{
		foreach (Transform t in transform)
		{
			foreach (Renderer r in t.FindComponents<Renderer>())
			{
				r.enabled = (t.name == name || t.name.Contains(alwaysVisible));
			}
		}
	}
	
	void UpdateSize ()
	{
		// Shows the child named after the object and its size, plus any child containing
		// alwaysVisible: a rock named Rock with 3 hitpoints shows Rock_large.
		SetVisibleChild(gameObject.name + "_" + sizes[hitpoints - 1]);
	}
	
	public void SetSize (int size)
	{
		hitpoints = size;
		UpdateSize();
	}
	
	protected override void OnAwake()
	{
		base.OnAwake();
		Renderer[] renderers = transform.FindComponents<Renderer>();
		List<Material> mats = new List<Material>();
		foreach (Renderer r in renderers)
		{
			mats.AddRange(r.materials);
		}
		materials = mats.ToArray();
		// Removing the clone suffix keeps an instantiated rock's name matching its size children.
		gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);
	}
	
	protected override void HandleHit (Entity attacker)
	{
		// Hits from anything other than a bomb are ignored.
		if (attacker is EpicBomb)
		{
			base.HandleHit(attacker);
			StartCoroutine(EpicEffects.FlashMaterial(Globals.GetHitEffectDuration(), materials));
			hitpoints --;
			if (explosionEffetPrefab != null)
			{
				Instantiate(explosionEffetPrefab, transform.position, Quaternion.identity);
			}
			ExplodeItems exploder = GetComponent<ExplodeItems>();
			// Uses the multiplier for the remaining hitpoints after the decrement, so a hit at 3
			// reads treasureMultipliers[2]; the amount is rounded up and is never below 1.
			int value = Mathf.Max(Mathf.CeilToInt(treasureMultipliers[hitpoints] * exploder.treasureMultiplier * EpicData.epicInstance.GetTreasureAmount()), 1);
			exploder.Explode(value, true);
			if (Random.value < treasureProbability)
			{
			}
			if (hitpoints > 0)
			{
				UpdateSize();
			}
			else
			{
				if (Random.value < monsterSpawnProbability)
				{
					GetComponent<ExplodeItems>().SpawnMonster("Blockold Stealer");
				}
				SocialWrapper.CompleteAchivement("DW_EPIC_ADVENTURE_GOLD_DIGGER");
				SetHittable(false);
				Destroy(gameObject);
			}
		}
	}
}
