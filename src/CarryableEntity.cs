/*
 * Base class for entities that characters can carry. StartedCarrying hides the shadow, makes the
 * entity unhittable unless hittableOnCarry is set, and records the carrier. EndedCarrying shows
 * the shadow and makes the entity hittable, may reset chosen rotation axes, and starts a lowering
 * coroutine when dropSpeed is positive. It clears the carrier at once, without waiting for the
 * coroutine.
 */
using UnityEngine;
using System.Collections;

public abstract class CarryableEntity : Entity
{
	protected EpicCharacter carrier;

	public bool hittableOnCarry;
	public Vector3 defaultRotation = new Vector3(270, 0, 0);
	public string shadowPlaneName = "effect_shadowplane";

	public float dropSpeed;
	public bool setDefaultRotationAfterLaidOnGround = true;

	public bool defaultRotationX = true;
	public bool defaultRotationY = true;
	public bool defaultRotationZ = true;

	public bool isBall;

	public void StartedCarrying (EpicCharacter carrier)
	{
		if(!hittableOnCarry)
		{
			SetHittable(false);
		}
		SetShadowActive (false);
		this.carrier = carrier;
	}

	public void SetCarrier (EpicCharacter carrier)
	{
		this.carrier = carrier;
	}

	private void SetShadowActive (bool active)
	{
		Transform shadow = transform.FindChild(shadowPlaneName);
		if(shadow)
		{
			shadow.gameObject.SetActive(active);
		}
	}
	
	/// <summary>
	/// Only flagged axes take defaultRotation; with Y unflagged and the default (270, 0, 0), the
	/// result is (270, current y, 0).
	/// </summary>
	public void SetDefaultRotation ()
	{
		Vector3 euler = transform.localRotation.eulerAngles;
		
		if(defaultRotationX)
		{
			euler.x = defaultRotation.x;
		}
		if(defaultRotationY)
		{
			euler.y = defaultRotation.y;
		}
		if(defaultRotationZ)
		{
			euler.z = defaultRotation.z;
		}
		
		transform.localRotation = Quaternion.Euler(euler);
	}
	
	public virtual void EndedCarrying ()
	{
		SetShadowActive (true);	
		// Made hittable even when hittableOnCarry is false.
		SetHittable(true);

		if(setDefaultRotationAfterLaidOnGround)
		{
			SetDefaultRotation();
		}
		
		// A zero or negative dropSpeed leaves the entity at the height where it was released.
		if(dropSpeed > 0)
		{
			StartCoroutine(Drop (dropSpeed));
		}

		carrier = null;
	}

	private IEnumerator Drop (float speed)
	{
		float prevY = transform.position.y;

		Vector3 pos = transform.position;

		// Descends speed units per second, so speed 4 from height 2 to ground 0 takes about half a
		// second; if it starts at or below the ground, the loop is skipped.
		for(float y = prevY; y > GameData.instance.groundHeight; y -= Time.deltaTime * speed)
		{
			pos.y = y;

			transform.position = pos;
			yield return null;
		}

		// The final step puts it exactly on the ground, since the loop stops one step above it.
		pos.y = GameData.instance.groundHeight;
		transform.position = pos;
	}
}
