/*
 * Stores stats as two parallel lists, where the name at index i matches the value at index i. Set
 * and Remove change both lists together, so they stay aligned. The stats property builds a fresh
 * dictionary copy on each read.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityData : MonoBehaviour
{
	public List<string> statNames = new List<string>();
	public List<string> statValues = new List<string>();

	public Dictionary<string, string> stats
	{
		get
		{
			Dictionary<string, string> table = new Dictionary<string, string>();
			for(int i = 0; i < statNames.Count; i++)
			{
				table[statNames[i]] = statValues[i];
			}
			return table;
		}
	}

	public bool Has(string stat)
	{
		return statNames.IndexOf(stat) >= 0;
	}

	public string Get(string stat)
	{
		int index = statNames.IndexOf(stat);
		return index >= 0 ? statValues[index] : null;
	}

	/// <summary>
	/// Setting an existing name replaces its value in place. A new name is appended to both lists,
	/// so each name appears at most once.
	/// </summary>
	public void Set(string stat, string value)
	{
		int index = statNames.IndexOf(stat);
		if(index >= 0)
		{
			statValues[index] = value;
		}
		else
		{
			statNames.Add(stat);
			statValues.Add(value);
		}
	}

	public void Remove(string stat)
	{
		int index = statNames.IndexOf(stat);
		if(index >= 0)
		{
			statNames.RemoveAt(index);
			statValues.RemoveAt(index);
		}
	}

	public void SetAll(Dictionary<string, string> values)
	{
		// A Dictionary's Keys and Values enumerate in the same order, so the two new lists line up
		// pair by pair.
		statNames = new List<string>(values.Keys);
		statValues = new List<string>(values.Values);
	}
}
