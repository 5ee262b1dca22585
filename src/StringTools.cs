/*
 * Splits comma-separated text into trimmed, non-empty entries, so " a, ,b," gives a and b. Null or
 * empty input gives an empty list.
 */
using System.Collections.Generic;

public static class StringTools
{
	public static List<string> ParseCommaSeparatedList(string list)
	{
		List<string> items = new List<string>();
		if (string.IsNullOrEmpty(list))
		{
			return items;
		}
		foreach (string item in list.Split(','))
		{
			string trimmed = item.Trim();
			if (trimmed.Length > 0)
			{
				items.Add(trimmed);
			}
		}
		return items;
	}
}
