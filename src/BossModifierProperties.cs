/*
 * Inspector settings for boss modifiers, plus stat scaling. SaveOriginalValues takes a snapshot of
 * the entity's string stats, and SetModifiedStats writes each stat named in a StatModifierBlock as
 * a multiple of that snapshot. Because scaling starts from the originals, repeated calls do not
 * compound. StatModifierBlock holds three arrays that are read together by index.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossModifierProperties : MonoBehaviour
{
	private Dictionary<string, string> originalValues;

	public float titanSizeMultiplier = 1.5f;
	public float titanTurnRateMultiplier;
	public GameObject shieldPrefab;
	public Color enragerTargetColor = Color.red;
	public float enragerSizeMultipler = 2.0f;
	public float enragerInterval = 5f;
	public string minionsGroup;
	public bool pantsMinions;
	public float bombInterval = 3f;
	public string summonerGroup;
	public float summonerInterval = 5f;
	public int maxSimultaneousSummons;
	public GameObject enragerEffect;
	public string twinsLineBone;
	public LineRenderer beamPrefab;
	public string bombPrefab = "Prefabs/Objects/epic_bomb";
	public string destructorHandler = "FallingRocksQuestHandler";
	public int twinsImmunityHits;
	public float shieldInterval = 5f;

	public float stayInvisibleTime;
	public float stayVisibleTime;

	public bool activateMinionsImmediately = true;

	public float vampireDrainAmount;
	public float casualVampireDrainAmount;

	public float minSize;
	public float minEntitySize;
	
	public Texture2D pantsStatueActiveTexture;

	public StatModifierBlock titanModifiers;
	public StatModifierBlock[] enragerModifiers;

	private Entity entity;

	private void Awake ()
	{
		entity = GetComponent<Entity>();
	}

	public void SaveOriginalValues ()
	{
		// Must run before SetModifiedStats, which reads this dictionary without a null check;
		// calling it again replaces the snapshot with the current values.
		originalValues = new Dictionary<string, string>();
		Dictionary<string, string> stats = GetComponent<EntityData>().stats;
		foreach(string statName in stats.Keys)
		{
			originalValues.Add(statName, stats[statName]);
		}
	}

	public void SetModifiedStats (StatModifierBlock block)
	{
		for(int i = 0; i < block.statNames.Length; i++)
		{
			string stat = block.statNames[i];

			float value;

			if(originalValues.ContainsKey(stat))
			{
				// From the snapshot: original "100" with modifier 1.5 gives 150.
				value = float.Parse (originalValues[stat]) * block.modifiers[i];
			}
			else
			{
				// A stat missing from the snapshot gets its current value times the modifier minus
				// one, so current 10 with modifier 1.5 becomes 5.
				value = entity.GetStatAsFloat(stat) * (block.modifiers[i] - 1);
			}

			if(block.intValues[i])
			{
				// Mathf.Round sends halves to the nearest even number, so 2.5 becomes 2.
				value = Mathf.Round(value);
			}

			entity.SetStat(stat, value.ToString());
		}
	}

	[System.Serializable]
	public class StatModifierBlock
	{
		/// <summary>
		/// Entry i of statNames uses modifiers[i] and intValues[i], so both arrays need at least
		/// statNames.Length entries.
		/// </summary>
		public string[] statNames;
		public float[] modifiers;
		public bool[] intValues;

		public StatModifierBlock ()
		{
		}

		public void Create (string[] names, float[] multipliers, bool[] intValues)
		{
			statNames = names;
			modifiers = multipliers;
			this.intValues = intValues;
		}
	}
}
