using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// Starts each test as a fresh run of the game: a fresh engine and data folder, the game's static
// fields back at their first values, the host's scenes registered.
static class TestGame
{
	static List<KeyValuePair<FieldInfo, object>> firstValues;

	public static void Start (string scene)
	{
		if (firstValues == null)
		{
			firstValues = new List<KeyValuePair<FieldInfo, object>> ();
			foreach (Type type in typeof(EpicData).Assembly.GetTypes ())
			{
				if (type.IsGenericTypeDefinition)
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsLiteral && !field.IsInitOnly)
					{
						firstValues.Add (new KeyValuePair<FieldInfo, object> (field, field.GetValue (null)));
					}
				}
			}
		}
		foreach (KeyValuePair<FieldInfo, object> first in firstValues)
		{
			first.Key.SetValue (null, first.Value);
		}
		Engine.persistentDataPath = Path.Combine (Path.GetTempPath (), "game-tests", Guid.NewGuid ().ToString ("N"));
		Engine.Reset ();
		Engine.SetScreen (1280, 720);
		Engine.platform = RuntimePlatform.WindowsPlayer;
		Engine.isEditor = false;
		Scenes.Register ();
		if (scene != null)
		{
			Engine.LoadScene (scene);
		}
	}

	public static King StartAdventure (string adventure)
	{
		TestGame.Start ("Test");
		Engine.Run (5);
		King king = (King)GameData.instance.GetPlayer ();
		GameObject.Find ("Main Camera").GetComponent<Camera> ().enabled = true;
		CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure (adventure);
		EpicData.epicInstance.SetNextAdventureName (adventure);
		CurrentGameData.instance.nextLocation = NextLocation.NextLevel;
		EpicData.epicInstance.ChangeLevel (ThroneRoom.instance.gameObject, king.transform, false);
		Engine.RunSeconds (3);
		return king;
	}

	public static void KillEnemies ()
	{
		foreach (GameCharacter enemy in GameData.instance.GetEnemies ())
		{
			if (enemy != null)
			{
				enemy.ReduceHP (100);
			}
		}
		Engine.RunSeconds (8);
	}

	public static void WalkInto (King king, string gate)
	{
		king.transform.position = RandomTilemap.instance.transform.Find (gate).position;
		Engine.RunSeconds (4);
	}
}
