/*
 * Checks that game content and settings reach the code that reads them. The cases cover upgrades
 * bought at the anvil, the witch's wand, breakable puzzle boxes, the sound toggle, the splash
 * texture, the trial end screen, and achievement names up to the world map. Each case builds its
 * state from TestGame.Start or StartAdventure. Most end by asserting that Engine.errors is empty,
 * so an error logged along the way also fails the case.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class AssetTests
{
	/// <summary>
	/// A direct cast: it throws InvalidCastException if the active UIBase is not a GameUI.
	/// </summary>
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	[Fact]
	public void ArmorBoughtToLevelFiveIsEquippedAndPaid ()
	{
		TestGame.Start (null);
		// The flag is set before the scene loads, so the scene starts with it already set.
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		King king = (King)GameData.instance.GetPlayer ();
		king.SetStat ("Gold", "400");
		Transform anvil = Object.FindObjectOfType<EpicAnvil> ().transform;
		// Puts the king one unit from the anvil on the side nearer z = 0, then turns him to face
		// it. For example, an anvil at (2, 0, 3) puts the king at (2, 0, 2), looking along +z.
		king.transform.position = anvil.position + new Vector3 (0, 0, anvil.position.z > 0 ? -1 : 1);
		king.transform.rotation = Quaternion.LookRotation (anvil.position - king.transform.position);
		Engine.Run (2);
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (0.5f);
		for (int i = 0; i < 5; i++)
		{
			TestGame.Tap ("upgrade_armor");
		}
		TestGame.Tap ("accept_upgrades");
		Engine.RunSeconds (1);
		Assert.Equal (50, king.GetStatAsInt ("Gold"));
		Assert.Equal ("epic_armor_t2", king.myInventory.GetEquipped (ItemSlot.Armor).name);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void AWitchCarriesItsWand ()
	{
		EnemyTests.Enter ("Gate A1", "Goblin Witch");
		EpicEnemy witch = (EpicEnemy)GameData.instance.GetEnemies ()[0];
		Assert.Equal ("epic_derp_wand", witch.myInventory.GetEquipped (ItemSlot.Weapon).name);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ARoomWithoutNoBreakablesShowsItsBreakables ()
	{
		TestGame.StartAdventure ("Key Castle A1");
		Assert.NotEmpty (RandomTilemap.instance.transform.FindComponents<EpicPuzzleBox> ());
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ASoundPlaysWithSoundOnAndNotWithItOff ()
	{
		// Runs the same setup twice in one case, first with sound on and then off. Each pass
		// restarts with TestGame.Start(null). In the off pass, Return opens the menu, sound_select
		// toggles the sound and continue closes the menu.
		foreach (bool on in new bool[] { true, false })
		{
			TestGame.Start (null);
			CurrentGameData.instance.hasAdventured = true;
			Engine.LoadScene ("Test");
			Engine.Run (3);
			if (!on)
			{
				TestGame.Press (KeyCode.Return);
				TestGame.Tap ("sound_select");
				TestGame.Tap ("continue");
			}
			TestGame.EnterAdventure ("Key Castle A1", "Tornado");
			AudioSource tornado = Object.FindObjectOfType<Tornado> ().GetComponent<AudioSource> ();
			// A tornado with no AudioSource counts as not playing, so it passes the off pass and
			// fails the on pass.
			Assert.Equal (on, tornado != null && tornado.isPlaying);
		}
	}

	[Fact]
	public void TheSplashShowsItsTextureAndATrialEndHolds ()
	{
		TestGame.Start ("Splash");
		Engine.Step ();
		Assert.NotNull (Object.FindObjectOfType<Splash> ().guiTexture.texture);
		King king = TestGame.StartAdventure ("Key Castle A2");
		Texture atlas = UIToolkit.instances["Ingame"].material.mainTexture;
		EpicSettings._trial = true;
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Exit");
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Entrance");
		Engine.RunSeconds (5);
		Assert.True (ui.menusOpen);
		Assert.Same (atlas, UIToolkit.instances["Ingame"].material.mainTexture);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void CubesDerpsStoryCastlesAndTheHomeCastleHaveTheNamesTheCodeReads ()
	{
		EnemyTests.Enter ("Gate A1", "Jelly Cube", "Derp Goblin");
		foreach (GameCharacter enemy in GameData.instance.GetEnemies ())
		{
			if (enemy != null)
			{
				enemy.ReduceHP (100);
			}
		}
		// Killing a cube and a goblin is expected to raise these PlayerPrefs step counters above
		// zero.
		Assert.NotEqual (0, PlayerPrefs.GetInt ("achievementSteps_DW_EPIC_ADVENTURE_JELLIES"));
		Assert.NotEqual (0, PlayerPrefs.GetInt ("achievementSteps_DW_EPIC_ADVENTURE_DERPS"));
		King king = TestGame.StartAdventure ("Key Castle A2");
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Exit");
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Entrance");
		Assert.True (SocialWrapper.IsAchievementCompleted ("DW_EPIC_ADVENTURE_STORY2"));
		Engine.SetKey (KeyCode.LeftArrow, true);
		// Holds LeftArrow and steps at most 600 frames until the world map opens; the bound keeps
		// the case from hanging if it never opens.
		for (int i = 0; i < 600 && !ui.WorldMapOpen (); i++)
		{
			Engine.Step ();
		}
		Assert.NotEqual (Vector2.zero, Object.FindObjectOfType<Overlay> ().target);
		Assert.Empty (Engine.errors);
	}
}
