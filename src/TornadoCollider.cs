/*
 * Fills in GelatinousCubeCollider's hooks for a tornado. Each tick, characters inside take damage
 * and are knocked in a random horizontal direction, and the first player hit triggers an
 * achievement. Other objects orbit the tornado's position. Once one has spun longer than
 * collectibleRotationDuration, it is re-enabled as a collectible, marked released, thrown with a
 * random impulse, and stops colliding with this collider.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TornadoCollider : GelatinousCubeCollider 
{
	public float objectHeight = .75f;
	public float pushSpeed = 1.5f;
	public float pushTime = 0.5f;
	public float collectibleRotationDuration = 1;
	public float collectibleThrowForce = 5;
	
	float angle;
	
	Dictionary<Transform, float> rotationDurations;
	
	/// <summary>
	/// Stored per tornado instance, so the achievement call happens once per tornado.
	/// </summary>
	bool playerTwirled;
	
	protected override void TickCharacterInside(GameCharacter character)
	{
		Vector2 direction = Random.insideUnitCircle;
		character.ReduceHP(damage);            
		character.HitTaken(new Vector3(direction.x, 0, direction.y), pushSpeed, pushTime, stunTime, true);		
		if(!playerTwirled && character.isPlayerCharacter)
		{
			SocialWrapper.CompleteAchivement ("DW_EPIC_ADVENTURE_TORNADO");
			playerTwirled = true;
		}
	}
	
	protected override Vector3 offset
	{
		get
		{
			return Vector3.up * objectHeight;
		}
	}
	
	protected override void TickOtherObjects(Transform t)
	{
		angle += Time.deltaTime * 360;
		
		// 360 degrees per second of frame time is one full orbit per second.
		t.RotateAround(transform.position, Vector3.up, Time.deltaTime * 360);
		
		if(rotationDurations == null)
		{
			rotationDurations = new Dictionary<Transform, float>();
		}
		
		// Each object keeps its own timer keyed by its transform. For example, with a duration of
		// 1 at 60 fps, release comes after about 60 ticks.
		if(!rotationDurations.ContainsKey(t))
		{
			rotationDurations.Add(t, 0);
		}
		
		rotationDurations[t] += Time.deltaTime;
		
		if(rotationDurations[t] > collectibleRotationDuration)
		{
			rotationDurations.Remove(t);
			EnableCollectible(t.gameObject, true);
			releasedTransforms.Add(t);
			// IgnoreCollision stops the thrown object from striking this collider. After one
			// second the coroutine toggles collider1 off and on.
			StartCoroutine(SwitchOffCollision(collider, t.collider));
			t.rigidbody.AddForce(Random.insideUnitSphere * collectibleThrowForce, ForceMode.Impulse);
		}
	}
	protected override Transform bindTransform
	{
		get
		{
			return transform;
		}
	}
	
	IEnumerator SwitchOffCollision(Collider collider1, Collider collider2)
	{
		Physics.IgnoreCollision(collider1, collider2);
		yield return new WaitForSeconds(1);
		collider1.enabled = false;
		collider1.enabled = true;
	}
}
