/*
 * Draws a line from the origin toward the current Horizontal/Vertical input, updated every frame.
 * A second, green line is created on a new "Velocity" object, and only its start point is set.
 */
using UnityEngine;

public class TestSmoothMovement : MonoBehaviour {
	private LineRenderer directionLine;
	private LineRenderer velocityLine;
	
	private Vector3 velocity;
		
	// Use this for initialization
	void Start () {
		directionLine = gameObject.AddComponent<LineRenderer>();
		directionLine.SetVertexCount(2);
		directionLine.SetPosition(0, Vector3.zero);
		
		GameObject go = new GameObject("Velocity");
		go.transform.position = Vector3.zero;
		
		velocityLine = go.AddComponent<LineRenderer>();
		velocityLine.SetVertexCount(2);
		velocityLine.SetPosition(0, Vector3.zero);
		velocityLine.SetColors(Color.green, Color.green);
	}
	
	// Update is called once per frame
	void Update () {
		Vector2 direction = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
		// Axis values lie in -1..1, so each component of the tip reaches at most 10 units. For
		// example, full right input gives (10, 0). The Vector2 becomes a Vector3 with z = 0.
		directionLine.SetPosition(1, direction * 10.0f);
	}
}
