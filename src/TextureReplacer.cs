/*
 * Loads textures from Resources and assigns them to materials, pairing materials[i] with the path
 * originals[i]. This happens at Awake or when called, and each Awake overwrites the static
 * instance.
 */
using UnityEngine;

public class TextureReplacer : MonoBehaviour 
{
	public Material[] materials;
	public string[] originals;
	public bool replaceAtAwake;

	public static TextureReplacer instance;

	// Use this for initialization
	void Awake() 
	{
		instance = this;
		if (replaceAtAwake)
		{
			ReplaceTextures();
		}
	}

	public void ReplaceTextures()
	{
		// Skipped in the editor and on low-end devices. originals needs at least as many entries
		// as materials.
		if (!Application.isEditor && !EpicSettings.lowEndDevice)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				Debug.Log("Loading " + originals[i]);
				materials[i].mainTexture = Resources.Load(originals[i]) as Texture2D;
			}
		}
	}
}
