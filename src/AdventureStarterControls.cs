/*
 * Movement input that steers toward a set transform on the XZ plane, returning a unit direction
 * until within 0.1 units; it then clears the target, so hasTarget becomes false and movement
 * stops.
 */
using UnityEngine;

public class AdventureStarterControls : BaseControls
{
	private Transform target;

	public bool hasTarget
	{
		get {return target != null;}
	}

	public void SetTarget (Transform target)
	{
		this.target = target;
	}


	public override Vector2 GetMovementVector ()
	{
		if(target != null)
		{
			Vector3 delta = target.position - transform.position;
			Vector2 move2 = new Vector2(delta.x, delta.z);
			if(move2.magnitude > 0.1f)
			{
				return move2.normalized;
			}else
			{
				target = null;			
			}
		}
		return Vector2.zero;
	}
}
