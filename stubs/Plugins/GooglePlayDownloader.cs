// Stand-in for the Android expansion-file (OBB) downloader plug-in: looks for the main OBB file in a folder on this machine and downloads nothing.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static string GetExpansionFilePath ()
	{
		return Path.Combine (Application.persistentDataPath, "obb");
	}

	public static string GetMainOBBPath (string expansionFilePath)
	{
		if (expansionFilePath == null || !Directory.Exists (expansionFilePath))
		{
			return null;
		}
		string[] files = Directory.GetFiles (expansionFilePath, "main.*.obb");
		return files.Length > 0 ? files[0] : null;
	}

	public static void FetchOBB ()
	{
		Debug.Log ("Expansion file download requested: no store to download from");
	}
}
