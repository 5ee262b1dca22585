/*
 * Reads achievement definitions from a pipe-separated text resource the first time any of them is
 * needed, then answers lookups by id from that table. Progress for each achievement is kept in
 * PlayerPrefs as a comma-separated list of the items recorded so far.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Achievements
{
	static List<string> ids;
	static Dictionary<string, string[]> rows;

	static void Load()
	{
		// A non-null rows table marks the data as loaded, so only the first call reads the
		// resource.
		if (rows != null)
		{
			return;
		}
		ids = new List<string>();
		rows = new Dictionary<string, string[]>();
		TextAsset asset = (TextAsset)Resources.Load("Achievements", typeof(TextAsset));
		foreach (string line in asset.text.Split('\n'))
		{
			string[] row = line.Trim().Split('|');
			// Only lines with exactly seven fields are kept, in the column order id, icon, points,
			// steps, hidden flag, name, pre-description. A repeated id is listed twice in ids, and
			// its later row replaces the earlier one in rows.
			if (row.Length == 7)
			{
				ids.Add(row[0]);
				rows[row[0]] = row;
			}
		}
	}

	static string[] Row(string id)
	{
		Load();
		return rows[id];
	}

	public static List<string> GetAchievementIDs()
	{
		Load();
		return ids;
	}

	public static string GetIcon(string id)
	{
		return Row(id)[1];
	}

	public static string GetPoints(string id)
	{
		return Row(id)[2];
	}

	public static int GetSteps(string id)
	{
		return int.Parse(Row(id)[3]);
	}

	public static bool IsHidden(string id)
	{
		return Row(id)[4] == "hidden";
	}

	public static string GetName(string id)
	{
		return Row(id)[5];
	}

	public static string GetPreDescription(string id)
	{
		return Row(id)[6];
	}

	/// <summary>
	/// Returns true when the item was already recorded, and writes nothing. Otherwise it appends
	/// the item, saves the list, and returns false.
	/// </summary>
	public static bool RecordAchievementProgress(string id, string item)
	{
		string key = "achievementProgress_" + id;
		List<string> items = StringTools.ParseCommaSeparatedList(PlayerPrefs.GetString(key, string.Empty));
		if (items.Contains(item))
		{
			return true;
		}
		items.Add(item);
		PlayerPrefs.SetString(key, string.Join(",", items.ToArray()));
		return false;
	}
}
