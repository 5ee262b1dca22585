/*
 * On its first call, Start records every reassignable static field in the game's assembly. On
 * every call it writes those recorded values back, gives the engine a new temp data folder, resets
 * it, seeds Random with 0, and sets a 1280x720 Windows player that is neither editor nor debug.
 * StartAdventure and EnterAdventure build on this to put the king in a chosen adventure, with an
 * optional forced quest. The remaining helpers kill enemies, move the king, or feed taps and key
 * presses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

// Starts each test as a fresh run of the game: a fresh engine and data folder, the game's static
// fields back at their first values, the host's scenes registered.
static class TestGame
{
	/// <summary>
	/// Field/value pairs recorded once; for reference-type fields the value kept is the reference.
	/// </summary>
	static List<KeyValuePair<FieldInfo, object>> firstValues;

	public static void Start (string scene)
	{
		if (firstValues == null)
		{
			firstValues = new List<KeyValuePair<FieldInfo, object>> ();
			foreach (Type type in typeof(EpicData).Assembly.GetTypes ())
			{
				// Open generic types are skipped because their static fields can't be read without
				// type arguments.
				if (type.IsGenericTypeDefinition)
				{
					continue;
				}
				foreach (FieldInfo field in type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Constants and readonly fields are left out; only fields that can be
					// reassigned are recorded and restored.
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
		// A GUID folder name keeps saves from earlier tests out of sight.
		Engine.persistentDataPath = Path.Combine (Path.GetTempPath (), "game-tests", Guid.NewGuid ().ToString ("N"));
		Engine.Reset ();
		UnityEngine.Random.InitState (0);
		Engine.SetScreen (1280, 720);
		Engine.platform = RuntimePlatform.WindowsPlayer;
		Engine.isEditor = false;
		Engine.isDebugBuild = false;
		Scenes.Register ();
		if (scene != null)
		{
			Engine.LoadScene (scene);
		}
	}

	public static King StartAdventure (string adventure, string quest = null)
	{
		TestGame.Start ("Test");
		// A quest name turns on editor debugging and skips the intro before entering.
		if (quest != null)
		{
			Engine.isEditor = true;
			EpicDebugger.instance.enableDebugging = EpicDebugger.instance.skipIntro = true;
		}
		return EnterAdventure (adventure, quest);
	}

	public static King EnterAdventure (string adventure, string quest = null)
	{
		// Runs the scene briefly so the player and UI exist before they are read.
		Engine.Run (5);
		if (quest != null)
		{
			Engine.isEditor = true;
			EpicDebugger.instance.enableDebugging = true;
			// Hands the debugger an empty enemy list and the chosen quest for the next level.
			EpicDebugger.instance.nextLevelEnemies = new List<EpicEnemy> ();
			EpicDebugger.instance.nextLevelQuest = LevelStructure.instance.GetQuest (quest);
		}
		King king = (King)GameData.instance.GetPlayer ();
		GameObject.Find ("Main Camera").GetComponent<Camera> ().enabled = true;
		((GameUI)UIBase.instance).menuCamera.gameObject.SetActive (false);
		CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure (adventure);
		EpicData.epicInstance.SetNextAdventureName (adventure);
		CurrentGameData.instance.nextLocation = NextLocation.NextLevel;
		// Leaves the throne room with the king toward the adventure, then gives the new room 3 s
		// to build.
		EpicData.epicInstance.ChangeLevel (ThroneRoom.instance.gameObject, king.transform, false);
		Engine.RunSeconds (3);
		return king;
	}

	public static void KillEnemies ()
	{
		foreach (GameCharacter enemy in GameData.instance.GetEnemies ())
		{
			// Skips null entries; 100 damage is applied to each remaining enemy, followed by 8 s
			// to finish.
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

	public static void Tap (string element)
	{
		Rect frame = ((GameUI)UIBase.instance).parser.GetElement<UIButton> (element).touchFrame;
		// Flips y into bottom-up screen coordinates; a frame centered at y 100 on a 720-high
		// screen gives 620.
		Vector3 position = new Vector3 (frame.center.x, Screen.height - frame.center.y, 0);
		Engine.SetMouse (position, 0, true);
		Engine.Step ();
		Engine.SetMouse (position, 0, false);
		Engine.Step ();
	}

	public static void Press (KeyCode key)
	{
		Engine.SetKey (key, true);
		Engine.Run (3);
		Engine.SetKey (key, false);
		Engine.Step ();
	}
}
