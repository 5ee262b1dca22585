/*
 * Pushes bodies inside this trigger with wind that alternates between gusts lasting windDuration
 * and calms lasting durationBetweenWinds. During a gust, Update samples forceCurve and windsColor
 * at the normalized time, then sets the force multiplier, tint and UV scroll. At the end of a gust
 * it zeroes the force and flips direction.z, so the next gust blows the other way. Bodies with a
 * RigidbodyController get a weight-scaled additional force. Other rigidbodies are collected and
 * pushed in each FixedUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public class WindCollider : MonoBehaviour
{
	public Vector3 direction;
	public string sound = "wind-howling-loop";

	bool playSound;

	public Gradient windsColor;

	float forceMultiplier;
	public float uvAnimationSpeed = -2.2f;

	float timeElapsed;

	float progress;

	public AnimationCurve forceCurve;

	public float windDuration;
	public float durationBetweenWinds;

	List<Rigidbody> rigidbodies;

	bool betweenWinds;

	
	Vector3 force
	{
		get
		{
			// Zero during calms, so trigger contacts then clear any pushing.
			return betweenWinds ? Vector3.zero : direction * forceMultiplier;
		}
	}

	public void SetAsSoundPlayer()
	{
		SoundManager.PlaySound(gameObject, sound, true, 0);

		playSound = true;
	}

	void HandleWind (Collider collider, Vector3 force)
	{
		RigidbodyController con = collider.GetComponent<RigidbodyController>();

		Rigidbody rigid = collider.rigidbody;

		if(con != null)
		{
			// Weight defaults to 1; for example, weight 2 gives force*0.25.
			float weight = rigid.GetComponent<Entity>().GetStatAsFloat("Weight", 1);
			
			con.SetAdditionalForce(force * .5f/weight );
		}else if(rigid != null && !rigidbodies.Contains(rigid))
			rigidbodies.Add(rigid);
	}

	void FixedUpdate()
	{
		if(rigidbodies != null)
		{
			foreach(var body in rigidbodies)
			{
				if(body != null)
				{
					// Plain rigidbodies get triple the force, applied every physics step while
					// they are listed.
					body.AddForce(force*3, ForceMode.Force);
				}
			}
		}
	}


	void OnTriggerStay (Collider collider)
	{
		if(rigidbodies == null)
			rigidbodies = new List<Rigidbody>();

		HandleWind(collider, force);
	}

	void OnTriggerExit (Collider collider)
	{
		// Passing zero clears the additional force on a controller-driven body when it leaves.
		HandleWind(collider, Vector3.zero);

		if(rigidbodies != null && rigidbodies.Contains(collider.rigidbody))
		{
			rigidbodies.Remove(collider.rigidbody);
		}

	}


	void Update()
	{
		timeElapsed += Time.deltaTime;

		if(betweenWinds)
		{	
			

			// A calm ends only while the quest is active, so the wind stays off otherwise.
			if(timeElapsed > durationBetweenWinds && EpicData.epicInstance.isQuestActive)
			{
				timeElapsed = 0;
				betweenWinds = false;

				if(playSound)
				{
					SoundManager.PlaySound(gameObject, sound, true, 0);
				}
			}
		}else{
			if(timeElapsed > windDuration)
			{
				if(playSound)
				{
					StartCoroutine(SoundManager.FadeOut(gameObject));
				}

				betweenWinds = true;
				timeElapsed = 0;
				forceMultiplier = 0;
				// Reverses the wind for the next gust; the UV scroll below follows the sign.
				direction.z *= -1;
			}else{
				progress = timeElapsed / windDuration;
				
				renderer.material.SetColor("_TintColor", windsColor.Evaluate(progress) );

				forceMultiplier = forceCurve.Evaluate(progress);

				// The scroll speed scales with gust strength and takes the sign of direction.z, so
				// the texture moves the way the wind blows.
				GetComponent<AnimateUVs>().scrollSpeed.x = uvAnimationSpeed * forceMultiplier * Mathf.Sign(direction.z);
			}
		}
	}
}
