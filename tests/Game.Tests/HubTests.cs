/*
 * Drives the hub through real input: choosing a new game mode, the intro, walking out to the world
 * map and back, and starting a castle. RunUntil steps frames until a condition holds or a
 * simulated-time budget runs out, then asserts the condition, so a timeout fails the test. WakeUp
 * builds on StartGame by choosing casual mode and waiting for control. WalkToWorldMap holds left
 * until the map opens, then releases it and waits until buttons accept input.
 */
using System;
using UnityEngine;
using Xunit;

public class HubTests
{
	static GameUI ui { get { return (GameUI)UIBase.instance; } }

	static void RunUntil (Func<bool> done, float seconds)
	{
		for (float t = 0; !done () && t < seconds; t += Time.deltaTime)
		{
			Engine.Step ();
		}
		Assert.True (done ());
	}

	static King StartGame ()
	{
		TestGame.Start ("Test");
		Engine.Step ();
		return (King)GameData.instance.GetPlayer ();
	}

	static King WakeUp ()
	{
		King king = StartGame ();
		TestGame.Tap ("casual_mode");
		TestGame.Press (KeyCode.LeftArrow);
		RunUntil (() => king.controllable, 30);
		return king;
	}

	static void WalkToWorldMap ()
	{
		Engine.SetKey (KeyCode.LeftArrow, true);
		RunUntil (() => ui.WorldMapOpen (), 10);
		Engine.SetKey (KeyCode.LeftArrow, false);
		RunUntil (() => ui.acceptButtons, 10);
	}

	[Fact]
	public void NewGameOffersModesThenIntroStealsThePantsAndGivesControl ()
	{
		King king = StartGame ();
		Assert.False (ui.parser.GetElement<UIButton> ("casual_mode").hidden);
		TestGame.Tap ("permadeath_select");
		// After permadeath_select and hardcore_mode, casual is off, permadeath is on, and the
		// casual button is hidden.
		TestGame.Tap ("hardcore_mode");
		Assert.False (EpicSettings.casual);
		Assert.True (EpicSettings.permadeath);
		Assert.True (ui.parser.GetElement<UIButton> ("casual_mode").hidden);
		Engine.RunSeconds (2);
		Assert.False (king.controllable);
		TestGame.Press (KeyCode.LeftArrow);
		ObjectCarrier blockold = null;
		// The lambda stores each lookup in blockold so the assertions below can inspect the
		// carrier found on the last poll.
		RunUntil (() => (blockold = UnityEngine.Object.FindObjectOfType<ObjectCarrier> ()) != null && blockold.isCarrying, 20);
		Assert.Equal ("epic_pants(Clone)", blockold.transform.Find ("Arm_Upper_L").GetChild (0).name);
		Assert.False (king.controllable);
		RunUntil (() => king.controllable, 20);
		// Unity's == reports the carrier as destroyed by the time the king gains control.
		Assert.True (blockold == null);
		Assert.True (EpicSettings.gameExists);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void KingWalksOutThroughTheOpenDoorsToTheWorldMap ()
	{
		King king = WakeUp ();
		Assert.False (Exit.IsOpen ());
		WalkToWorldMap ();
		Assert.True (CurrentGameData.instance.hasAdventured);
		Assert.False (king.gameObject.activeSelf);
		Assert.Equal (GameObject.Find ("Exit Target").transform.position, ThroneRoom.instance.transform.position);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void WorldMapBackReturnsToTheThroneRoomAndPlayStartsTheSelectedCastle ()
	{
		WakeUp ();
		WalkToWorldMap ();
		ThroneRoom left = ThroneRoom.instance;
		TestGame.Press (KeyCode.Escape);
		// A new ThroneRoom instance shows the room was rebuilt, and acceptInput marks the end of
		// the transition.
		RunUntil (() => ThroneRoom.instance != left && UIBase.instance.acceptInput, 10);
		Assert.Equal (Vector3.zero, ThroneRoom.instance.transform.position);
		// The player is placed at the rebuilt room's entry point, within 0.01 units.
		Assert.InRange (Vector3.Distance (ThroneRoom.instance.entryPoint.position, GameData.instance.GetPlayer ().transform.position), 0, 0.01f);
		WalkToWorldMap ();
		TestGame.Tap ("map_play");
		RunUntil (() => RandomTilemap.instance != null && ui.acceptButtons, 10);
		Assert.Equal ("Key Castle A1", CurrentGameData.instance.currentAdventure.name);
		Assert.True (GameData.instance.GetPlayer ().gameObject.activeSelf);
		Assert.Empty (Engine.errors);
	}
}
