/*
 * Covers the Debug scene buttons (deleting saves, turbo mode, starting the game), the auto player
 * in a room and from the Debug scene, and the main camera following the king. These cases change
 * static flags on Engine and EpicDebugger; turbo is put back by hand afterwards.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class DebugTests
{
	[Fact]
	public void DebugSceneDeletesSavesTogglesFlagsAndStartsTheGame ()
	{
		TestGame.Start ("Debug");
		SaveGame.SaveToFile (1, "throneroom.sav");
		SaveGame.SaveToFile (2, "game.sav");
		bool turbo = EpicDebugger.instance.turbo;
		Engine.PressButton ("Delete Saves");
		Engine.PressButton ("Turbo Mode");
		Engine.Step ();
		Assert.Empty (Directory.GetFiles (SaveGame.GetPath (false)));
		Assert.NotEqual (turbo, EpicDebugger.instance.turbo);
		Engine.PressButton ("Start Game");
		Engine.Step ();
		Assert.Equal ("Test", Engine.lastRequestedScene);
		EpicDebugger.instance.turbo = turbo;
	}

	[Fact]
	public void AutoPlayerClearsARoom ()
	{
		TestGame.Start ("Test");
		// A fixed seed makes the random room and the auto player's choices the same on every run.
		Random.InitState (0);
		Engine.isDebugBuild = true;
		Engine.isEditor = true;
		EpicDebugger debugger = EpicDebugger.instance;
		debugger.enableDebugging = debugger.skipIntro = debugger.disableEnemyAttacking = debugger.debugControls = true;
		TestGame.EnterAdventure ("Key Castle A1", "DefeatEnemies");
		Engine.RunSeconds (1);
		// A level above 1 after one second means the auto player cleared the room and went through
		// the exit.
		Assert.True (int.Parse (GameData.instance.Get ("Current Level")) > 1);
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void AutoPlayerStartedFromTheDebugScenePlaysThroughTheIntroIntoACastle ()
	{
		TestGame.Start (null);
		Engine.isDebugBuild = true;
		Engine.PressButton ("Auto Player");
		Engine.PressButton ("Start Game");
		Engine.LoadScene ("Debug");
		Engine.Run (1000);
		Assert.NotNull (RandomTilemap.instance);
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void CameraFollowsTheKing ()
	{
		TestGame.Start ("Test");
		Transform camera = GameObject.Find ("Main Camera").transform;
		Vector3 start = camera.position;
		Engine.Run (3);
		// The second argument puts the camera position into the failure message.
		Assert.True (camera.position == start, camera.position.ToString ());
		GameData.instance.GetPlayer ().transform.position += new Vector3 (-4, 0, 2);
		Engine.Step ();
		// Moving the king by (-4, 0, 2) must move the camera by (-2, 0, 1) within one step, half
		// the king's offset.
		Assert.True (camera.position == start + new Vector3 (-2, 0, 1), camera.position.ToString ());
	}
}
