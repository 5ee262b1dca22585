/*
 * Loads the scene named Test on its first frame.
 */
using UnityEngine;

public class Loader : MonoBehaviour {
	private void Start () {
		Application.LoadLevel("Test");
	}
}
