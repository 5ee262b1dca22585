using UnityEngine;
using Xunit;

public class RoomPhysicsTests
{
	static void Hold (KeyCode key, float seconds)
	{
		Engine.SetKey (key, true);
		Engine.RunSeconds (seconds);
		Engine.SetKey (key, false);
		Engine.Step ();
	}

	static void WalkTo (King king, Vector3 target, params int[] axes)
	{
		foreach (int axis in axes)
		{
			float d = target[axis] - king.transform.position[axis];
			KeyCode key = axis == 0 ? (d > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow) : (d > 0 ? KeyCode.UpArrow : KeyCode.DownArrow);
			Engine.SetKey (key, true);
			for (int i = 0; i < 120 && (target[axis] - king.transform.position[axis]) * Mathf.Sign (d) > 0.05f; i++)
			{
				Engine.Step ();
			}
			Engine.SetKey (key, false);
			Engine.RunSeconds (0.3f);
		}
	}

	[Fact]
	public void TheKingCannotWalkOffARoomNorTheThroneRoom ()
	{
		King king = TestGame.StartAdventure ("Castle A1", "TreasureRoom");
		Hold (KeyCode.DownArrow, 3);
		Assert.Equal (king.maxHitpoints, king.hitpoints);
		TestGame.Start (null);
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.isEditor = true;
		Engine.RunSeconds (3);
		king = (King)GameData.instance.GetPlayer ();
		Hold (KeyCode.RightArrow, 4);
		Assert.True (king.transform.position.y > -0.1f && king.transform.position.x < 7);
		Assert.Empty (Engine.errors);
	}

	[Fact]
	public void ColoredTilesAreCompletedByWalkingOnAndOffThePlates ()
	{
		King king = TestGame.StartAdventure ("Castle A1", "ColoredTiles");
		EpicDebugger.instance.immortalKing = EpicDebugger.instance.disableEnemyAttacking = true;
		string[] symbols = ((ColoredTilesQuestHandler)EpicData.epicInstance.GetQuestHandler ()).GetSymbols ();
		Vector3 free = RandomTilemap.instance.GetTile (2, 1).transform.position;
		foreach (ColoredTile tile in Object.FindObjectsOfType<ColoredTile> ())
		{
			for (int n = 0; n < 3 && symbols[tile.GetCurrentColorIndex ()] != "o"; n++)
			{
				WalkTo (king, tile.transform.position, 0, 2);
				WalkTo (king, free, 2, 0);
			}
		}
		Assert.True (Exit.IsOpen ());
	}
}
