/*
 * Looks up text by key from a Resources asset of key=value lines, which is loaded on first use and
 * cached. Unknown keys come back unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Strings
{
	static Dictionary<string, string> table;

	public static string Get(string key)
	{
		if (table == null)
		{
			table = new Dictionary<string, string>();
			TextAsset asset = (TextAsset)Resources.Load("Strings", typeof(TextAsset));
			foreach (string line in asset.text.Split('\n'))
			{
				int separator = line.IndexOf('=');
				if (separator > 0)
				{
					// Splits at the first '=' and trims both parts, which also drops a carriage
					// return. A literal backslash-n becomes a line break, and a repeated key keeps
					// its last value.
					table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
				}
			}
		}
		string value;
		return key != null && table.TryGetValue(key, out value) ? value : key;
	}
}
