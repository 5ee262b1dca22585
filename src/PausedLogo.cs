/*
 * Loads a logo texture matched to the UI resolution when enabled, then keeps it as a centred
 * square sized to the shorter screen side.
 */
using UnityEngine;

public class PausedLogo : MonoBehaviour {
	public static PausedLogo instance;

	void OnEnable()
	{
		guiTexture.texture = (Texture)Resources.Load ("GUI/Logo-"+UI.instance.resolution);
	}

	void Update()
	{
		float size = Screen.width < Screen.height ? Screen.width : Screen.height;

		Rect inset = new Rect(-size/2,-size/2,size,size);

		guiTexture.pixelInset = inset;
	}
}
