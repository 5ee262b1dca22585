/*
 * Drives the game through the TestGame and Engine harness and checks the GameUI menus, the iris
 * overlay, the settings toggles, resetting and the ending by tapping or pressing elements by name.
 * ContinueGame loads the Test scene with an adventure already marked as played, and OpenPauseMenu
 * adds a Return press, which the other tests treat as opening the menu. One test also reads
 * GameUI.cs as text and checks that each element name written there resolves in the parsed layout.
 * Most tests end by asserting that Engine.errors stayed empty.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class UITests
{
	/// <summary>
	/// Re-read on every access, so after a scene reload it follows whatever UIBase.instance then
	/// holds; the cast throws if that object is not a GameUI.
	/// </summary>
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	static void ContinueGame ()
	{
		TestGame.Start (null);
		// Set before LoadScene so the scene starts with the flag already in place.
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.Run (3);
	}

	static void OpenPauseMenu ()
	{
		ContinueGame ();
		TestGame.Press (KeyCode.Return);
	}

	static string GameUICode ([CallerFilePath] string here = "")
	{
		// CallerFilePath supplies this source file's compile-time path, for example
		// tests/Game.Tests/UITests.cs, whose directory plus ../../src/GameUI.cs resolves to
		// src/GameUI.cs.
		return File.ReadAllText (Path.Combine (Path.GetDirectoryName (here), "../../src/GameUI.cs"));
	}

	static void AssertElement (string name, Type type)
	{
		// IsInstanceOfType is false for null, so a missing element fails just like a wrongly typed
		// one; the message names both.
		Assert.True (type.IsInstanceOfType (ui.parser.GetElement<UIObject> (name)), type.Name + " " + name);
	}

	[Fact]
	public void LayoutGivesGameUIEveryElementItLooksUp ()
	{
		ContinueGame ();
		Assert.True (ui.uiParsed);
		string code = GameUICode ();
		// Captures the type and name of each literal lookup, e.g. GetElement<UIButton>
		// ("continue") gives UIButton and continue; the type is then searched first in the
		// UIObject assembly, then in the GameUI one.
		foreach (Match m in Regex.Matches (code, "GetElement<(\\w+)> *\\(\"(\\w+)\"\\)")) {
			AssertElement (m.Groups[2].Value, typeof(UIObject).Assembly.GetType (m.Groups[1].Value) ?? typeof(GameUI).Assembly.GetType (m.Groups[1].Value));
		}
		// Either a button call whose first argument is a literal, or a whole MenuButtons/MenuGrid
		// array line, since .* runs to the end of that line.
		foreach (Match m in Regex.Matches (code, "(?:ActivateButton|SetupButton) *\\(\"(\\w+)\" *[,)]|(?:MenuButtons|MenuGrid) = new string.*")) {
			// A call match is re-quoted so the inner regex yields just that one name; an array
			// line yields every quoted word, e.g. {"a", "b"} checks a and b.
			foreach (Match name in Regex.Matches (m.Groups[1].Success ? "\"" + m.Groups[1].Value + "\"" : m.Value, "\"(\\w+)\"")) {
				AssertElement (name.Groups[1].Value, typeof(UIButton));
			}
		}
		foreach (Match m in Regex.Matches (code, "SetVisible *\\(\"(\\w+)\"")) {
			// SetVisible names refer to groups, so each one must match at least one element.
			Assert.NotEmpty (ui.parser.GetGroup<UIObject> (m.Groups[1].Value));
		}
		// These names are put together here; the regexes above only catch literal string
		// arguments.
		foreach (string track in UpgradeData.tracks) {
			AssertElement ("upgrade_start_" + track, typeof(UISprite));
			AssertElement ("upgrade_" + track, typeof(UIButton));
			AssertElement ("degrade_" + track, typeof(UIButton));
			AssertElement ("upgrade_cost_" + track, typeof(UITextInstance));
			AssertElement ("upgrade_stat_" + track, typeof(UITextInstance));
		}
		// Checks difficulty sprites 1 through 5.
		for (int i = 1; i < 6; i++) {
			AssertElement ("location_info_difficulty_" + i, typeof(UISprite));
		}
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void EachClosingIrisKeepsTheScreenCoveredHalfASecondAfterIt ()
	{
		TestGame.Start ("Test");
		Engine.Run (3);
		// Run twice to show that a second closing iris behaves like the first.
		for (int i = 0; i < 2; i++)
		{
			Overlay.IrisEffect (Vector2.zero, false);
			Overlay overlay = UnityEngine.Object.FindObjectOfType<Overlay> ();
			// The overlay must still be active 0.25 s after the effect ends and gone by 0.75 s,
			// bracketing the half second.
			Engine.RunSeconds (Overlay.effectDuration + 0.25f);
			Assert.True (overlay.gameObject.activeSelf);
			Engine.RunSeconds (0.5f);
			Assert.False (overlay.gameObject.activeSelf);
		}
	}

	[Fact]
	public void PauseMenuStopsTimeAndContinueResumesIt ()
	{
		OpenPauseMenu ();
		Assert.True (ui.menusOpen);
		Assert.Equal (0, Time.timeScale);
		Assert.False (ui.parser.GetElement<UIButton> ("continue").hidden);
		TestGame.Tap ("continue");
		Assert.Equal (1, Time.timeScale);
		Assert.True (ui.parser.GetElement<UIButton> ("continue").hidden);
		// Time resumes at once, but menusOpen only has to be false after a second.
		Engine.RunSeconds (1);
		Assert.False (ui.menusOpen);
		Assert.Empty (Engine.errors);
	}

	[Theory]
	[InlineData ("music_select", "music", 0)]
	[InlineData ("sound_select", "sound", 0)]
	[InlineData ("floating_select", "floating", 1)]
	[InlineData ("tapToMove_select", "tapToMove", 1)]
	[InlineData ("virtual_select", "virtual", 0)]
	public void ToggleIsStoredAndShownOnReopening (string toggle, string setting, int stored)
	{
		OpenPauseMenu ();
		Assert.Equal (1 - stored, ui.parser.GetElement<UIStateButton> (toggle).state);
		TestGame.Tap (toggle);
		Assert.Equal (stored, PlayerPrefs.GetInt (setting));
		// Reloading the scene and reopening with Return shows whether the state is read back from
		// PlayerPrefs.
		Engine.LoadScene ("Test");
		Engine.Run (3);
		TestGame.Press (KeyCode.Return);
		Assert.True (ui.menusOpen);
		Assert.Equal (stored, ui.parser.GetElement<UIStateButton> (toggle).state);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void FixedSwitchesTapToMoveOff ()
	{
		OpenPauseMenu ();
		// tapToMove starts at 0 and this tap turns it on, so the fixed tap below has something to
		// switch off.
		TestGame.Tap ("tapToMove_select");
		TestGame.Tap ("fixed_select");
		Assert.Equal (0, ui.parser.GetElement<UIStateButton> ("tapToMove_select").state);
		Assert.Equal (0, PlayerPrefs.GetInt ("tapToMove"));
	}

	[Fact]
	public void CreditsGoBackToTheMenuAndExitAsksFirst ()
	{
		OpenPauseMenu ();
		TestGame.Tap ("credits");
		Assert.True (ui.parser.GetElement<UIButton> ("continue").hidden);
		TestGame.Tap ("submenu_back");
		TestGame.Tap ("exit_game");
		// Exit only asks; the quit request comes from confirmation_ok.
		Assert.False (Engine.quitRequested);
		TestGame.Tap ("confirmation_ok");
		Assert.True (Engine.quitRequested);
		Assert.Empty (Engine.errors);
	}

	[Theory]
	[InlineData ("confirmation_ok", false)]
	[InlineData ("confirmation_cancel", true)]
	public void ResetAsksThenWipesTheSaves (string answer, bool kept)
	{
		TestGame.Start (null);
		// Marks a save as existing before the scene loads.
		EpicSettings.gameExists = true;
		Engine.LoadScene ("Test");
		TestGame.EnterAdventure ("Key Castle A1");
		TestGame.Press (KeyCode.Return);
		TestGame.Tap ("reset_game");
		TestGame.Tap (answer);
		Engine.RunSeconds (3);
		// kept is true only for cancel: the save file, the flag and a hidden casual_mode button
		// survive, and continue stays shown.
		Assert.Equal (kept, File.Exists (Path.Combine (SaveGame.GetPath (false), "game.sav")));
		Assert.Equal (kept, EpicSettings.gameExists);
		Assert.Equal (kept, ui.parser.GetElement<UIButton> ("casual_mode").hidden);
		Assert.Equal (!kept, ui.parser.GetElement<UIButton> ("continue").hidden);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void MapButtonByKeysAfterTheEndBossGivesAnEndingThatAnswersKeys ()
	{
		TestGame.StartAdventure ("Castle E1");
		Engine.isEditor = true;
		TestGame.KillEnemies ();
		Engine.RunSeconds (3);
		// Return opens the pause menu as in OpenPauseMenu; the arrows and Space then pick and
		// press a button with keys only.
		foreach (KeyCode key in new KeyCode[] {KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.Space}) {
			TestGame.Press (key);
		}
		// The ending must show its continue button within these 23 seconds, and Space on it must
		// open the world map.
		Engine.RunSeconds (23);
		Assert.False (ui.parser.GetElement<UIButton> ("end_ending_continue").hidden);
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (2);
		Assert.True (ui.WorldMapOpen ());
		Assert.Empty (Engine.errors);
	}
}
