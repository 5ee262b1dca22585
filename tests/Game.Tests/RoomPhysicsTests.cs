/*
 * Checks movement and puzzle rooms by feeding simulated key presses into the engine and asserting
 * on positions, exit state or sounds. Each test starts from a fresh game through TestGame. Hold
 * keeps one key down for a fixed time. Walk keeps a direction down until one coordinate of a
 * chosen transform reaches a target, then lets motion settle. Walk can also track a pushed box
 * instead of the king.
 */
using UnityEngine;
using Xunit;

public class RoomPhysicsTests
{
	/// <summary>
	/// Releases the key and runs one more step, so the game sees the release before the caller goes
	/// on.
	/// </summary>
	static void Hold (KeyCode key, float seconds)
	{
		Engine.SetKey (key, true);
		Engine.RunSeconds (seconds);
		Engine.SetKey (key, false);
		Engine.Step ();
	}

	static void Walk (Transform mover, int axis, float to)
	{
		float d = to - mover.position[axis];
		// Axis 0 (x) maps to Right/Left, and any other axis (the tests use 2, z) maps to Up/Down,
		// chosen by the sign of d. For example, x 1 with target 3 gives d = 2 and RightArrow.
		KeyCode key = axis == 0 ? (d > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow) : (d > 0 ? KeyCode.UpArrow : KeyCode.DownArrow);
		Engine.SetKey (key, true);
		// Multiplying by Sign(d) turns an overshoot into a non-positive distance, so walking stops
		// within 0.05 of the target or past it. The 240-step cap ends the loop when the mover is
		// blocked.
		for (int i = 0; i < 240 && (to - mover.position[axis]) * Mathf.Sign (d) > 0.05f; i++)
		{
			Engine.Step ();
		}
		Engine.SetKey (key, false);
		// Lets the 0.3 s after release settle any remaining motion before the next Walk reads
		// positions.
		Engine.RunSeconds (0.3f);
	}

	[Fact]
	public void TheKingCannotWalkOffARoomNorTheThroneRoom ()
	{
		// Holding down for 3 s against the room's edge must not cost any hitpoints.
		King king = TestGame.StartAdventure ("Key Castle A1", "TreasureRoom");
		Hold (KeyCode.DownArrow, 3);
		Assert.Equal (king.maxHitpoints, king.hitpoints);
		// The second half rebuilds the throne room from a fresh start with hasAdventured set, in
		// editor mode.
		TestGame.Start (null);
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.isEditor = true;
		Engine.RunSeconds (3);
		king = (King)GameData.instance.GetPlayer ();
		Hold (KeyCode.RightArrow, 4);
		// After 4 s of walking right, the king must still be above y -0.1 and short of x 7.
		Assert.True (king.transform.position.y > -0.1f && king.transform.position.x < 7);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ColoredTilesAreCompletedByWalkingOnAndOffThePlates ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "ColoredTiles");
		// Makes the king immortal and stops enemy attacks, so only the tile logic decides the
		// exit.
		EpicDebugger.instance.immortalKing = EpicDebugger.instance.disableEnemyAttacking = true;
		string[] symbols = ((ColoredTilesQuestHandler)EpicData.epicInstance.GetQuestHandler ()).GetSymbols ();
		// This position is where the loop walks back to after each plate.
		Vector3 free = RandomTilemap.instance.GetTile (2, 1).transform.position;
		foreach (ColoredTile tile in Object.FindObjectsOfType<ColoredTile> ())
		{
			// Steps on and off each tile up to three times, stopping once its color index maps to
			// the "o" symbol.
			for (int n = 0; n < 3 && symbols[tile.GetCurrentColorIndex ()] != "o"; n++)
			{
				Walk (king.transform, 0, tile.transform.position.x);
				Walk (king.transform, 2, tile.transform.position.z);
				Walk (king.transform, 2, free.z);
				Walk (king.transform, 0, free.x);
			}
		}
		Assert.True (Exit.IsOpen ());
	}

	[Fact]
	public void SokobanIsCompletedBySwingingAndShovingTheBoxesOntoThePlates ()
	{
		King king = TestGame.StartAdventure ("Key Castle A1", "Sokoban");
		Transform[] boxes = System.Array.ConvertAll (Object.FindObjectsOfType<EpicPuzzleBox> (), b => b.transform);
		// Sorts by x descending, so boxes[0] has the largest x.
		System.Array.Sort (boxes, (a, b) => b.position.x.CompareTo (a.position.x));
		Walk (king.transform, 2, boxes[0].position.z + 0.95f);
		Walk (king.transform, 0, boxes[0].position.x);
		// Stops 0.75 above the box in z before swinging, and the swing must leave the box within z
		// ±0.5.
		Walk (king.transform, 2, boxes[0].position.z + 0.75f);
		TestGame.Press (KeyCode.Space);
		Engine.RunSeconds (1);
		Assert.InRange (boxes[0].position.z, -0.5f, 0.5f);
		Walk (king.transform, 0, boxes[1].position.x + 0.95f);
		Walk (king.transform, 2, boxes[1].position.z);
		// Walks with the box as the tracked mover, so the key stays held until the pushed box
		// reaches x 0.2.
		Walk (boxes[1], 0, 0.2f);
		Walk (king.transform, 2, boxes[1].position.z - 0.95f);
		Walk (king.transform, 0, boxes[1].position.x);
		Walk (boxes[1], 2, 2);
		Walk (king.transform, 0, 2);
		Walk (king.transform, 2, 2);
		Assert.True (Exit.IsOpen ());
	}

	[Fact]
	public void ALiftedPuzzleBoxSoundsItsLandingWhenItLandsNotWhenItRises ()
	{
		TestGame.StartAdventure ("Key Castle A1", "Sokoban");
		EpicPuzzleBox box = Object.FindObjectOfType<EpicPuzzleBox> ();
		box.transform.position += Vector3.up * 2;
		Engine.Step ();
		AudioSource sound = box.GetComponent<AudioSource> ();
		// Right after the box is lifted 2 units, no landing sound may be playing.
		Assert.False (sound != null && sound.isPlaying);
		// Re-fetches the AudioSource each step because it may be added only on landing. Gives up
		// after 120 steps.
		for (int i = 0; i < 120 && (sound == null || !sound.isPlaying); i++)
		{
			Engine.Step ();
			sound = box.GetComponent<AudioSource> ();
		}
		Assert.True (sound.isPlaying);
		Assert.True (box.transform.position.y < GameData.instance.groundHeight + 0.1f);
	}
}
