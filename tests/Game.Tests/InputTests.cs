/*
 * Checks keyboard, touch and piped console input against the loaded "Test" scene. EnterAsEditor
 * starts the game in editor mode with hasAdventured set, loads the scene, and runs 3 seconds so
 * the king exists. It then sets the king's gold to the given amount and returns him. Its callers
 * start from 50 gold.
 */
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class InputTests
{
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	static King EnterAsEditor (int gold)
	{
		TestGame.Start (null);
		Engine.isEditor = true;
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		King king = (King)GameData.instance.GetPlayer ();
		king.SetStat ("Gold", gold.ToString ());
		return king;
	}

	[Fact]
	public void SpaceAcceptsTheUpgradeMenuWithoutMovingOrSwingingTheKing ()
	{
		King king = EnterAsEditor (50);
		Transform anvil = Object.FindObjectOfType<EpicAnvil> ().transform;
		// The king stands one unit behind the anvil along -z and faces +z, so he faces the anvil.
		king.transform.position = anvil.position + Vector3.back;
		king.transform.rotation = Quaternion.LookRotation (Vector3.forward);
		Engine.Run (2);
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (0.5f);
		Assert.True (ui.menusOpen);
		Vector3 position = king.transform.position;
		TestGame.Press (KeyCode.DownArrow);
		TestGame.Press (KeyCode.JoystickButton6);
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (1);
		Assert.False (ui.menusOpen);
		// Precision 2 compares to two decimal places, so the king must not have moved while the
		// menu took the keys.
		Assert.Equal (0, Vector3.Distance (position, king.transform.position), 2);
		// Accepting the upgrade costs 10 of the 50 gold, leaving 40.
		Assert.Equal (40, king.GetStatAsInt ("Gold"));
	}

	[Fact]
	public void ClickingCancelOnTheResetQuestionKeepsTheGame ()
	{
		TestGame.Start (null);
		EpicSettings.gameExists = true;
		Engine.isEditor = true;
		Engine.LoadScene ("Test");
		TestGame.EnterAdventure ("Key Castle A1");
		TestGame.Press (KeyCode.Return);
		TestGame.Tap ("reset_game");
		TestGame.Tap ("confirmation_cancel");
		Engine.RunSeconds (3);
		// Cancelling the confirmation leaves game.sav in place and the game still marked as
		// existing.
		Assert.True (File.Exists (Path.Combine (SaveGame.GetPath (false), "game.sav")));
		Assert.True (EpicSettings.gameExists);
	}

	[Fact]
	public void WithTapToMoveATouchAwayFromTheKingWalksHimThere ()
	{
		TestGame.Start (null);
		EpicSettings.tapToMove = true;
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		King king = (King)GameData.instance.GetPlayer ();
		// The touch lands 150 screen pixels right of the king. Its phase starts at the default,
		// Began, for the first frame.
		Touch touch = new Touch { position = (Vector2)Camera.main.WorldToScreenPoint (king.transform.position) + new Vector2 (150, 0) };
		Engine.SetTouches (touch);
		Engine.Step ();
		touch.phase = TouchPhase.Stationary;
		Engine.SetTouches (touch);
		Engine.RunSeconds (2);
		// After 2 seconds of a held touch, the king's screen x has to be within 20 pixels short of
		// the touch point.
		Assert.InRange (Camera.main.WorldToScreenPoint (king.transform.position).x, touch.position.x - 20, touch.position.x);
	}

	[Fact]
	public void PipedDigitsAndTheButtonKeysReachTheGame ()
	{
		EnterAsEditor (50);
		// The king's current state, including the 50 gold, is saved before Program.Main starts its
		// own run.
		King.Save ();
		string script = new string ('.', 90) + " " + new string ('.', 120) + "u" + new string ('.', 30) + "e" + new string ('.', 10) + "s" + new string ('.', 10) + "e" + new string ('.', 10) + " " + new string ('.', 30) + "0" + new string ('.', 30) + "u" + new string ('.', 30) + "e" + new string ('.', 10) + " " + new string ('.', 30);
		System.Console.SetIn (new StringReader (script));
		// Standard input is replaced with the script above, and the frame count equals the script
		// length, so the run lasts as many frames as the script has characters.
		Program.Main (new string[] { "--scene", "Test", "--editor", "--debug", "--frames", script.Length.ToString () });
		Engine.LoadScene ("Test");
		Engine.Run (5);
		// The piped input must have bought one upgrade each on the sword and shield tracks.
		Assert.Equal (1, UpgradeData.instance.trackProgress["sword"]);
		Assert.Equal (1, UpgradeData.instance.trackProgress["shield"]);
	}
}
