/*
 * Gives the king's attack its targets. Each GetTargets call rebuilds the list with every entity
 * within attack range that lies inside a cone of angle degrees in front of the character.
 * GetTarget returns null, so only the list form gives results.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * The king isn't automatic, so we need this for the God's Hand.
 * Similar to SwingAttack (that one's a bit far off now)
 */
public class KingTargeting : BaseTargeting
{
	List<Entity> targets;

	protected override void OnAwake()
	{
		base.OnAwake();

		targets = new List<Entity>();

		// The range is read once on awake, so later changes to the "Attack Range" stat are not
		// seen here.
		range = gameCharacter.GetStatAsFloat("Attack Range");
	}

	public override Entity GetTarget() { return null; }

	void Start()
	{
	}

	public override Entity[] GetTargets()
	{
		UpdateTargets();
		return targets.ToArray();
	}

	private bool autoAim { get { return false; } }

	void UpdateTargets()
	{
		// The list is reused, so an array returned earlier is a separate copy and is not changed.
		targets.Clear();

		Entity[] entitiesInRange = GameData.instance.FindEntitiesWithinOf(gameCharacter, range);

		if(entitiesInRange!=null)
		{
			if(autoAim)
			{
				Entity closest = null;
				float dist = float.MaxValue;
				Vector3 lookAtDirection = Vector3.zero;

				foreach(Entity entity in entitiesInRange)
				{
					Vector3 dir = gameCharacter.GetDifferenceTo(entity.cachedPosition);
					dir.y = 0;
					float d = dir.sqrMagnitude;
					if(d < dist)
					{
						dist = d;
						lookAtDirection = dir;
						closest = entity;
					}
				}
				if(closest!=null)
				{
					gameCharacter.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.LookRotation(lookAtDirection));
					targets.Add(closest);
				}
			}
			else
			{
				foreach(Entity entity in entitiesInRange)
				{
					Vector3 toTarget = gameCharacter.GetDifferenceTo(entity.cachedPosition);
					// Vector3.Angle is unsigned, from 0 to 180 degrees, and includes height. With
					// angle 60, an entity counts if it lies within 30 degrees of forward.
					float angleBetween = Vector3.Angle(toTarget, transform.forward);
					if(angleBetween < angle/2f)
					{
						targets.Add(entity);

						Debug.DrawLine(gameCharacter.cachedPosition, entity.cachedPosition, Color.red);
					}
				}
			}
		}

		// Debug only: draws the two cone edges, starting size units behind the character, each
		// range + size long.
		Vector3 reach = transform.forward * (range + gameCharacter.size);
		Vector3 rightEdge = Quaternion.Euler(0, angle/2f, 0) * reach;
		Vector3 leftEdge = Quaternion.Euler(0, -angle/2f, 0) * reach;
		Debug.DrawRay(transform.position + transform.forward * (-gameCharacter.size), (rightEdge), Color.blue);
		Debug.DrawRay(transform.position + transform.forward * (-gameCharacter.size), (leftEdge), Color.blue);
	}

	public float angle = 60;
	float range;
}
