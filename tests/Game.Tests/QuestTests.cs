/*
 * Runs each quest type in a "Key Castle A1" room and checks that doing what the quest asks opens
 * the exit, and that its hazards hurt or push the king. Step teleports the king and runs 0.4
 * seconds so triggers and handlers react. SetSymbols uses Step to turn every colored tile to one
 * symbol. ExitReachableFromEntry searches the generated map for a route that fireplaces do not
 * cut. Many tests switch on debugger flags so only the feature under test can change the king's
 * hitpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class QuestTests
{
	static void Step (King king, Vector3 position)
	{
		king.transform.position = position;
		Engine.RunSeconds (0.4f);
	}

	static void SetSymbols (King king, string symbol)
	{
		// The target is the position of the symbol in the handler's symbol list, which is compared
		// with each tile's current color index.
		int target = Array.IndexOf (((ColoredTilesQuestHandler)EpicData.epicInstance.GetQuestHandler ()).GetSymbols (), symbol);
		Vector3 free = RandomTilemap.instance.GetTile (1, 1).transform.position;
		foreach (ColoredTile tile in Object.FindObjectsOfType<ColoredTile> ())
		{
			// Each visit steps onto the tile and then back to tile (1,1), so every visit is a
			// separate step onto it. A tile still not matching after three visits is left as it
			// is.
			for (int n = 0; n < 3 && tile.GetCurrentColorIndex () != target; n++)
			{
				Step (king, tile.transform.position);
				Step (king, free);
			}
		}
	}

	[Fact]
	public void ColoredTilesAllMatchingGivesTheReward ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "ColoredTiles");
		Assert.Equal (3, Object.FindObjectsOfType<ColoredTile> ().Length);
		SetSymbols (king, "o");
		Assert.True (Exit.IsOpen ());
		// Solving the tiles opens the exit and spawns at least one collectible as the reward.
		Assert.True (Collectible.count > 0);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ColoredTilesMatchingTheWrongSymbolAmbushes ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "ColoredTiles");
		SetSymbols (king, "x");
		Assert.False (Exit.IsOpen ());
		// Matching the wrong symbol leaves the exit shut and brings in enemies instead.
		Assert.True (GameData.instance.monsters > 0);
	}

	[Fact]
	public void AColoredTileInAnotherQuestsRoomShowsTheXAndGoesDown ()
	{
		TestGame.StartAdventure ("Key Castle A1", "Blocked");
		GameObject tile = (GameObject)Object.Instantiate (Resources.Load ("Prefabs/Tiles/Common/tile_coloredtile"));
		Engine.Step ();
		Assert.Empty (Engine.errors);
		// Outside its own quest, a colored tile shows its x face and hides its o face.
		Assert.True (tile.transform.Find ("epic_coloredtile_x").gameObject.activeSelf);
		Assert.False (tile.transform.Find ("epic_coloredtile_o").gameObject.activeSelf);
	}

	[Fact]
	public void SokobanAllButtonsHeldDownCompletes ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Sokoban");
		DoorTrigger[] buttons = Object.FindObjectsOfType<DoorTrigger> ();
		EpicPuzzleBox[] boxes = Object.FindObjectsOfType<EpicPuzzleBox> ();
		// The room has one more button than boxes; the boxes cover the other buttons and the king
		// stands on the last one.
		Assert.Equal (buttons.Length - 1, boxes.Length);
		for (int i = 0; i < boxes.Length; i++)
		{
			boxes[i].transform.position = buttons[i].transform.position;
		}
		Assert.False (Exit.IsOpen ());
		Step (king, buttons[boxes.Length].transform.position);
		Assert.True (Exit.IsOpen ());
		Assert.True (Collectible.count > 0);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void FallingRocksFallOnTilesAndHurt ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "FallingRocks");
		// Enemy attacks are off so any lost hitpoints come from the rock.
		EpicDebugger.instance.disableEnemyAttacking = true;
		FallingRock rock = null;
		// Frames are stepped until the room has spawned its first rock.
		while (rock == null)
		{
			Engine.Step ();
			rock = Object.FindObjectOfType<FallingRock> ();
		}
		Assert.NotNull (RandomTilemap.instance.GetPositionTile (rock.transform.position));
		int hitpoints = king.GetStatAsInt ("Current Hitpoints");
		// The king is set at the rock's x and z but at ground height, so the rock lands on him.
		king.transform.position = new Vector3 (rock.transform.position.x, 0, rock.transform.position.z);
		Engine.RunSeconds (2);
		Assert.True (king.GetStatAsInt ("Current Hitpoints") < hitpoints);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void EnemyWavesFillTheBarAndCompleteWhenTheGroupIsKilled ()
	{
		TestGame.StartAdventure ("Key Castle A1", "EnemyWaves");
		Engine.RunSeconds (1);
		Assert.Equal (2, GameData.instance.monsters);
		// uiBossBar is a private GameUI field and is read by reflection.
		UIProgressBar bar = (UIProgressBar)typeof(GameUI).GetField ("uiBossBar", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (UIBase.instance);
		Array.Find (GameData.instance.GetEnemies (), e => e != null).ReduceHP (100);
		Engine.RunSeconds (1);
		// Killing one of the two enemies fills the bar halfway, 1 / 2 = 0.5.
		Assert.Equal (0.5f, bar.value);
		Assert.False (Exit.IsOpen ());
		TestGame.KillEnemies ();
		Assert.True (Exit.IsOpen ());
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void TrapsCycleHurtAndPushTheKingUntilTheQuestIsCompleted ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Traps");
		EpicDebugger.instance.disableEnemyAttacking = true;
		EpicTrap[] traps = Object.FindObjectsOfType<EpicTrap> ();
		Assert.Equal (2, traps.Length);
		int hitpoints = king.GetStatAsInt ("Current Hitpoints");
		Vector3 trap = traps[0].transform.position;
		// The king starts 0.2 units off the trap's center.
		king.transform.position = trap + new Vector3 (0.2f, 0, 0);
		Engine.RunSeconds (3);
		Assert.True (king.GetStatAsInt ("Current Hitpoints") < hitpoints);
		Vector3 pushed = king.transform.position - trap;
		pushed.y = 0;
		// Only horizontal distance is measured, and it must exceed 0.5 units from the trap.
		Assert.True (pushed.magnitude > 0.5f);
		TestGame.KillEnemies ();
		Assert.True (Exit.IsOpen ());
		// Completing the quest sinks both traps below y = -0.5.
		Assert.True (Array.TrueForAll (traps, t => t.transform.position.y < -0.5f));
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void WindsPushTheKing ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Winds");
		EpicDebugger.instance.disableEnemyAttacking = true;
		Vector3 start = new Vector3 (1.5f, 0, 1);
		king.transform.position = start;
		Engine.RunSeconds (1);
		// Only z is measured; the wind must move the king more than 0.3 units in one second.
		Assert.True (Mathf.Abs (king.transform.position.z - start.z) > 0.3f);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void TornadoHurtsTheKingUntilTheQuestIsCompleted ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Tornado");
		EpicDebugger.instance.disableEnemyAttacking = true;
		Tornado tornado = Object.FindObjectOfType<Tornado> ();
		int hitpoints = king.GetStatAsInt ("Current Hitpoints");
		king.transform.position = tornado.transform.position;
		Engine.RunSeconds (1);
		Assert.True (king.GetStatAsInt ("Current Hitpoints") < hitpoints);
		TestGame.KillEnemies ();
		Assert.True (tornado == null);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void FootballKickedIntoTheGoal ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Football");
		EpicFootball ball = Object.FindObjectOfType<EpicFootball> ();
		Vector3 goal = Object.FindObjectOfType<GoalTrigger> ().transform.position - ball.transform.position;
		goal.y = 0;
		// The king stands half a unit behind the ball on the line from the goal through the ball,
		// so his hit sends it toward the goal.
		king.transform.position = ball.transform.position - goal.normalized * 0.5f;
		ball.Hit (king);
		Engine.RunSeconds (2);
		// The ball is destroyed once it reaches the goal.
		Assert.True (ball == null);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void CaptureTheFlagCarriedOntoTheTriggerTileCompletes ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "CaptureTheFlag");
		// The flag is the EpicItem with tier -1.
		EpicItem flag = Object.FindObjectsOfType<EpicItem> ().First (i => i.tier == -1);
		Step (king, flag.transform.position);
		Engine.RunSeconds (1);
		// Picking up the flag makes it the king's weapon, and carrying it onto the trigger tile
		// completes the quest.
		Assert.Equal (flag, king.GetWeapon ());
		Assert.False (Exit.IsOpen ());
		Step (king, Object.FindObjectOfType<TriggerTile> ().transform.position);
		Assert.True (Exit.IsOpen ());
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void BlockedRocksAreBrokenByBombsFromTheBombTile ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Blocked");
		EpicDebugger.instance.immortalKing = true;
		EpicRock rock = Object.FindObjectOfType<EpicRock> ();
		int hitpoints = rock.hitpoints;
		// Stepping on the bomb tile produces exactly one bomb; the king then moves to tile (3,2)
		// for the 12-second wait.
		Step (king, Object.FindObjectOfType<BombTrigger> ().transform.position);
		Assert.Single (Object.FindObjectsOfType<EpicBomb> ());
		Step (king, RandomTilemap.instance.GetTile (3, 2).transform.position);
		Engine.RunSeconds (12);
		// The rock either breaks or loses exactly one hitpoint.
		Assert.True (rock == null || rock.hitpoints == hitpoints - 1);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void BombsGoingOffTogetherBesideAOneHitRockBreakItAllGoOffAndTheWayOpens ()
	{
		TestGame.StartAdventure ("Key Castle A1", "Blocked");
		EpicDebugger.instance.immortalKing = true;
		EpicRock rock = Object.FindObjectOfType<EpicRock> ();
		// Size 1 makes the rock break from a single hit.
		rock.SetSize (1);
		EpicBomb[] bombs = new EpicBomb[3];
		for (int i = 0; i < bombs.Length; i++)
		{
			// The three bombs sit 0.5 units apart near the rock, close enough to chain.
			bombs[i] = ((GameObject)Object.Instantiate (Resources.Load ("Prefabs/Objects/epic_bomb"), rock.transform.position + new Vector3 (0.5f * i, 0, 0.5f), Quaternion.identity)).GetComponent<EpicBomb> ();
		}
		bombs[0].Explode ();
		Engine.Step ();
		// One explosion, once a frame has passed, leaves the rock and all three bombs destroyed.
		Assert.True (rock == null);
		Assert.All (bombs, bomb => Assert.True (bomb == null));
		Engine.Step ();
		// The exit opens one frame after the rock is gone.
		Assert.True (Exit.IsOpen ());
		Assert.Empty (Engine.errors);
	}

	static bool ExitReachableFromEntry ()
	{
		RandomTilemap map = RandomTilemap.instance;
		// The search starts at (3,1). The list works as a queue: n walks forward while new points
		// are appended.
		List<Point> reached = new List<Point> { new Point (3, 1) };
		for (int n = 0; n < reached.Count; n++)
		{
			foreach (Point step in new Point[] { new Point (1, 0), new Point (-1, 0), new Point (0, 1), new Point (0, -1) })
			{
				Point next = reached[n] + step;
				// A neighbour is added only if it is inside the map, not blocked, has no Fireplace
				// under its tile, and has not been reached before.
				if (map.IsWithinMap (next) && !map.IsBlocked (next.x, next.y) && map.GetTile (next).GetComponentInChildren<Fireplace> () == null && !reached.Contains (next))
				{
					reached.Add (next);
				}
			}
		}
		// True when (0,1) was reached from (3,1).
		return reached.Contains (new Point (0, 1));
	}

	[Fact]
	public void CampfireRoomsKeepAWayFromTheEntryToTheExit ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Campfire");
		for (int seed = 0; seed < 30; seed++)
		{
			// Each seed regenerates the Campfire room at level 2 through the debugger's next-level
			// settings, so 30 different layouts are checked.
			UnityEngine.Random.InitState (seed);
			EpicDebugger.instance.nextLevelNumber = 2;
			EpicDebugger.instance.nextLevelQuest = LevelStructure.instance.GetQuest ("Campfire");
			EpicData.epicInstance.ChangeLevel (RandomTilemap.instance.gameObject, king.transform, false);
			Engine.RunSeconds (1);
			Assert.NotNull (Object.FindObjectOfType<Fireplace> ());
			// The seed is in the message so a failing layout can be rebuilt with the same seed.
			Assert.True (ExitReachableFromEntry (), "seed " + seed);
		}
	}

	[Fact]
	public void BlockoldsOnEveryTrapComplete ()
	{
		TestGame.StartAdventure ("Key Castle A1", "BlockoldTraps");
		EpicDebugger.instance.disableEnemyAttacking = true;
		BlockoldTrap[] traps = Object.FindObjectsOfType<BlockoldTrap> ();
		GameCharacter[] blockolds = Array.FindAll (GameData.instance.GetEnemies (), e => e != null);
		Assert.Equal (traps.Length, blockolds.Length);
		for (int i = 0; i < blockolds.Length; i++)
		{
			// The blockolds are parked at tiles (0,2), (3,2), (6,2) and so on, away from the
			// traps.
			blockolds[i].transform.position = RandomTilemap.instance.GetTile (3 * i, 2).transform.position;
		}
		for (int i = 0; i < traps.Length; i++)
		{
			// Each trap is filled in turn, and the exit must stay shut until the last one is
			// covered.
			Engine.RunSeconds (0.5f);
			Assert.False (Exit.IsOpen ());
			blockolds[i].transform.position = traps[i].transform.position;
		}
		Engine.RunSeconds (0.5f);
		Assert.True (Exit.IsOpen ());
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void FallingTilesDropAfterTheKingTakesTheirTreasure ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "FallingTiles");
		DroppingTreasureTile tile = Object.FindObjectOfType<DroppingTreasureTile> ();
		Step (king, tile.transform.position);
		Step (king, RandomTilemap.instance.GetTile (1, 1).transform.position);
		Engine.RunSeconds (2);
		Assert.True (tile == null);
		// The king collects gold from the tile, and the tile is destroyed after he steps off.
		Assert.True (king.GetStatAsInt ("Gold") > 0);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void RisingSpikesRoomRunsItsHandlerAndEndsWithItsEnemies ()
	{
		TestGame.StartAdventure ("Key Castle A1", "RisingSpikes");
		Assert.IsType<RisingSpikesQuestHandler> (EpicData.epicInstance.GetQuestHandler ());
		TestGame.KillEnemies ();
		Assert.True (Exit.IsOpen ());
		Assert.Empty (Engine.errors);
	}
}
