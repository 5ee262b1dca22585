/*
 * Runs gameplay in real adventure rooms: a scripted Goblin Witch casting a chosen spell, the bomb
 * box in the Blocked room, and the chest spots on the world map. CastIn sets EpicDebugger before
 * EnterAdventure so the level holds one witch and the given quest, then forces a single cast on
 * the next step. RunUntil steps frame by frame until a condition holds or a time limit runs out,
 * failing in the latter case. Each test ends by checking the resulting objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class WorldDataTests
{
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	static void CastIn (string quest, string spell)
	{
		TestGame.Start ("Test");
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = EpicDebugger.instance.skipIntro = true;
		EpicDebugger.instance.nextLevelEnemies = new List<EpicEnemy> { (EpicEnemy)EpicCharacter.LoadCharacter ("Goblin Witch") };
		EpicDebugger.instance.overrideEnemyCount = true;
		EpicDebugger.instance.enemyCount = 1;
		// These overrides must be set before EnterAdventure builds the level.
		EpicDebugger.instance.nextLevelQuest = LevelStructure.instance.GetQuest (quest);
		TestGame.EnterAdventure ("Key Castle A1");
		EpicDebugger.instance.overrideEnemyCount = false;
		EpicDebugger.instance.immortalKing = true;
		EpicEnemy witch = (EpicEnemy)GameData.instance.GetEnemies ()[0];
		// Interval 0 with probability 1 makes the witch cast this spell on the next Step; raising
		// the interval afterwards keeps later casts from adding to what the tests count.
		witch.castOrder = new string[] { spell };
		witch.castProbability = 1;
		witch.castInterval = 0;
		Engine.Step ();
		witch.castInterval = 100;
	}

	static void RunUntil (Func<bool> done, float seconds)
	{
		// Time is summed from each frame's deltaTime, e.g. a 3 s limit at 1/60 s per frame allows
		// about 180 steps; the condition is checked first, so a done state takes no steps.
		for (float t = 0; !done () && t < seconds; t += Time.deltaTime)
		{
			Engine.Step ();
		}
		Assert.True (done ());
	}

	[Fact]
	public void MeteorStormInAnOrdinaryRoomDropsAFewRocks ()
	{
		CastIn ("DefeatEnemies", "_meteor_storm");
		HashSet<FallingRock> rocks = new HashSet<FallingRock> ();
		// The HashSet keeps a rock seen over several frames from being counted twice; over 5 s
		// between one and five distinct rocks must fall.
		for (float t = 0; t < 5; t += Time.deltaTime)
		{
			rocks.UnionWith (Object.FindObjectsOfType<FallingRock> ());
			Engine.Step ();
		}
		Assert.InRange (rocks.Count, 1, 5);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void MirrorCopiesComeBackIntoView ()
	{
		CastIn ("DefeatEnemies", "_mirror_image");
		RunUntil (() => Object.FindObjectOfType<EpicSpell> () != null, 3);
		Engine.Step ();
		Assert.Equal (3, GameData.instance.monsters);
		Engine.RunSeconds (4);
		// Null entries are skipped; all three monsters must be visible and targetable again after
		// 4 s.
		Assert.Equal (3, Array.FindAll (GameData.instance.GetEnemies (), e => e != null && e.visible && e.targetable).Length);
	}

	[Fact]
	public void BombBoxStandsInTheBlockedRoomAndGivesBombs ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Blocked");
		Chest box = Array.Find (Object.FindObjectsOfType<Chest> (), c => c.name.StartsWith ("epic_bombbox"));
		// Puts the king 0.6 units on the box's +x side; yaw 270 points his forward along -x,
		// toward the box, before Space acts.
		king.transform.position = box.transform.position + new Vector3 (0.6f, 0, 0);
		king.transform.rotation = Quaternion.Euler (0, 270, 0);
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (1);
		Assert.NotEmpty (Object.FindObjectsOfType<EpicBomb> ());
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ChestSpotsOnTheWorldMapLeadToTheirChestRooms ()
	{
		TestGame.Start ("Test");
		Engine.isEditor = true;
		Engine.Step ();
		King king = (King)GameData.instance.GetPlayer ();
		TestGame.Tap ("casual_mode");
		TestGame.Press (KeyCode.LeftArrow);
		RunUntil (() => king.controllable, 30);
		// Both castles are completed before walking off, which the world map state below then
		// reflects.
		ThroneRoomData.Load ().CompleteCastle ("Key Castle A1");
		ThroneRoomData.Load ().CompleteCastle ("Key Castle A2");
		// The key is held down rather than pressed, until the map opens.
		Engine.SetKey (KeyCode.LeftArrow, true);
		RunUntil (() => ui.WorldMapOpen (), 10);
		Engine.SetKey (KeyCode.LeftArrow, false);
		RunUntil (() => ui.acceptButtons, 10);
		// Two steps right land on the gold chest spot and one back left on the silver one; Space
		// then enters it, and the room's chest must be silver.
		TestGame.Press (KeyCode.RightArrow);
		TestGame.Press (KeyCode.RightArrow);
		Assert.Equal ("Gold Chest A1", ui.GetAdventureName ());
		TestGame.Press (KeyCode.LeftArrow);
		Assert.Equal ("Silver Chest A1", ui.GetAdventureName ());
		TestGame.Press (KeyCode.Space);
		RunUntil (() => Object.FindObjectOfType<Chest> () != null, 10);
		Assert.Equal (ChestType.Silver, Object.FindObjectOfType<Chest> ().type);
		Assert.Empty (Engine.errors);
	}
}
