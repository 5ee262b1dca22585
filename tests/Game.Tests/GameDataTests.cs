/*
 * Runs the real "Test" scene through the test game to check room entry, gold persistence and debug
 * output. WakeUp starts the scene, chooses casual mode and presses left. It then steps frames
 * until the king is controllable or 30 simulated seconds pass, and returns the king either way.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class GameDataTests
{
	static King WakeUp ()
	{
		TestGame.Start ("Test");
		Engine.Step ();
		King king = (King)GameData.instance.GetPlayer ();
		TestGame.Tap ("casual_mode");
		TestGame.Press (KeyCode.LeftArrow);
		// Time.deltaTime is summed, so the 30 limit counts simulated seconds rather than frames.
		for (float t = 0; !king.controllable && t < 30; t += Time.deltaTime)
		{
			Engine.Step ();
		}
		return king;
	}

	[Fact]
	public void ColoredTilesRoomRightAfterTheIntroStartsWithoutAnError ()
	{
		WakeUp ();
		TestGame.EnterAdventure ("Key Castle A1", "ColoredTiles");
		Assert.NotNull (RandomTilemap.instance);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void StashGoldSurvivesQuittingAtHomeAndStartingAgain ()
	{
		King king = WakeUp ();
		king.SetStat ("Gold", "19");
		king.transform.position = GameObject.Find ("Collection Area").transform.position;
		// Standing in the Collection Area for 3 seconds moves the king's 19 gold into the throne
		// room stash.
		Engine.RunSeconds (3);
		Assert.Equal (19, ThroneRoom.instance.GetCurrentGoldStash ());
		TestGame.Press (KeyCode.Return);
		TestGame.Tap ("exit_game");
		TestGame.Tap ("confirmation_ok");
		Assert.True (Engine.quitRequested);
		Engine.Reset ();
		// Engine.Reset is followed by a fresh start, and persistentDataPath is carried across it
		// so the new game reads the saves the quit wrote.
		string data = Engine.persistentDataPath;
		TestGame.Start (null);
		Engine.persistentDataPath = data;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		Assert.Equal (19, ThroneRoom.instance.GetCurrentGoldStash ());
		// The gold now lives only in the stash, so the king starts the new session with none.
		Assert.Equal (0, GameData.instance.GetPlayer ().GetStatAsInt ("Gold"));
	}

	[Fact]
	public void DebugBuildShowsTheRoomsDebugValuesInItsOutput ()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter ();
		Console.SetOut (output);
		try
		{
			TestGame.Start (null);
			Engine.isDebugBuild = true;
			Engine.LoadScene ("Test");
			TestGame.EnterAdventure ("Key Castle A1", "ColoredTiles");
		}
		finally
		{
			// Console output is restored in finally so a failure during the scene does not leave
			// later output captured.
			Console.SetOut (console);
		}
		Assert.Contains ("\nLevel: 1\nQuest: ColoredTiles\n", output.ToString ());
	}
}
