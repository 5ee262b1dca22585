/*
 * Component holding two inspector-set arrays of texture names.
 */
using UnityEngine;

public class LoadTextureFromResources : MonoBehaviour {
	public string[] textures;
	public string[] lowEndTextures;

	private void Awake () {

	}
}
