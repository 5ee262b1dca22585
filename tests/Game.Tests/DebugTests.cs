using System.IO;
using UnityEngine;
using Xunit;

public class DebugTests
{
	[Fact]
	public void DebugSceneDeletesSavesTogglesFlagsAndStartsTheGame ()
	{
		TestGame.Start ("Debug");
		SaveGame.SaveToFile (1, "throneroom.sav");
		SaveGame.SaveToFile (2, "game.sav");
		bool turbo = EpicDebugger.instance.turbo;
		Engine.PressButton ("Delete Saves");
		Engine.PressButton ("Turbo Mode");
		Engine.Step ();
		Assert.Empty (Directory.GetFiles (SaveGame.GetPath (false)));
		Assert.NotEqual (turbo, EpicDebugger.instance.turbo);
		Engine.PressButton ("Start Game");
		Engine.Step ();
		Assert.Equal ("Test", Engine.lastRequestedScene);
		EpicDebugger.instance.turbo = turbo;
	}
}
