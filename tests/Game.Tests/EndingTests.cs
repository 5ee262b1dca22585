/*
 * Checks what the UI shows: the achievement list, the ending sequence after the end boss, music
 * fading in and the music setting, the hearts, the gold counter with its floater, and the journey
 * meter with its direction arrow. Private GameUI fields are read by reflection, through Get<T> or
 * direct GetField calls. A renamed field therefore fails these cases with a null reference rather
 * than at compile time.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class EndingTests
{
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	/// <summary>
	/// Looks the field up on the object's runtime type, public or not. Private fields declared on a
	/// base class are not found, and GetField then returns null, so GetValue throws
	/// NullReferenceException. A field of another type fails at the cast.
	/// </summary>
	static T Get<T> (object o, string name)
	{
		return (T)o.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue (o);
	}

	[Fact]
	public void AchievementListShowsCompletedAndLockedAndHidesHiddenLockedOnes ()
	{
		TestGame.Start (null);
		CurrentGameData.instance.hasAdventured = true;
		EpicSettings.gameExists = true;
		Engine.LoadScene ("Test");
		Engine.Run (3);
		SocialWrapper.CompleteAchivement ("DW_EPIC_ADVENTURE_FALL_DOWN");
		TestGame.Press (KeyCode.Return);
		TestGame.Tap ("achievements");
		List<string> ids = Achievements.GetAchievementIDs ();
		// The sprite list is indexed with positions from GetAchievementIDs, which assumes both
		// lists share one order.
		List<UISprite> list = (List<UISprite>)typeof(GameUI).GetField ("achievementsUISprites", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (ui);
		UISprite completedHidden = list[ids.IndexOf ("DW_EPIC_ADVENTURE_FALL_DOWN")];
		UISprite locked = list[ids.IndexOf ("DW_EPIC_ADVENTURE_STORY1")];
		// A hidden achievement that has been completed is shown in the unlocked color. A locked
		// visible one is shown in the locked color. A hidden one that is still locked is not shown
		// at all.
		Assert.False (completedHidden.hidden || locked.hidden);
		Assert.NotEqual (ui.achievementLockedBackgroundColor, completedHidden.color);
		Assert.Equal (ui.achievementLockedBackgroundColor, locked.color);
		Assert.True (list[ids.IndexOf ("DW_EPIC_ADVENTURE_ONE_HP_BOSS")].hidden);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void EndingTypesItsWholeTextAfterTheEndBossThenTheMapOpens ()
	{
		TestGame.StartAdventure ("Castle E1");
		Texture atlas = UIToolkit.instances["Ingame"].material.mainTexture;
		Assert.Equal ("boss_theme", GameObject.Find ("Music Player").GetComponent<AudioSource> ().clip.name);
		TestGame.KillEnemies ();
		Engine.RunSeconds (3);
		TestGame.Press (KeyCode.Return);
		TestGame.Tap ("return_to_map");
		// 24 seconds are given for the ending text to type out fully before it is compared with
		// the whole string.
		Engine.RunSeconds (24);
		Assert.NotNull (GameObject.Find ("Epic Pants(Clone)"));
		Assert.Equal (Strings.Get ("ending"), ui.parser.GetElement<UITextInstance> ("ending_main_text").text);
		Assert.Same (atlas, UIToolkit.instances["Ingame"].material.mainTexture);
		Assert.Equal ("ending_background", GameObject.Find ("Background").renderer.material.mainTexture.name);
		Assert.False (ui.parser.GetElement<UIButton> ("end_ending_restart").hidden);
		TestGame.Tap ("end_ending_continue");
		Engine.RunSeconds (3);
		Assert.True (ui.WorldMapOpen ());
		Assert.True (ThroneRoomData.Load ().IsCastleCompleted ("Castle E1"));
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void FirstAndLevelMusicFadeInPlayingAndTheMusicSettingStopsIt ()
	{
		TestGame.Start ("Test");
		Engine.RunSeconds (1);
		AudioSource music = GameObject.Find ("Music Player").GetComponent<AudioSource> ();
		// Playing below full volume one second in means the music is still fading in.
		Assert.True (music.isPlaying && music.volume < 1);
		TestGame.EnterAdventure ("Key Castle A1");
		Assert.Equal ("forest", music.clip.name);
		Assert.True (music.isPlaying && music.volume < 1);
		Engine.RunSeconds (4);
		Assert.Equal (1, music.volume);
		EpicSettings.music = false;
		// Turning music off must disable the music AudioSource at once and write 0 to the "music"
		// PlayerPrefs key.
		Assert.False (music.enabled);
		Assert.Equal (0, PlayerPrefs.GetInt ("music"));
	}

	[Fact]
	public void HeartsShowTheKingsHitpointsAfterAHit ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1");
		king.WokenUp (true);
		Engine.Step ();
		king.ReduceHP (1);
		Engine.Step ();
		int shown = 0;
		foreach (UISprite heart in (UISprite[])typeof(GameUI).GetField ("hearts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue (ui)) {
			// A hidden heart counts 0, a half heart 1, and any other visible heart 2. For example,
			// 5 hitpoints must show two full hearts and one half heart.
			shown += heart.hidden ? 0 : heart.filename == "ui_heart_half_large.png" ? 1 : 2;
		}
		Assert.Equal (5, king.hitpoints);
		Assert.Equal (king.hitpoints, shown);
	}

	[Fact]
	public void GoldShownFollowsAPickupWithARisingFloaterAlsoOnALowEndDevice ()
	{
		TestGame.Start (null);
		Engine.isEditor = true;
		EpicDebugger.instance.forceLowEndDevice = true;
		Engine.LoadScene ("Test");
		King king = TestGame.EnterAdventure ("Key Castle A1");
		// The treasure is spawned half a unit left of the king so he picks it up within 0.5 s. The
		// asserts expect it to be worth 5 gold.
		ObjectPool.Instantiate ("Prefabs/Collectibles/collectible_treasure_medium", king.transform.position + new Vector3 (-0.5f, 0, 0), Quaternion.identity);
		Engine.RunSeconds (0.5f);
		Assert.Equal (5, king.GetStatAsInt ("Gold"));
		Assert.Equal ("5", Get<UITextInstance> (ui, "coinText").text);
		// floaters is a private array of an unshown type, so it is read as object, cast to
		// System.Array, and the floaterText field of element 0 is read.
		UITextInstance floater = Get<UITextInstance> (((System.Array)Get<object> (ui, "floaters")).GetValue (0), "floaterText");
		Assert.Equal ("5", floater.text);
		Assert.False (floater.hidden);
		AnimationCurve rise = ui.floaterData[0].yCurve1;
		// GameUI.GetCurveValue must match AnimationCurve.Evaluate to four decimals, with the
		// low-end device flag on.
		Assert.Equal (rise.Evaluate (0.5f), ui.GetCurveValue (rise, 0.5f), 4);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void JourneyMeterAdvancesBetweenRoomsAndTheArrowPointsHomeWhenTheCastleIsFreed ()
	{
		King king = TestGame.StartAdventure ("Key Castle A2");
		UISprite[] meter = Get<UISprite[]> (ui, "journeyMeterSprites");
		// Meter slots 1 and 2 stand for the first room and the boss room: the active sprite moves
		// from slot 1 to slot 2 once the king goes through the exit.
		Assert.Equal (new[] { "ui_journey_small_active.png", "ui_journey_large_right_grey.png" }, new[] { meter[1].filename, meter[2].filename });
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Exit");
		Assert.Equal (new[] { "ui_journey_small.png", "ui_journey_large_right_active.png" }, new[] { meter[1].filename, meter[2].filename });
		UISprite arrow = Get<UISprite> (ui, "directionArrow");
		// Before the castle is freed the arrow may not exist yet, so null counts the same as
		// hidden.
		Assert.True (arrow == null || arrow.hidden);
		TestGame.KillEnemies ();
		arrow = Get<UISprite> (ui, "directionArrow");
		Assert.False (arrow.hidden);
		// The arrow must be turned -90 degrees about z to point home.
		Assert.Equal (-90, arrow.eulerAngles.z);
		Assert.Empty (Engine.errors);
	}
}
