using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BossTests
{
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
		TestGame.EnterAdventure ("Castle A2");
		return (EpicBoss)GameData.instance.GetEnemies ()[0];
	}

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
	public void Summoner ()
	{
		Enter (EpicBoss.Modifier.Summoner);
		Engine.RunSeconds (2.5f);
		Assert.True (GameData.instance.monsters > 1);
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
	public void PantsPossessAStatueBelowThreeQuartersHealthAndComeBackWhenItDies ()
	{
		TestGame.Start ("Test");
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = true;
		EpicDebugger.instance.skipIntro = true;
		EpicDebugger.instance.ForceBoss = true;
		EpicDebugger.instance.nextLevelEnemies = new List<EpicEnemy> { (EpicEnemy)EpicCharacter.LoadCharacter ("Epic Pants"), (EpicEnemy)EpicCharacter.LoadCharacter ("Pants Statue") };
		TestGame.EnterAdventure ("Castle A2");
		EpicBoss pants = (EpicBoss)GameData.instance.GetEnemies ()[0];
		EpicBoss statue = System.Array.Find (Object.FindObjectsOfType<EpicBoss> (), b => b != pants);
		pants.ReduceHP (4);
		Assert.Same (GameData.instance.GetPlayer (), pants.GetComponent<BaseTargeting> ().GetTarget ());
		pants.ReduceHP (2);
		Engine.RunSeconds (0.5f);
		Assert.Equal (SteeringMode.Seek, pants.GetComponent<SteeringAIControl> ().steeringMode);
		Assert.Same (statue, pants.GetComponent<BaseTargeting> ().GetTarget ());
		Assert.False (pants.canBeDamagedByCharacters);
		for (int i = 0; i < 30 && pants.gameObject.activeSelf; i++)
		{
			Engine.RunSeconds (0.5f);
		}
		Assert.True (statue.isActive && statue.canBeDamagedByCharacters && !pants.gameObject.activeSelf);
		statue.ReduceHP (100);
		Engine.RunSeconds (0.5f);
		Assert.True (pants.gameObject.activeSelf && pants.canBeDamagedByCharacters);
		Assert.Same (GameData.instance.GetPlayer (), pants.GetComponent<BaseTargeting> ().GetTarget ());
		Assert.Empty (Engine.errors);
	}
}
