using System;
using UnityEngine;
using Xunit;

public class GameDataTests
{
	static King WakeUp ()
	{
		TestGame.Start ("Test");
		Engine.Step ();
		King king = (King)GameData.instance.GetPlayer ();
		TestGame.Tap ("casual_mode");
		TestGame.Press (KeyCode.LeftArrow);
		for (float t = 0; !king.controllable && t < 30; t += Time.deltaTime)
		{
			Engine.Step ();
		}
		return king;
	}

	[Fact]
	public void ColoredTilesRoomRightAfterTheIntroStartsWithoutAnError ()
	{
		WakeUp ();
		TestGame.EnterAdventure ("Castle A1", "ColoredTiles");
		Assert.NotNull (RandomTilemap.instance);
		Assert.Empty (Engine.errors);
	}
}
