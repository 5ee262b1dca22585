using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class RoomPhysicsTests
{
	static void Hold (KeyCode key, float seconds)
	{
		Engine.SetKey (key, true);
		Engine.RunSeconds (seconds);
		Engine.SetKey (key, false);
		Engine.Step ();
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
}
