/*
 * Tests enemy behavior in the Gate A1 room: steering modes, aggro, melee, thieves, cubes,
 * tentacles and witch spells. Enter uses EpicDebugger flags so the room holds exactly the named
 * enemies. Place then positions the king and enemy 0 and can switch its steering mode. Distance
 * measures on the ground plane only. Waits are written as frame- or time-bounded loops that stop
 * early once the condition holds, so a broken behavior fails an assert instead of hanging.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EnemyTests
{
	/// <summary>
	/// Public so other test classes can use it. The list and the count must be set before
	/// EnterAdventure spawns the room. Setting enemyCount to the number of names gives exactly
	/// those enemies. With no names, the room starts empty and enemies are spawned by hand. Returns
	/// the king.
	/// </summary>
	public static King Enter (string adventure, params string[] enemies)
	{
		TestGame.Start ("Test");
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = true;
		EpicDebugger.instance.skipIntro = true;
		EpicDebugger.instance.nextLevelEnemies = new List<EpicEnemy> ();
		foreach (string enemy in enemies)
		{
			EpicDebugger.instance.nextLevelEnemies.Add ((EpicEnemy)EpicCharacter.LoadCharacter (enemy));
		}
		EpicDebugger.instance.overrideEnemyCount = true;
		EpicDebugger.instance.enemyCount = enemies.Length;
		return TestGame.EnterAdventure (adventure);
	}

	/// <summary>
	/// Moves only enemy 0 from GameData. A null mode leaves the enemy's steering as it was.
	/// Otherwise the string goes to SetSteeringMode.
	/// </summary>
	static EpicEnemy Place (King king, Vector3 kingAt, Vector3 enemyAt, string mode = null)
	{
		EpicEnemy enemy = (EpicEnemy)GameData.instance.GetEnemies ()[0];
		king.transform.position = kingAt;
		enemy.transform.position = enemyAt;
		if (mode != null)
		{
			enemy.GetComponent<SteeringAIControl> ().SetSteeringMode (mode);
		}
		return enemy;
	}

	/// <summary>
	/// Drops the height difference. For example, (3, 1, 2) against (0, 0, -2) gives (3, 0, 4) and a
	/// distance of 5.
	/// </summary>
	static float Distance (Entity a, Vector3 b)
	{
		Vector3 d = a.transform.position - b;
		d.y = 0;
		return d.magnitude;
	}

	/// <summary>
	/// Counts the slots that hold an item, so a stolen weapon lowers the count by one.
	/// </summary>
	static int Equipped (King king)
	{
		return System.Array.FindAll (king.myInventory.GetAllEquippedItems (), i => i != null).Length;
	}

	[Fact]
	public void SeekWalksTheTilePathToTheKing ()
	{
		King king = Enter ("Gate A1", "Derp Goblin");
		EpicEnemy goblin = Place (king, new Vector3 (3, 0, 2), new Vector3 (0, 0, 0));
		// Gives the goblin at most 20 × 0.5 = 10 s to get within one unit.
		for (int i = 0; i < 20 && Distance (goblin, king.transform.position) > 1f; i++)
		{
			Engine.RunSeconds (0.5f);
		}
		Assert.True (Distance (goblin, king.transform.position) <= 1f);
	}

	[Fact]
	public void FleeRunsFromTheKing ()
	{
		King king = Enter ("Gate A1", "Derp Goblin");
		// The goblin starts about 1.12 units from the king (offset 1, 0, 0.5). The loop waits up
		// to 6 s for it to get past 1.5 units, and the assert needs it beyond its fleeDistance.
		EpicEnemy goblin = Place (king, new Vector3 (3, 0, 2), new Vector3 (2, 0, 1.5f), "Flee");
		for (int i = 0; i < 12 && Distance (goblin, king.transform.position) <= 1.5f; i++)
		{
			Engine.RunSeconds (0.5f);
		}
		Assert.True (Distance (goblin, king.transform.position) > goblin.GetComponent<SteeringAIControl> ().fleeDistance);
	}

	[Fact]
	public void FleeUnderGazeBacksOffWhileWatchedAndClosesInOtherwise ()
	{
		King king = Enter ("Gate A1", "Goblin Witch");
		EpicEnemy witch = Place (king, new Vector3 (3, 0, 1), new Vector3 (2, 0, 1));
		// With no casting and a charge check only every 100 s, only the gaze-based steering moves
		// the witch.
		witch.castProbability = 0;
		witch.GetComponent<SteeringAIControl> ().chargeCheckInterval = 100;
		king.transform.rotation = Quaternion.Euler (0, 270, 0);
		Engine.RunSeconds (3);
		float watched = Distance (witch, king.transform.position);
		Assert.True (watched > 1.5f);
		king.transform.rotation = Quaternion.Euler (0, 90, 0);
		Engine.RunSeconds (4);
		Assert.True (Distance (witch, king.transform.position) < watched - 0.5f);
	}

	[Fact]
	public void WatchedWitchChargesForItsChargeDurationThenFleesAgain ()
	{
		King king = Enter ("Gate A1", "Goblin Witch");
		EpicEnemy witch = Place (king, new Vector3 (3, 0, 1), new Vector3 (1, 0, 1));
		king.transform.rotation = Quaternion.Euler (0, 270, 0);
		SteeringAIControl ai = witch.GetComponent<SteeringAIControl> ();
		System.Reflection.FieldInfo probability = typeof(SteeringAIControl).GetField ("chargeProbability", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		probability.SetValue (ai, 1f);
		Engine.RunSeconds (1.2f);
		Assert.Equal (SteeringMode.Seek, ai.steeringMode);
		Assert.Equal (2, witch.GetStatAsFloat ("Movement Speed"));
		probability.SetValue (ai, 0f);
		Engine.RunSeconds (1.5f);
		Assert.Equal (SteeringMode.FleeUnderGaze, ai.steeringMode);
		Assert.Equal (1, witch.GetStatAsFloat ("Movement Speed"));
	}

	[Fact]
	public void FleeTakesThePathToTheTileFurthestFromTheKing ()
	{
		King king = Enter ("Gate A1", "Derp Goblin");
		EpicEnemy goblin = Place (king, new Vector3 (3, 0, 2), new Vector3 (2, 0, 2), "Flee");
		// A flee distance of 5 keeps the goblin fleeing. It must end near the origin, the tile
		// furthest from the king at (3, 0, 2).
		goblin.GetComponent<SteeringAIControl> ().fleeDistance = 5;
		Engine.RunSeconds (6);
		Assert.True (Distance (goblin, new Vector3 (0, 0, 0)) < 1f);
	}

	[Fact]
	public void AGoblinStartedOutOfAggroRangeWaitsForTheKingToComeNear ()
	{
		King king = Enter ("Gate A1");
		king.transform.position = new Vector3 (3, 0, 2);
		// The king at (3, 0, 2) is about 3.6 units from the goblin, outside an aggro range of 2,
		// so the goblin stays put. At (1, 0, 1) he is about 1.41 away, inside the range, so the
		// goblin leaves its tile.
		EpicEnemy goblin = RandomTilemap.instance.SpawnEnemy ("Derp Goblin", new Vector3 (0, 0, 0), true).GetComponent<EpicEnemy> ();
		goblin.SetStat ("Aggro Range", "2");
		goblin.OnLevelStarted (true);
		Engine.RunSeconds (3);
		Assert.True (Distance (goblin, new Vector3 (0, 0, 0)) < 0.1f);
		king.transform.position = new Vector3 (1, 0, 1);
		Engine.RunSeconds (4);
		Assert.True (Distance (goblin, new Vector3 (0, 0, 0)) > 0.5f);
	}

	[Fact]
	public void EscapeHeadsForTheOpenExit ()
	{
		King king = Enter ("Gate A1", "Derp Goblin");
		EpicEnemy goblin = Place (king, new Vector3 (3, 0, 2), new Vector3 (0.5f, 0, 0), "Escape");
		Exit.Activate (true, EpicLevelType.Normal);
		Vector3 exit = Exit.GetClosestExitPoint (goblin.transform.position, true);
		Engine.RunSeconds (3);
		Assert.True (Distance (goblin, exit) < 0.8f);
	}

	[Fact]
	public void MeleeHitsTheKingInRangeOnly ()
	{
		King king = Enter ("Gate A1", "Derp Goblin");
		// The goblin cannot move and faces +x from (2, 0, 0). The king at (3, 0, 2) is about 2.24
		// away and must not be hit. At (2.9, 0, 0) he is 0.9 straight ahead and must lose
		// hitpoints.
		EpicDebugger.instance.disableEnemyMovement = true;
		EpicEnemy goblin = Place (king, new Vector3 (3, 0, 2), new Vector3 (2, 0, 0));
		goblin.transform.rotation = Quaternion.Euler (0, 90, 0);
		int hitpoints = king.hitpoints;
		Engine.RunSeconds (2);
		Assert.Equal (hitpoints, king.hitpoints);
		king.transform.position = new Vector3 (2.9f, 0, 0);
		Engine.RunSeconds (1);
		Assert.True (king.hitpoints < hitpoints);
	}

	/// <summary>
	/// Sets the king's gold and hitpoints and marks each inventory item stealable by the predicate.
	/// It then spawns the thief 0.6 units on the king's -x side and starts its level logic at once.
	/// </summary>
	static EpicEnemy SpawnThief (King king, int gold, int hp, System.Predicate<Item> stealable)
	{
		king.transform.position = new Vector3 (3, 0, 2);
		king.SetStat ("Gold", gold.ToString ());
		king.hitpoints = hp;
		foreach (Item item in king.myInventory.GetItemList ())
		{
			((EpicItem)item).canBeStolen = stealable (item);
		}
		EpicEnemy thief = RandomTilemap.instance.SpawnEnemy ("Blockold Stealer", new Vector3 (2.4f, 0, 2), true).GetComponent<EpicEnemy> ();
		thief.OnLevelStarted (true);
		return thief;
	}

	/// <summary>
	/// The first case gives 7 gold, 6 hitpoints and stealable items. The second gives no gold and
	/// nothing stealable, which leaves hitpoints as the only loss.
	/// </summary>
	[Theory]
	[InlineData (7, 6, true)]
	[InlineData (0, 6, false)]
	public void ThiefStealsOneKindAndDropsItWhenHit (int gold, int hp, bool stealableItems)
	{
		King king = Enter ("Gate A1");
		EpicEnemy thief = SpawnThief (king, gold, hp, item => stealableItems);
		int hitpoints = king.hitpoints, items = Equipped (king);
		Engine.RunSeconds (1);
		Assert.True (thief.GetComponent<ObjectCarrier> ().isCarrying);
		// Each term is 1 if that loss happened: 5 gold, 1 hitpoint or one equipped item. The sum
		// must be exactly 1, so the thief took a single kind.
		int lost = (king.GetStatAsInt ("Gold") == gold - 5 ? 1 : 0) + (king.hitpoints == hitpoints - 1 ? 1 : 0) + (Equipped (king) == items - 1 ? 1 : 0);
		Assert.Equal (1, lost);
		Assert.Equal (SteeringMode.Flee, thief.GetComponent<SteeringAIControl> ().steeringMode);
		thief.Hit (king);
		Engine.RunSeconds (1.5f);
		Assert.False (thief.GetComponent<ExplodeItems> ().HasCarriedItem ());
		// Gold only has to be back to at least its old value, while hitpoints and equipped items
		// must match exactly.
		Assert.True (king.GetStatAsInt ("Gold") >= gold && king.hitpoints == hitpoints && Equipped (king) == items);
	}

	[Fact]
	public void AThiefThatTookTheSwordDropsItWhenHitAndIsBeatenWithIt ()
	{
		King king = Enter ("Gate A1");
		// With no gold and only the equipped weapon stealable, the asserts expect the weapon to be
		// the thing taken. The loop then hits the thief up to 10 times, 0.5 s apart, until it
		// dies, and the exit must open.
		EpicEnemy thief = SpawnThief (king, 0, 1, item => item == king.myInventory.GetEquipped (ItemSlot.Weapon));
		Engine.RunSeconds (1);
		Assert.Null (king.myInventory.GetEquipped (ItemSlot.Weapon));
		thief.Hit (king);
		Engine.RunSeconds (1.5f);
		Assert.NotNull (king.myInventory.GetEquipped (ItemSlot.Weapon));
		for (int i = 0; i < 10 && !thief.isDead; i++)
		{
			thief.Hit (king);
			Engine.RunSeconds (0.5f);
		}
		Engine.RunSeconds (2);
		Assert.True (thief.isDead && Exit.IsOpen ());
	}

	[Fact]
	public void CubeSlowsAndHurtsWhoIsInsideAndSplitsOnDeath ()
	{
		King king = Enter ("Gate A1", "Jelly Cube");
		EpicDebugger.instance.disableEnemyMovement = true;
		// The cube sits on the king and cannot move. While inside, the king's speed multiplier
		// must be 0.5 (1 when the stat is absent) and he must lose hitpoints. He is moved away
		// before the kill. After the kill, exactly two live halves are expected, each of size 2
		// with 4 maximum hitpoints, and the monster count is 2.
		GelatinousCube cube = (GelatinousCube)Place (king, new Vector3 (2, 0, 1), new Vector3 (2, 0, 1));
		int hitpoints = king.hitpoints;
		Engine.RunSeconds (1.5f);
		Assert.Equal (0.5f, king.GetStatAsFloat ("Movement Speed Multiplier", 1f), 3);
		Assert.True (king.hitpoints < hitpoints);
		king.transform.position = new Vector3 (0, 0, 0);
		cube.ReduceHP (100);
		Engine.RunSeconds (1);
		GelatinousCube[] halves = System.Array.FindAll (Object.FindObjectsOfType<GelatinousCube> (), c => !c.isDead);
		Assert.Equal (2, halves.Length);
		Assert.True (halves[0].cubeSize == 2 && halves[0].maxHitpoints == 4 && GameData.instance.monsters == 2);
	}

	[Fact]
	public void CubeLeavesBurningDroppingsThatHurtTheKingAndSink ()
	{
		King king = Enter ("Gate A1", "Jelly Cube");
		EpicEnemy cube = Place (king, new Vector3 (3, 0, 2), new Vector3 (0, 0, 0));
		// Steps up to 60 frames until the moving cube has left a dropping. The cube is then moved
		// away and the king placed on the dropping, so only the dropping can hurt him.
		for (int i = 0; i < 60 && Object.FindObjectOfType<EpicFlamingDropping> () == null; i++)
		{
			Engine.Step ();
		}
		EpicFlamingDropping dropping = Object.FindObjectOfType<EpicFlamingDropping> ();
		int hitpoints = king.hitpoints;
		cube.transform.position = new Vector3 (3, 0, 2);
		king.transform.position = dropping.transform.position;
		Engine.RunSeconds (0.2f);
		Assert.True (king.hitpoints < hitpoints);
		Engine.RunSeconds (3);
		// The dropping must be destroyed within 3 s, which Unity's == reports as equal to null.
		Assert.True (dropping == null);
	}

	[Fact]
	public void TentaclePopsUpHitsAndGoesBackUnderground ()
	{
		King king = Enter ("Gate A1", "Tentacle");
		EpicEnemy tentacle = Place (king, new Vector3 (2.5f, 0, 1), new Vector3 (2, 0, 1));
		TentacleSpikerAttack attack = tentacle.GetComponent<TentacleSpikerAttack> ();
		// First waits out any attack in progress until the tentacle is hidden, then waits for the
		// next attack to start. This way the 0.5 s check sees a fresh pop-up on the Characters
		// layer. The 1.3 s check sees it back on UndergroundCharacters.
		for (int i = 0; i < 90 && (attack.isAttacking || tentacle.skinnedMeshRenderer.enabled); i++)
		{
			Engine.Step ();
		}
		int hitpoints = king.hitpoints;
		for (int i = 0; i < 90 && !attack.isAttacking; i++)
		{
			Engine.Step ();
		}
		Engine.RunSeconds (0.5f);
		Assert.True (tentacle.skinnedMeshRenderer.enabled && tentacle.gameObject.layer == LayerMask.NameToLayer ("Characters"));
		Assert.True (king.hitpoints < hitpoints);
		Engine.RunSeconds (1.3f);
		Assert.False (attack.isAttacking || tentacle.skinnedMeshRenderer.enabled);
		Assert.Equal (LayerMask.NameToLayer ("UndergroundCharacters"), tentacle.gameObject.layer);
	}

	[Fact]
	public void TentacleSpikerBurrowsToTheKingPopsUpArmedAndThrowsWhatItCarries ()
	{
		King king = Enter ("Gate A1", "Tentacle Spiker");
		EpicEnemy spiker = Place (king, new Vector3 (2.5f, 0, 1), new Vector3 (0, 0, 1));
		TentacleSpikerAttack attack = spiker.GetComponent<TentacleSpikerAttack> ();
		ObjectCarrier carrier = spiker.GetComponent<ObjectCarrier> ();
		// Lets the current attack finish, then waits up to 150 frames for the next one. The spiker
		// started at x = 0, so x above 0.5 shows it has burrowed toward the king at x = 2.5,
		// carrying something.
		for (int i = 0; i < 90 && attack.isAttacking; i++)
		{
			Engine.Step ();
		}
		for (int i = 0; i < 150 && !attack.isAttacking; i++)
		{
			Engine.Step ();
		}
		Engine.Step ();
		Assert.True (carrier.isCarrying && spiker.transform.position.x > 0.5f);
		Engine.RunSeconds (0.6f);
		// After 0.6 s the carried object must be thrown: the carrier is empty and the Arm_Upper_L
		// bone has no children.
		Assert.False (carrier.isCarrying);
		Assert.Equal (0, spiker.transform.Find ("Arm_Upper_L").childCount);
	}

	/// <summary>
	/// Sets the king at (0, 0, 2) and enemy 0, the caster, at (3, 0, 0). A cast interval of 0 for
	/// one step lets the spell start at once, and 100 afterwards keeps a second cast from starting.
	/// The override flag is cleared after entering, once the room is built. The method returns
	/// after the first EpicSpell appears, within 90 steps, plus one more step.
	/// </summary>
	static EpicEnemy Cast (string spell, params string[] enemies)
	{
		Enter ("Gate A1", enemies);
		EpicDebugger.instance.overrideEnemyCount = false;
		EpicEnemy witch = Place ((King)GameData.instance.GetPlayer (), new Vector3 (0, 0, 2), new Vector3 (3, 0, 0));
		witch.castOrder = new string[] { spell };
		witch.castProbability = 1;
		witch.castInterval = 0;
		Engine.Step ();
		witch.castInterval = 100;
		for (int i = 0; i < 90 && Object.FindObjectOfType<EpicSpell> () == null; i++)
		{
			Engine.Step ();
		}
		Engine.Step ();
		return witch;
	}

	[Fact]
	public void AWitchStartsNoSecondCastWhileAFireballIsBeingCast ()
	{
		King king = Enter ("Gate A1", "Goblin Witch");
		EpicEnemy witch = Place (king, new Vector3 (0, 0, 2), new Vector3 (3, 0, 0));
		witch.castOrder = new string[] { "_fireball" };
		witch.castProbability = 1;
		witch.castTime = 1.85f;
		witch.castInterval = 0;
		Engine.Step ();
		witch.castInterval = 5;
		// The set collects each distinct spell object seen over 360 steps, counting repeats across
		// frames once. Exactly one means no second cast started while the first took its 1.85 s.
		HashSet<EpicSpell> spells = new HashSet<EpicSpell> ();
		for (int i = 0; i < 360; i++)
		{
			Engine.Step ();
			spells.UnionWith (Object.FindObjectsOfType<EpicSpell> ());
		}
		Assert.Single (spells);
	}

	[Fact]
	public void FireballHitsTheKing ()
	{
		Cast ("_fireball", "Goblin Witch");
		King king = (King)GameData.instance.GetPlayer ();
		int hitpoints = king.hitpoints;
		Engine.RunSeconds (2);
		Assert.True (king.hitpoints < hitpoints);
	}

	[Fact]
	public void MultiFireballFansOutEightFireballs ()
	{
		Cast ("_multi_fireball", "Goblin Witch");
		Assert.Equal (8, Object.FindObjectsOfType<EpicSpell> ().Length);
	}

	[Fact]
	public void HealRestoresAnotherEnemy ()
	{
		Cast ("_heal", "Goblin Witch", "Derp Goblin");
		// Index 1 is expected to be the Derp Goblin, the second name passed in. After losing 3
		// hitpoints it must be back at full within 2 s.
		GameCharacter goblin = GameData.instance.GetEnemies ()[1];
		goblin.ReduceHP (3);
		Engine.RunSeconds (2);
		Assert.Equal (goblin.maxHitpoints, goblin.hitpoints);
	}

	[Fact]
	public void MeteorStormDropsRocksForItsDuration ()
	{
		Cast ("_meteor_storm", "Goblin Witch");
		Assert.IsType<FallingRocksQuestHandler> (EpicData.epicInstance.GetQuestHandler ());
	}

	[Fact]
	public void MirrorImageHidesTheWitchAmongCopies ()
	{
		EpicEnemy witch = Cast ("_mirror_image", "Goblin Witch");
		// Three monsters means the witch plus two copies, and the witch itself can no longer be
		// targeted.
		Assert.True (GameData.instance.monsters == 3 && !witch.targetable);
	}
}
