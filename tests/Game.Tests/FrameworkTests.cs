/*
 * Checks characters, stats, inventory, quest completion and tile pathing against a small room that
 * the helpers build by hand instead of loading a scene. Each test calls StartRoom first. It
 * restarts the test game, clears CurrentGameData, and creates an EpicData whose current quest has
 * the requested goal. AddPlayer then gives that EpicData a King and sets the current adventure.
 * Spawn and Item build characters and equipment whose stats come from name/value strings. Tests
 * activate spawned objects themselves, so a character only initializes after its stats are set.
 */
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	static EpicData StartRoom (QuestGoal goal)
	{
		TestGame.Start (null);
		CurrentGameData.Reset ();
		new GameObject ("Exit Target");
		new GameObject ("Enter Target");
		EpicData data = new GameObject ("EpicData").AddComponent<EpicData> ();
		EpicQuest quest = ScriptableObject.CreateInstance<EpicQuest> ();
		quest.goal = goal;
		data.SetCurrentQuest (quest, false);
		return data;
	}

	static void AddPlayer (EpicData data)
	{
		// The player comes from the King prefab and is created at a fresh "Spawn" object, which
		// sits at the world origin.
		data.playerPrefab = (GameObject)Resources.Load ("Prefabs/Characters/King");
		data.CreatePlayer (new GameObject ("Spawn").transform);
		// Set after CreatePlayer; tests that finish a quest need an adventure to record progress
		// against.
		CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure ("Key Castle A1");
	}

	static T Spawn<T> (string name, params string[] stats) where T : EpicCharacter
	{
		// The collider, renderer and Inventory are attached here because tests later read
		// collider, renderer and myInventory on the character.
		GameObject go = new GameObject (name, typeof(BoxCollider), typeof(SkinnedMeshRenderer), typeof(Inventory));
		// The object is deactivated before AddComponent so the component's Awake waits until a
		// test activates it. By then the SetStat values below are in place.
		go.SetActive (false);
		T character = go.AddComponent<T> ();
		character.blockAnimationName = "";
		character.runAnimationName = "";
		EpicEnemy enemy = character as EpicEnemy;
		if (enemy != null)
		{
			enemy.canHaveHat = false;
		}
		// stats alternates name and value, so its length must be even; ("Hitpoints", "5") sets
		// Hitpoints to "5".
		for (int i = 0; i < stats.Length; i += 2)
		{
			character.SetStat (stats[i], stats[i + 1]);
		}
		return character;
	}

	static EpicItem Item (string name, ItemSlot slot, int tier, string stat, string value)
	{
		// The Collectible component is added alongside so the item can be picked up, like loot
		// found in a room.
		EpicItem item = new GameObject (name, typeof(Collectible)).AddComponent<EpicItem> ();
		item.slot = slot;
		item.tier = tier;
		item.SetStat (stat, value);
		return item;
	}

	[Fact]
	public void HitsDamageUntilDeathAndTheBodyStays ()
	{
		StartRoom (QuestGoal.GetTreasure);
		// Min and Max Damage are both 2, so every hit from this attacker deals exactly 2.
		EpicEnemy attacker = Spawn<EpicEnemy> ("Derp Goblin", "Min Damage", "2", "Max Damage", "2");
		EpicEnemy target = Spawn<EpicEnemy> ("Derp Goblin", "Hitpoints", "5");
		EpicEnemy other = Spawn<EpicEnemy> ("Derp Goblin", "Hitpoints", "5");
		attacker.gameObject.SetActive (true);
		target.gameObject.SetActive (true);
		other.gameObject.SetActive (true);
		// One frame lets the three freshly activated goblins run their first update before combat
		// starts.
		Engine.Step ();
		target.Hit (attacker);
		// 5 hitpoints minus a 2-point hit leaves 3; RecoverHP(5) then refills only up to the 5
		// maximum.
		Assert.Equal (3, target.hitpoints);
		target.RecoverHP (5);
		Assert.Equal (5, target.hitpoints);
		target.Hit (attacker);
		target.Hit (attacker);
		Assert.False (target.isDead);
		// Hits take the target from 5 to 3 to 1, and this third hit kills it with hitpoints
		// clamped at 0 rather than -1.
		target.Hit (attacker);
		Assert.True (target.isDead);
		Assert.Equal (0, target.hitpoints);
		Assert.False (target.targetable);
		Assert.False (target.collider.enabled);
		// A dead character is not revived by healing, so hitpoints stay 0.
		target.RecoverHP (5);
		Assert.Equal (0, target.hitpoints);
		other.Die (true);
		Assert.False (other.visible);
		Assert.False (other.renderer.enabled);
		Engine.RunSeconds (3f);
		// Unity's overloaded == treats destroyed objects as null, so this shows both bodies still
		// exist after 3 seconds while the dead one has sunk below the floor.
		Assert.True (target != null && other != null);
		Assert.True (target.transform.position.y < -0.5f);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ImmortalKingLosesNoHitpointsInTheEditor ()
	{
		StartRoom (QuestGoal.GetTreasure);
		King king = Spawn<King> ("King", "Hitpoints", "4");
		king.gameObject.tag = "Player";
		king.gameObject.SetActive (true);
		// Outside editor debugging, damage applies normally: 4 - 1 = 3.
		king.ReduceHP (1);
		Assert.Equal (3, king.hitpoints);
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = true;
		EpicDebugger.instance.immortalKing = true;
		try
		{
			// With editor mode, debugging and immortalKing all on, a 3-point hit that would reach
			// 0 leaves the king at 3 and alive.
			king.ReduceHP (3);
			Assert.Equal (3, king.hitpoints);
			Assert.False (king.isDead);
		}
		finally
		{
			// The debugger instance is shared, so its flags are switched off again even when an
			// assertion fails.
			EpicDebugger.instance.enableDebugging = false;
			EpicDebugger.instance.immortalKing = false;
		}
	}

	[Fact]
	public void StatsAreReadBeforeAwakeWithDefaultsAndCasualVariants ()
	{
		StartRoom (QuestGoal.GetTreasure);
		// "Hitpoints-casual" is the casual-mode variant of "Hitpoints"; "Weight" is left unset to
		// exercise the default.
		EpicEnemy enemy = Spawn<EpicEnemy> ("Derp Goblin", "Hitpoints", "6", "Hitpoints-casual", "3", "Max Damage", "2");
		EpicSettings.casual = true;
		// In casual mode the stat already reads 3 from the variant before the object has been
		// activated.
		Assert.Equal (3, enemy.GetStatAsInt ("Hitpoints"));
		enemy.gameObject.SetActive (true);
		Assert.Equal (3, enemy.hitpoints);
		Assert.Equal (2, enemy.GetStatAsInt ("Max Damage"));
		// A stat that was never set returns the supplied default, here 1.5.
		Assert.Equal (1.5f, enemy.GetStatAsFloat ("Weight", 1.5f));
		EpicSettings.casual = false;
		// Once casual is switched off, maxHitpoints reads the normal value of 6 rather than the 3
		// used at activation.
		Assert.Equal (6, enemy.maxHitpoints);
		enemy.myInventory.Equip (Item ("epic_club", ItemSlot.Weapon, 1, "Max Damage", "3"));
		// Equipped items add to the base stat: 2 from the goblin plus 3 from the club gives 5.
		Assert.Equal (5, enemy.GetStatAsInt ("Max Damage"));
	}

	[Fact]
	public void KingKeepsTheBestItemPerSlotAndReclaimsStolenOnes ()
	{
		StartRoom (QuestGoal.GetTreasure);
		King king = Spawn<King> ("King", "Hitpoints", "4", "Min Damage", "1");
		king.gameObject.tag = "Player";
		king.gameObject.AddComponent<KingAttack> ();
		king.gameObject.SetActive (true);
		EpicItem sword = Item ("epic_sword_2", ItemSlot.Weapon, 2, "Min Damage", "2");
		EpicItem shield = Item ("epic_shield_1", ItemSlot.Shield, 1, "Block Skill", "0.5");
		king.CollectItem (sword);
		king.CollectItem (shield);
		// The tier-1 sword carries the larger bonus (9) but is not equipped over the tier-2 sword,
		// so the choice goes by tier.
		king.CollectItem (Item ("epic_sword_1", ItemSlot.Weapon, 1, "Min Damage", "9"));
		Assert.Same (sword, king.GetWeapon ());
		Assert.Same (shield, king.myInventory.GetEquipped (ItemSlot.Shield));
		// A base of 1 plus the tier-2 sword's 2 gives 3.
		Assert.Equal (3, king.GetStatAsInt ("Min Damage"));
		// A stolen item leaves the slot empty, is deactivated, and stops adding its bonus, so Min
		// Damage falls back to 1.
		king.myInventory.Steal (sword);
		Assert.Null (king.GetWeapon ());
		Assert.False (sword.gameObject.activeSelf);
		Assert.Equal (1, king.GetStatAsInt ("Min Damage"));
		// ReclaimItems re-equips the stolen sword and parents it back under the king, restoring 3.
		king.ReclaimItems ();
		Assert.Same (sword, king.GetWeapon ());
		Assert.Same (king.transform, sword.transform.parent);
		Assert.Equal (3, king.GetStatAsInt ("Min Damage"));
		EpicItem better = Item ("epic_sword_3", ItemSlot.Weapon, 3, "Min Damage", "4");
		king.CollectItem (better);
		Assert.Same (better, king.GetWeapon ());
		// The replaced sword is dropped from the inventory's item list entirely, not just
		// unequipped.
		Assert.DoesNotContain (sword, king.myInventory.GetItemList (false));
	}

	[Fact]
	public void LastEnemyKilledCompletesADefeatEnemiesQuest ()
	{
		EpicData data = StartRoom (QuestGoal.DefeatEnemies);
		AddPlayer (data);
		// A LevelProperties record for this adventure is saved first so LevelProperties.Load below
		// has a record for completion to be written into.
		new LevelProperties { currentAdventure = CurrentGameData.instance.currentAdventure }.Save ();
		EpicEnemy first = Spawn<EpicEnemy> ("Derp Goblin", "Hitpoints", "1");
		EpicEnemy second = Spawn<EpicEnemy> ("Derp Goblin", "Hitpoints", "1");
		first.gameObject.SetActive (true);
		second.gameObject.SetActive (true);
		// data.monsters counts activated enemies, and a death by ReduceHP or by Die each lowers it
		// by one.
		Assert.Equal (2, data.monsters);
		first.ReduceHP (1);
		Assert.Equal (1, data.monsters);
		Assert.True (data.isQuestActive);
		// Killing the last enemy ends a DefeatEnemies quest, writes questCompleted to the level
		// properties, and leaves a King save on disk.
		second.Die ();
		Assert.Equal (0, data.monsters);
		Assert.False (data.isQuestActive);
		Assert.True (LevelProperties.Load ().questCompleted);
		Assert.True (King.SaveExists ());
	}

	[Fact]
	public void RoomPathsGoAroundBlockedTiles ()
	{
		AddPlayer (StartRoom (QuestGoal.DefeatEnemies));
		Object.Instantiate (Resources.Load ("Prefabs/Levels/Map-forest"));
		Engine.Step ();
		RandomTilemap map = RandomTilemap.instance;
		for (int x = 0; x < map.size.x; x++)
		{
			for (int y = 0; y < map.size.y; y++)
			{
				// Every tile in column x = 1 is blocked except (1,2), so a path across has to
				// detour through that one gap.
				map.GetTile (x, y).GetComponent<Tile> ().walkable = x != 1 || y == 2;
			}
		}
		Point[] path = map.GetPath (new Point (0, 0), new Point (3, 0));
		// The only shortest route is (0,0),(0,1),(0,2),(1,2),(2,2),(2,1),(2,0),(3,0), which is 8
		// points including both ends.
		Assert.Equal (8, path.Length);
		Assert.Equal (new Point (0, 0), path[0]);
		Assert.Equal (new Point (3, 0), path[7]);
		for (int i = 1; i < path.Length; i++)
		{
			// A squared length of 1 means each step moves to a side neighbour, never diagonally.
			Assert.Equal (1, (path[i] - path[i - 1]).sqrLength);
			Assert.True (map.GetTile (path[i]).GetComponent<Tile> ().walkable);
		}
		// Blocking the gap closes column 1 completely, and GetPath reports the unreachable target
		// as null.
		map.GetTile (1, 2).GetComponent<Tile> ().walkable = false;
		Assert.Null (map.GetPath (new Point (0, 0), new Point (3, 0)));
	}
}
