/*
 * Spins the object about its local up axis by RotateSpeed degrees per second, scaled by frame
 * time.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {
	public float RotateSpeed;

	void Update () {
		transform.Rotate (Vector3.up, RotateSpeed * Time.deltaTime);
	}
}
