using System;
using System.IO;
using UnityEngine;

// Starts each test on a fresh engine with its own data folder, the host's scenes registered.
static class TestGame
{
	public static void Start (string scene)
	{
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
}
