using UnityEngine;

// The scenes the game loads by name: each builder makes the objects that scene holds.
public static class Scenes
{
	public static void Register ()
	{
		Engine.RegisterScene ("Splash", BuildSplash);
	}

	static void BuildSplash ()
	{
		GameObject loading = new GameObject ("Loading Text", typeof(GUITexture));
		GUITexture loadingText = loading.GetComponent<GUITexture> ();
		loadingText.pixelInset = new Rect (0, 0, 200, 40);
		loadingText.enabled = false;
		GameObject splash = new GameObject ("Splash", typeof(GUITexture), typeof(Splash));
		splash.GetComponent<Splash> ().loadingText = loadingText;
	}
}
