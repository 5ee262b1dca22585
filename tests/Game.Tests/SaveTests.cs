/*
 * Round-trips the save layer. LevelProperties and ThroneRoomData are filled, saved, dropped from
 * memory, loaded again and compared field by field. A third test checks that a twice-completed
 * achievement pops up only once and stays completed. Each test begins with TestGame.Start, so
 * saves land in a new empty data folder.
 */
using UnityEngine;
using Xunit;

public class SaveTests
{
	[Fact]
	public void LevelPropertiesKeepTilesEnemiesAndQuest ()
	{
		TestGame.Start (null);
		LevelProperties level = new LevelProperties ();
		level.levelNumber = 2;
		level.questName = "DefeatEnemies";
		level.levelType = "forest";
		level.chestItemSlot = ItemSlot.Shield;
		level.currentAdventure = LevelStructure.instance.GetAdventure ("Key Castle A1");
		// Uses a 2x1 tile grid: one plain tile, and one blocked tile with a rock count and a
		// special.
		level.tiles = new LevelProperties.TileData[2, 1];
		level.tiles[0, 0] = new LevelProperties.TileData { number = 3 };
		level.tiles[1, 0] = new LevelProperties.TileData { blocked = true, rock = 2, special = "epic_buttontile" };
		LevelProperties.EnemyData goblin = new LevelProperties.EnemyData { name = "Derp Goblin", hat = EpicEnemyHat.Witch };
		goblin.position = new Vector3 (1f, 0.1f, 2f);
		level.enemies = new LevelProperties.EnemyData[] { goblin };
		// Start gave a fresh folder, so no level file exists before Save.
		Assert.False (LevelProperties.Exists ());
		level.Save ();
		LevelProperties loaded = LevelProperties.Load ();
		Assert.Equal (2, loaded.levelNumber);
		Assert.Equal ("DefeatEnemies", loaded.questName);
		Assert.Equal (ItemSlot.Shield, loaded.chestItemSlot);
		// The loaded adventure must be the same instance LevelStructure holds, not an equal copy.
		Assert.Same (level.currentAdventure, loaded.currentAdventure);
		// bossModifiers was never set and must come back null.
		Assert.Null (loaded.bossModifiers);
		Assert.Equal (3, loaded.tiles[0, 0].number);
		Assert.True (loaded.tiles[1, 0].blocked);
		Assert.Equal (2, loaded.tiles[1, 0].rock);
		Assert.Equal ("epic_buttontile", loaded.tiles[1, 0].special);
		Assert.Equal ("Derp Goblin", loaded.enemies[0].name);
		Assert.Equal (new Vector3 (1f, 0.1f, 2f), loaded.enemies[0].position);
		Assert.Equal (EpicEnemyHat.Witch, loaded.enemies[0].hat);
		LevelProperties.Delete ();
		Assert.False (LevelProperties.Exists ());
	}

	[Fact]
	public void ThroneRoomDataRoundTripsUntilTheSavesAreWiped ()
	{
		TestGame.Start (null);
		ThroneRoomData.Reset ();
		Assert.False (ThroneRoomData.Exists ());
		ThroneRoomData data = ThroneRoomData.SaveWaypointLevel (3, "forest", null);
		data.goldStash = 120;
		data.currentAdventure = "Key Castle A1";
		data.CompleteCastle ("Key Castle A2");
		data.AddCollectedItem ("epic_sword_2");
		ThroneRoomData.Save ();
		Assert.True (ThroneRoomData.Exists ());
		// Reset drops the in-memory instance, so Load has to read from disk. The NotSame check
		// confirms this.
		ThroneRoomData.Reset ();
		ThroneRoomData loaded = ThroneRoomData.Load ();
		Assert.NotSame (data, loaded);
		Assert.Equal (120, loaded.goldStash);
		Assert.Equal ("Key Castle A1", loaded.currentAdventure);
		Assert.True (loaded.IsCastleCompleted ("Key Castle A2"));
		// Only the castle passed to CompleteCastle counts as completed, even though A1 is the
		// current adventure.
		Assert.False (loaded.IsCastleCompleted ("Key Castle A1"));
		Assert.Equal ("Key Castle A2", loaded.lastCompletedCastle);
		Assert.True (loaded.HasCollectedItem ("epic_sword_2"));
		Assert.Equal (3, loaded.GetWaypointLevel ());
		Assert.Equal ("forest", loaded.waypointTerrain);
		Assert.Null (loaded.previousAdventure);
		// Once all files are deleted, Exists is false and a fresh Load starts with an empty stash.
		SaveGame.DeleteAllFiles ();
		Assert.False (ThroneRoomData.Exists ());
		ThroneRoomData.Reset ();
		Assert.Equal (0, ThroneRoomData.Load ().goldStash);
	}

	[Fact]
	public void CompletedAchievementIsRememberedAndPoppedOnce ()
	{
		// Clears both data singletons before the Test scene loads.
		CurrentGameData.Reset ();
		ThroneRoomData.Reset ();
		TestGame.Start ("Test");
		Engine.Run (2);
		GameUI ui = (GameUI)UIBase.instance;
		UITextInstance text = ui.parser.GetElement<UITextInstance> ("achievement_text");
		string id = "DW_EPIC_ADVENTURE_FALL_DOWN";
		SocialWrapper.CompleteAchivement (id);
		// The achievement is completed twice on purpose, to check for duplicate popups.
		SocialWrapper.CompleteAchivement (id);
		Engine.Run (2);
		Assert.Equal (Achievements.GetName (id), text.text);
		// The text is blanked and 10 s pass; a second popup for the duplicate would write the name
		// back.
		text.text = "";
		Engine.RunSeconds (10f);
		Assert.Equal ("", text.text);
		// The completion must survive an engine reset.
		Engine.Reset ();
		Assert.True (SocialWrapper.IsAchievementCompleted (id));
	}
}
