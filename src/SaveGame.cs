/*
 * Writes and reads whole objects as binary files in a Saves folder under Unity's persistent data
 * path. Only SaveToFile and DeleteAllFiles create the folder, so reading or deleting a file before
 * the folder exists finds no directory.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class SaveGame
{
	static SaveGame()
	{
		// Runs once before first use and turns on the runtime switch that BinaryFormatter checks
		// on runtimes where it is disabled by default.
		AppContext.SetSwitch("System.Runtime.Serialization.EnableUnsafeBinaryFormatterSerialization", true);
	}

	public static string GetPath(bool create)
	{
		string path = Path.Combine(Application.persistentDataPath, "Saves");
		if (create)
		{
			Directory.CreateDirectory(path);
		}
		return path;
	}

	public static void SaveToFile(object data, string fileName)
	{
		using (FileStream stream = File.Create(Path.Combine(GetPath(true), fileName)))
		{
			new BinaryFormatter().Serialize(stream, data);
		}
	}

	public static object LoadFromFile(string fileName)
	{
		using (FileStream stream = File.OpenRead(Path.Combine(GetPath(false), fileName)))
		{
			// File.OpenRead throws when the file is missing, so callers can check Exists first.
			return new BinaryFormatter().Deserialize(stream);
		}
	}

	public static bool Exists(string fileName)
	{
		return File.Exists(Path.Combine(GetPath(false), fileName));
	}

	public static void DeleteFile(string fileName)
	{
		File.Delete(Path.Combine(GetPath(false), fileName));
	}

	public static void DeleteAllFiles(string searchPattern = null)
	{
		foreach (string file in Directory.GetFiles(GetPath(true), searchPattern ?? "*"))
		{
			File.Delete(file);
		}
	}
}
