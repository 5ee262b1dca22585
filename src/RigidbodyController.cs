/*
 * Moves a Rigidbody by setting its velocity directly, adding a stored extra force to each move.
 */
using UnityEngine;

public class RigidbodyController : MonoBehaviour
{
	Vector3 additionalForce;

	public Vector3 velocity
	{
		get { return rigidbody.velocity; }
	}

	public void SimpleMove(Vector3 speed)
	{
		Vector3 move = speed + additionalForce;
		// Keeps the body's own vertical velocity, so gravity still applies and any y in speed or
		// additionalForce is dropped.
		move.y = rigidbody.velocity.y;
		rigidbody.velocity = move;
	}

	public void SetLookRotation(Quaternion rotation)
	{
		transform.rotation = rotation;
	}

	public void SetAdditionalForce(Vector3 force)
	{
		additionalForce = force;
	}
}
