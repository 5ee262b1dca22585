/*
 * Drives whole adventures through the TestGame and Engine helpers and checks what the player sees
 * and what lands on disk: a room is cleared, the exit opens, the boss room follows, and walking
 * home marks the castle completed. Further cases cover quitting mid-room and resuming, dying in
 * normal mode, and restarting after a permadeath. The cases share the game's static singletons
 * (GameData, CurrentGameData, EpicSettings). Any static setting a case changes must be restored
 * before its asserts run.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class AdventureTests
{
	/// <summary>
	/// Looks only for the file's existence in the directory SaveGame.GetPath(false) returns, not at
	/// its contents.
	/// </summary>
	static bool Saved (string file)
	{
		return File.Exists (Path.Combine (SaveGame.GetPath (false), file));
	}

	[Fact]
	public void RoomsFromQuestsThenBossThenHomeWithGold ()
	{
		King king = TestGame.StartAdventure ("Key Castle A2");
		Assert.Equal ("DefeatEnemies(Clone)", EpicData.epicInstance.GetCurrentQuestName ());
		Assert.False (Exit.IsOpen ());
		TestGame.KillEnemies ();
		Assert.True (Exit.IsOpen ());
		// Clearing the first room is expected to have written both game.sav and player.sav before
		// the king leaves it.
		Assert.True (Saved ("game.sav") && Saved ("player.sav"));
		TestGame.WalkInto (king, "Exit");
		// GameData stores the level as a string, so the comparison is with "2" rather than the
		// number 2.
		Assert.Equal ("2", GameData.instance.Get ("Current Level"));
		Assert.True (EpicBoss.exists);
		TestGame.KillEnemies ();
		Assert.False (EpicBoss.exists);
		king.SetStat ("Gold", "40");
		TestGame.WalkInto (king, "Entrance");
		Assert.True (RandomTilemap.instance == null);
		Assert.True (ThroneRoomData.Load ().IsCastleCompleted ("Key Castle A2"));
		// Reaching home is expected to write throneroom.sav and remove game.sav, so the finished
		// adventure can no longer be resumed.
		Assert.True (Saved ("throneroom.sav") && !Saved ("game.sav"));
		Assert.Equal (40, GameData.instance.GetPlayer ().GetStatAsInt ("Gold"));
		// Joining the errors instead of asserting emptiness makes a failure print every logged
		// error message.
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}

	[Fact]
	public void QuitInsideARoomResumesIt ()
	{
		TestGame.StartAdventure ("Key Castle A1");
		int enemies = GameData.instance.monsters;
		// Resetting CurrentGameData and reloading the "Test" scene acts like quitting and
		// restarting. The asserts then expect the same quest, the same enemy count and the same
		// adventure to be restored from the save.
		CurrentGameData.Reset ();
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		Assert.Equal ("DefeatEnemies(Clone)", EpicData.epicInstance.GetCurrentQuestName ());
		Assert.Equal (enemies, GameData.instance.monsters);
		Assert.Equal ("Key Castle A1", CurrentGameData.instance.currentAdventure.name);
	}

	[Fact]
	public void DeathInNormalModeComesBackToTheWaypoint ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1");
		king.ReduceHP (100);
		Engine.RunSeconds (10);
		Assert.Equal ("1", GameData.instance.Get ("Current Level"));
		Assert.NotNull (RandomTilemap.instance);
		Assert.False (GameData.instance.GetPlayer ().isDead);
	}

	[Fact]
	public void PermadeathRestartWipesTheSaves ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1");
		// Permadeath is a static setting. It is switched off again before the asserts, so a
		// failing assert cannot leave it on for later cases.
		EpicSettings.permadeath = true;
		king.ReduceHP (100);
		Engine.RunSeconds (10);
		// Holding Escape for exactly one Engine.Step and then releasing it gives a single key
		// press.
		Engine.SetKey (KeyCode.Escape, true);
		Engine.Step ();
		Engine.SetKey (KeyCode.Escape, false);
		Engine.RunSeconds (5);
		EpicSettings.permadeath = false;
		Assert.False (Saved ("game.sav") || Saved ("throneroom.sav"));
		Assert.True (ThroneRoom.instance.gameObject.activeInHierarchy);
	}
}
