/*
 * Checks the Splash scene's fade, its hand-off to the Test scene, and its loading-text layout for
 * given screen sizes and platforms. StartSplash sets the screen and platform before loading the
 * scene, so Splash sees them from its first frame. The assembly attribute turns off parallel test
 * runs, because every test shares the engine's static state.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

public class SplashTests
{
	static Splash StartSplash (int width, int height, RuntimePlatform platform)
	{
		TestGame.Start (null);
		Engine.SetScreen (width, height);
		Engine.platform = platform;
		Engine.LoadScene ("Splash");
		return Object.FindObjectOfType<Splash> ();
	}

	[Fact]
	public void FadesToClearThenLoadsTest ()
	{
		Splash splash = StartSplash (1280, 720, RuntimePlatform.OSXPlayer);
		Engine.RunSeconds (0.5f);
		// Half a second in, the fade must be partway and no new scene requested. By 1.5 s the Test
		// scene is requested.
		Assert.InRange (splash.guiTexture.color.a, 0.01f, 0.49f);
		Assert.Equal ("Splash", Engine.lastRequestedScene);
		Engine.RunSeconds (1f);
		Assert.Equal ("Test", Engine.lastRequestedScene);
		Assert.Equal (new Rect (0, 0, 200, 40), splash.loadingText.pixelInset);
	}

	[Fact]
	public void NarrowScreenHalvesLoadingTextInset ()
	{
		Splash splash = StartSplash (1024, 768, RuntimePlatform.OSXPlayer);
		Engine.RunSeconds (1.5f);
		// At 1024 wide the inset is half the 200x40 seen at 1280.
		Assert.Equal (new Rect (0, 0, 100, 20), splash.loadingText.pixelInset);
		Assert.True (splash.loadingText.enabled);
	}

	[Fact]
	public void AndroidWaitsForExpansionFile ()
	{
		StartSplash (1280, 720, RuntimePlatform.Android);
		Engine.RunSeconds (3f);
		// On Android, nothing past Splash is requested within 3 s.
		Assert.Equal ("Splash", Engine.lastRequestedScene);
	}
}
