/*
 * Regression checks for single scenarios in rooms, saves, screen handling, enemies and bosses,
 * each starting from TestGame. ResumeTheRoom clears CurrentGameData and reloads the Test scene.
 * This lets a test check how a room is rebuilt without the in-memory current-game data. Several
 * tests change debugger settings or quest data before entering an adventure, so the room is built
 * from those changes.
 */
using UnityEngine;
using Xunit;

public class SlipTests
{
	static void ResumeTheRoom ()
	{
		CurrentGameData.Reset ();
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
	}

	[Fact]
	public void OpenedChestStaysOpenWhenTheRoomIsResumed ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "TreasureRoom");
		Chest chest = Object.FindObjectOfType<Chest> ();
		// Hits until the chest opens, with no step cap.
		while (!chest.isOpen)
		{
			chest.Hit (king);
		}
		ResumeTheRoom ();
		// A chest that was opened must not be rebuilt in the resumed room.
		Assert.Null (Object.FindObjectOfType<Chest> ());
	}

	[Fact]
	public void CampfireItemEndsItsSlideWhereItSlidInAResumedRoom ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Campfire");
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Exit");
		ResumeTheRoom ();
		Fireplace fire = Object.FindObjectOfType<Fireplace> ();
		// Gives the fireplace one item, at tile (0, 2) with no rotation, before the enemies are
		// killed.
		fire.spawningItems = new GameObject[] { new GameObject ("Item") };
		fire.itemLocations = new Point[] { new Point (0, 2) };
		fire.itemRotations = new Vector3[] { Vector3.zero };
		TestGame.KillEnemies ();
		// The spawned clone must rest at ground height, compared to 3 decimal places.
		Assert.Equal (GameData.instance.groundHeight, GameObject.Find ("Item(Clone)").transform.localPosition.y, 3);
	}

	[Fact]
	public void PortraitScreenKeepsTheGameRunning ()
	{
		TestGame.Start (null);
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (2);
		// 600x800 is taller than wide, and the game must keep timeScale at 1.
		Engine.SetScreen (600, 800);
		Engine.Run (3);
		Assert.Equal (1f, Time.timeScale);
	}

	[Fact]
	public void DebugJumpToLevelOnAFreshSaveBuildsTheFirstRoom ()
	{
		TestGame.Start (null);
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = true;
		EpicDebugger.instance.jumpToLevel = true;
		EpicDebugger.instance.nextAdventureName = "Key Castle A1";
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		Assert.NotNull (RandomTilemap.instance);
		// Jumping straight to a level on a fresh save must build the tilemap and set Current Level
		// to "1".
		Assert.Equal ("1", GameData.instance.Get ("Current Level"));
	}

	[Fact]
	public void ThiefHitButNotKilledKeepsItsDeathItem ()
	{
		King king = TestGame.StartAdventure ("Gold Chest A1");
		// Spawns the thief through the chest's ExplodeItems, then finds it under the tilemap.
		Object.FindObjectOfType<Chest> ().GetComponent<ExplodeItems> ().SpawnMonster ("Blockold Stealer");
		EpicEnemy thief = RandomTilemap.instance.GetComponentInChildren<EpicEnemy> ();
		ExplodeItems explodeItems = thief.GetComponent<ExplodeItems> ();
		// Forces exactly one drop, so any death item would be an epic_sword_t2 object.
		explodeItems.items = new string[] { "Prefabs/Objects/epic_sword_t2" };
		explodeItems.minItems = explodeItems.maxItems = 1;
		Engine.RunSeconds (1);
		// With 20 hitpoints one hit leaves the thief alive, so its hitpoints must be 1–19 and no
		// sword may appear.
		thief.hitpoints = 20;
		thief.Hit (king);
		Engine.RunSeconds (0.5f);
		Assert.InRange (thief.hitpoints, 1, 19);
		Assert.Null (GameObject.Find ("epic_sword_t2"));
	}

	[Fact]
	public void BossSpawnsInARoomWithoutEnemySpawnTiles ()
	{
		TestGame.Start ("Test");
		EpicQuest quest = LevelStructure.instance.GetQuest ("DefeatBoss");
		quest.DeserializeMap ();
		// The map cell is changed and reserialized before entering the adventure, so the boss room
		// is built from the edited map.
		quest.map[3, 2] = TileProperty.AlwaysFree;
		quest.SerializeMap ();
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = EpicDebugger.instance.skipIntro = true;
		TestGame.EnterAdventure ("Key Castle A2", "DefeatBoss");
		Assert.NotNull (Object.FindObjectOfType<EpicBoss> ());
	}

	[Fact]
	public void StealMissesAKingWhoLeftItsRange ()
	{
		King king = EnemyTests.Enter ("Gate A1");
		// The king stands 0.6 units from the thief's spawn at x 2.4, carrying 7 gold and 1
		// hitpoint.
		king.transform.position = new Vector3 (3, 0, 2);
		king.SetStat ("Gold", "7");
		king.hitpoints = 1;
		EpicEnemy thief = RandomTilemap.instance.SpawnEnemy ("Blockold Stealer", new Vector3 (2.4f, 0, 2), true).GetComponent<EpicEnemy> ();
		thief.OnLevelStarted (true);
		StealAttack steal = thief.GetComponent<StealAttack> ();
		while (!steal.isAttacking)
		{
			Engine.Step ();
		}
		// Once the steal starts, the king jumps about 3.6 units away, and the thief must end up
		// carrying nothing.
		king.transform.position = new Vector3 (0, 0, 0);
		Engine.RunSeconds (0.5f);
		Assert.False (thief.GetComponent<ObjectCarrier> ().isCarrying);
	}

	[Fact]
	public void FireballHittingTheKingShowsOneHitEffect ()
	{
		King king = TestGame.StartAdventure ("Gate A1");
		// Spawns the fireball 1.5 units along x and 0.5 above the king, with its look rotation
		// off.
		GameObject fireball = (GameObject)Object.Instantiate (Resources.Load ("Prefabs/Objects/epic_spell_fireball"), king.transform.position + new Vector3 (1.5f, 0.5f, 0), Quaternion.identity);
		fireball.GetComponent<EpicSpell> ().setLookRotation = false;
		Engine.RunSeconds (1);
		// Counts the explosion effect objects; exactly one may exist.
		Assert.Single (System.Array.FindAll (Object.FindObjectsOfType<GameObject> (), o => o.name == "effect_explosion(Clone)"));
	}

	[Fact]
	public void MeteorStormBossDiesInATrapsRoom ()
	{
		TestGame.Start ("Test");
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = EpicDebugger.instance.skipIntro = true;
		EpicDebugger.instance.ForceBoss = EpicDebugger.instance.singleModifierBoss = true;
		// An empty enemy list plus a forced single-modifier boss leaves the boss as the room's
		// only enemy set up here.
		EpicDebugger.instance.nextLevelEnemies = new System.Collections.Generic.List<EpicEnemy> ();
		((EpicBoss)EpicCharacter.LoadCharacter ("Goblin King")).modifier = EpicBoss.Modifier.MeteorStormer;
		// Swaps the DefeatBoss quest's handler to TrapsQuestHandler before entering.
		LevelStructure.instance.GetQuest ("DefeatBoss").questHandlerName = "TrapsQuestHandler";
		TestGame.EnterAdventure ("Key Castle A2");
		GameData.instance.GetEnemies ()[0].ReduceHP (100);
		Engine.RunSeconds (1);
		// Joins the error list and compares it with "", so a failure prints every logged error.
		Assert.Equal ("", string.Join ("\n", Engine.errors));
	}
}
