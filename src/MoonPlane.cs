/*
 * Each frame, sets the material's texture offset: x follows the main camera (camera x 2 gives 2/4
 * - 0.3 = 0.2) and y is the object's starting y position.
 */
using UnityEngine;

public class MoonPlane : MonoBehaviour {
	private Transform cameraTransform;
	private Vector3 savePos;
	private float thisPosx;

	public float moonMax = 2.0f;
	public float moonMin = -2.0f;
	public bool followCamera = true;

	private void Start() {
		cameraTransform = GameObject.Find("Main Camera").transform;
		savePos = transform.position;
	}

	private void LateUpdate() {
		thisPosx = cameraTransform.position.x/4 - 0.3f;

		renderer.material.SetTextureOffset("_MainTex", new Vector2(thisPosx, savePos.y));
	}
}
