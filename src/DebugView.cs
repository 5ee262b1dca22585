/*
 * A shared key-value table for debug display; each value is also logged, but only in debug builds.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DebugView
{
	public static readonly Dictionary<string, string> values = new Dictionary<string, string>();

	public static void Set(string key, string value)
	{
		values[key] = value;
		if(Debug.isDebugBuild)
		{
			Debug.Log(key + ": " + value);
		}
	}

	public static void Add(string key, int amount)
	{
		string current;
		int number;
		// A missing or non-numeric value counts as 0, so adding 3 to a new key stores "3".
		values.TryGetValue(key, out current);
		int.TryParse(current, out number);
		Set(key, (number + amount).ToString());
	}
}
