/*
 * Shows a splash texture matched to the screen size, fades it out, shows the loading text and
 * loads the scene "Test". On Android when Bootstrapper reports the ANDROID platform, the fade
 * waits for the expansion OBB instead. CheckAndFetchOBB starts a download if the main OBB is
 * missing. LoadLevel then polls for it every half second and starts the fade once it is found.
 */
using UnityEngine;
using System.Collections;

public class Splash : MonoBehaviour {

	void CheckAndFetchOBB()
	{
		string expansionPath = GooglePlayDownloader.GetExpansionFilePath ();
		if (expansionPath != null)
		{
			string mainPath = GooglePlayDownloader.GetMainOBBPath (expansionPath);
			
			if (mainPath == null)
			{
				Debug.Log ("Main path is null, fetch OBB");
				GooglePlayDownloader.FetchOBB ();
			}
			
			// Polling starts even right after a fetch request, so the scene loads only when the
			// file is present.
			StartCoroutine (LoadLevel (expansionPath));
		}
		else
		{
			// No coroutine starts here, so the splash stays and no scene loads.
			Debug.LogError ("Expansion path not found! Cannot load OBB!");

		}
	}
	
	IEnumerator LoadLevel (string path)
	{
		string mainPath = null;
		
		do
		{
			Debug.Log ("Searching for main path");
			yield return new WaitForSeconds(0.5f);
			mainPath = GooglePlayDownloader.GetMainOBBPath (path);

		} while (mainPath == null); 
		
		Debug.Log ("Main path found");

		StartCoroutine (FadeSplash());
	}

	public GUITexture loadingText;

	private bool loadNextScene = true;

	void Start()
	{
		if (Application.platform == RuntimePlatform.Android
		    && Bootstrapper.GetCurrentAndroidPlatform () == Bootstrapper.AndroidPlatform.ANDROID)
		{
			// Clearing loadNextScene stops Start from fading at once; LoadLevel starts the fade
			// later.
			loadNextScene = false;
			CheckAndFetchOBB ();
		}

		int height;

		// A 2048-wide screen uses an inset height of 1496 instead of the full screen height.
		if (Screen.width == 2048)
		{
			height = 1496;
		}
		else
		{
			height = Screen.height;
		}

		// For example, a 1280 by 720 screen loads "GUI/Splashes/th_splash_1280_720".
		string textureName = "th_splash_" + Screen.width + "_" + Screen.height;

		Texture2D tex = (Texture2D) Resources.Load ("GUI/Splashes/" + textureName, typeof(Texture2D));
		guiTexture.texture = tex;
		guiTexture.pixelInset = new Rect(0, 0, Screen.width, height);

		if (loadNextScene)
		{
			StartCoroutine (FadeSplash());
		}
	}

	private IEnumerator FadeSplash ()
	{
		Color start = guiTexture.color;
		Color end = Color.clear;
		
		// t grows by frame time, so the fade to clear takes about one second.
		for (float t = 0; t < 1; t+= Time.deltaTime)
		{
			guiTexture.color = Color.Lerp (start, end, t);
			yield return null;
		}
		
		guiTexture.color = Color.clear;

		if (Screen.width < 1200)
		{
			Rect r = loadingText.pixelInset;
			// Below 1200 pixels wide, the loading text's position and size are halved.
			loadingText.pixelInset = new Rect(r.x / 2f, r.y / 2f, r.width / 2f, r.height / 2f);
		}

		loadingText.enabled = true;

		Debug.Log ("Replacing textures");
		
		Debug.Log ("Loading next scene");

		Application.LoadLevel ("Test");
	}
}
