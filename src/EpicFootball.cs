/*
 * A hittable entity that, after base hit handling, is pushed away from its attacker by an
 * explosion force.
 */
using UnityEngine;

public class EpicFootball : Entity
{

	protected override void HandleHit(Entity attacker)
	{
		base.HandleHit(attacker);
		rigidbody.AddExplosionForce(100f, attacker.transform.position, 1f);
	}
}
