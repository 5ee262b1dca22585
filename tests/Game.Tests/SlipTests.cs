using UnityEngine;
using Xunit;

public class SlipTests
{
	static void ResumeTheRoom ()
	{
		CurrentGameData.Reset ();
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
	}

	[Fact]
	public void OpenedChestStaysOpenWhenTheRoomIsResumed ()
	{
		King king = TestGame.StartAdventure ("Castle A1", "TreasureRoom");
		Chest chest = Object.FindObjectOfType<Chest> ();
		while (!chest.isOpen)
		{
			chest.Hit (king);
		}
		ResumeTheRoom ();
		Assert.Null (Object.FindObjectOfType<Chest> ());
	}

	[Fact]
	public void CampfireItemEndsItsSlideWhereItSlidInAResumedRoom ()
	{
		King king = TestGame.StartAdventure ("Castle A1", "Campfire");
		TestGame.KillEnemies ();
		TestGame.WalkInto (king, "Exit");
		ResumeTheRoom ();
		Fireplace fire = Object.FindObjectOfType<Fireplace> ();
		fire.spawningItems = new GameObject[] { new GameObject ("Item") };
		fire.itemLocations = new Point[] { new Point (0, 2) };
		fire.itemRotations = new Vector3[] { Vector3.zero };
		TestGame.KillEnemies ();
		Assert.Equal (GameData.instance.groundHeight, GameObject.Find ("Item(Clone)").transform.localPosition.y, 3);
	}

	[Fact]
	public void PortraitScreenKeepsTheGameRunning ()
	{
		TestGame.Start (null);
		CurrentGameData.instance.hasAdventured = true;
		Engine.LoadScene ("Test");
		Engine.RunSeconds (2);
		Engine.SetScreen (600, 800);
		Engine.Run (3);
		Assert.Equal (1f, Time.timeScale);
	}

	[Fact]
	public void DebugJumpToLevelOnAFreshSaveBuildsTheFirstRoom ()
	{
		TestGame.Start (null);
		Engine.isEditor = true;
		EpicDebugger.instance.enableDebugging = true;
		EpicDebugger.instance.jumpToLevel = true;
		EpicDebugger.instance.nextAdventureName = "Castle A1";
		Engine.LoadScene ("Test");
		Engine.RunSeconds (3);
		Assert.NotNull (RandomTilemap.instance);
		Assert.Equal ("1", GameData.instance.Get ("Current Level"));
	}
}
