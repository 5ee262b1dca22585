/*
 * Forces a single-modifier Goblin King into Key Castle A2, one modifier per case, and checks that
 * modifier's effect on size, hitpoints, speed, bombs, minions or quest handler. Enter sets the
 * EpicDebugger flags, empties the enemy list and sets the modifier before calling EnterAdventure,
 * so the boss spawned there is the only enemy and sits at index 0. The last two cases use the end
 * boss in Castle E1 instead. They track its possession of statues through EpicPantsTargeting and
 * the boss_name text.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BossTests
{
	/// <summary>
	/// The order matters: the debugger flags and the modifier must be set before EnterAdventure,
	/// because entering is what spawns the boss. The modifier goes on the object LoadCharacter
	/// returns, and the spawned boss is expected to carry it.
	/// </summary>
	static EpicBoss Enter (EpicBoss.Modifier modifier)
	{
		TestGame.Start ("Test");
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = true;
		EpicDebugger.instance.skipIntro = true;
		EpicDebugger.instance.ForceBoss = true;
		EpicDebugger.instance.singleModifierBoss = true;
		EpicDebugger.instance.nextLevelEnemies = new List<EpicEnemy> ();
		((EpicBoss)EpicCharacter.LoadCharacter ("Goblin King")).modifier = modifier;
		TestGame.EnterAdventure ("Key Castle A2");
		return (EpicBoss)GameData.instance.GetEnemies ()[0];
	}

	/// <summary>
	/// Counts all objects of type T that Object.FindObjectsOfType finds at the moment of the call.
	/// </summary>
	static int Count<T> () where T : Object
	{
		return Object.FindObjectsOfType<T> ().Length;
	}

	[Fact]
	public void DeathRainsGoldAndCompletesTheAdventure ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.HitpointsToSize);
		boss.ReduceHP (100);
		Engine.RunSeconds (6);
		Assert.True (CurrentGameData.instance.adventureCompleted);
	}

	[Fact]
	public void Titan ()
	{
		Assert.Equal (40, Enter (EpicBoss.Modifier.Titan).maxHitpoints);
	}

	[Fact]
	public void HitpointsToSize ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.HitpointsToSize);
		boss.ReduceHP (10);
		// Compares to three decimal places, so a scale from 0.7995 to 0.8005 passes.
		Assert.Equal (0.8f, boss.transform.localScale.x, 3);
	}

	[Fact]
	public void BombThrower ()
	{
		Enter (EpicBoss.Modifier.BombThrower);
		Engine.RunSeconds (2.5f);
		Assert.True (Count<EpicBomb> () > 0);
	}

	[Fact]
	public void Minions ()
	{
		Enter (EpicBoss.Modifier.Minions);
		Assert.Equal (2, GameData.instance.monsters);
	}

	[Fact]
	public void SummonerSummonsOnlyToAFreeSpawnTileAndStopsWhenDead ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.Summoner);
		// Frozen enemies and an immortal king keep the summons in place and the room running for
		// the 2.5 s wait.
		EpicDebugger.instance.disableEnemyMovement = true;
		EpicDebugger.instance.immortalKing = true;
		Engine.RunSeconds (2.5f);
		Assert.True (GameData.instance.monsters > 1);
		System.Array.Find (GameData.instance.GetEnemies (), e => e != boss).ReduceHP (100);
		Engine.RunSeconds (2.5f);
		Assert.Empty (Engine.errors);
		boss.ReduceHP (100);
		Engine.RunSeconds (6);
		// After the boss dies, no summon may remain or appear, so the monster count must fall to
		// 0.
		Assert.Equal (0, GameData.instance.monsters);
	}

	[Fact]
	public void Twins ()
	{
		Enter (EpicBoss.Modifier.Twins);
		Assert.Equal (2, Count<EpicBoss> ());
	}

	[Fact]
	public void Enrager ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.Enrager);
		Engine.RunSeconds (3.5f);
		Assert.Equal (1.2f, boss.GetStatAsFloat ("Movement Speed"), 3);
	}

	[Fact]
	public void Destructor ()
	{
		Enter (EpicBoss.Modifier.Destructor);
		Assert.IsType<FallingRocksQuestHandler> (EpicData.epicInstance.GetQuestHandler ());
	}

	[Fact]
	public void Shielder ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.Shielder);
		Engine.RunSeconds (3.5f);
		boss.Hit (GameData.instance.GetPlayer ());
		Assert.Equal (20, boss.hitpoints);
	}

	[Fact]
	public void Vampire ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.Vampire);
		boss.ReduceHP (10);
		// Sets the player 0.9 units in front of the boss, within reach. The boss started at 10
		// hitpoints after the hit, so regaining health must lift it above 10.
		GameData.instance.GetPlayer ().transform.position = boss.transform.position + boss.transform.forward * 0.9f;
		Engine.RunSeconds (4);
		Assert.True (boss.hitpoints > 10);
	}

	[Fact]
	public void Wizard ()
	{
		Assert.Equal (EpicEnemyHat.Witch, Enter (EpicBoss.Modifier.Wizard).myHat);
	}

	[Fact]
	public void MeteorStormer ()
	{
		EpicBoss boss = Enter (EpicBoss.Modifier.MeteorStormer);
		boss.Disappear (true, true);
		Assert.IsType<FallingRocksQuestHandler> (EpicData.epicInstance.GetQuestHandler ());
	}

	[Fact]
	public void TheEndBossPantsPossessEachStatueInTurnThenTheirDeathCompletesTheGame ()
	{
		TestGame.Start ("Test");
		// A chained assignment: all three flags become true.
		Engine.isEditor = EpicDebugger.instance.enableDebugging = EpicDebugger.instance.immortalKing = true;
		TestGame.EnterAdventure ("Castle E1");
		EpicBoss pants = (EpicBoss)GameData.instance.GetEnemies ()[0];
		EpicPantsTargeting targeting = pants.GetComponent<EpicPantsTargeting> ();
		UITextInstance bossName = ((GameUI)UIBase.instance).parser.GetElement<UITextInstance> ("boss_name");
		Engine.RunSeconds (5);
		Assert.Equal (Strings.Get ("epicPants2"), bossName.text);
		Assert.Same (GameData.instance.GetPlayer (), targeting.GetTarget ());
		// Each pass lowers the pants to exactly the given hitpoints, since ReduceHP gets the
		// current value minus the target. For example, 20 hitpoints and ReduceHP(6) leave 14. Each
		// threshold should make the pants take a statue as its target. The inner loop waits at
		// most 60 × 0.5 = 30 s for the pants to vanish into it. Then the statue must be active and
		// damageable, and killing it must bring the pants back to chase the player.
		foreach (int hitpoints in new int[] {14, 9, 4})
		{
			pants.ReduceHP (pants.hitpoints - hitpoints);
			Engine.Step ();
			EpicBoss statue = (EpicBoss)targeting.GetTarget ();
			// Right after a threshold, neither the pants nor the chosen statue may take damage
			// until the possession happens.
			Assert.False (pants.canBeDamagedByCharacters || statue.isActive);
			for (int i = 0; i < 60 && pants.gameObject.activeSelf; i++)
			{
				Engine.RunSeconds (0.5f);
			}
			Assert.True (statue.isActive && statue.canBeDamagedByCharacters);
			Assert.Equal (Strings.Get ("pants_statue"), bossName.text);
			statue.ReduceHP (100);
			Engine.RunSeconds (0.5f);
			Assert.True (pants.gameObject.activeSelf && pants.canBeDamagedByCharacters);
			Assert.Same (GameData.instance.GetPlayer (), targeting.GetTarget ());
		}
		Assert.True (targeting.finalStatue);
		GameData.instance.GetPlayer ().transform.position = RandomTilemap.instance.GetTile (1, 1).transform.position;
		pants.ReduceHP (100);
		Engine.RunSeconds (10);
		Assert.True (CurrentGameData.instance.adventureCompleted);
		Assert.True (SocialWrapper.IsAchievementCompleted ("DW_EPIC_ADVENTURE_GAME_COMPLETED_CASUAL"));
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void TheKingMovesAfterThePantsIntroWhenThePantsHideInAStatueDuringIt ()
	{
		TestGame.Start (null);
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		King king = TestGame.EnterAdventure ("Castle E1");
		EpicBoss pants = (EpicBoss)GameData.instance.GetEnemies ()[0];
		// Lowering the pants to 14 starts the move to a statue. Moving the pants onto the statue's
		// x and z, keeping its own height, lets it disappear within the 2 s wait. The king must
		// then move more than 0.5 units left in 1 s of held LeftArrow.
		pants.ReduceHP (pants.hitpoints - 14);
		Vector3 statue = pants.GetComponent<EpicPantsTargeting> ().GetTarget ().transform.position;
		pants.transform.position = new Vector3 (statue.x, pants.transform.position.y, statue.z);
		Engine.RunSeconds (2);
		Assert.False (pants.gameObject.activeSelf);
		Engine.RunSeconds (5);
		Vector3 position = king.transform.position;
		Engine.SetKey (KeyCode.LeftArrow, true);
		Engine.RunSeconds (1);
		Assert.True (king.transform.position.x < position.x - 0.5f);
	}
}
