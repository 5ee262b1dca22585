/*
 * Creates a sinking hazard that damages characters who touch its trigger and then removes itself.
 * Update slides it from ground height down to 0.3 below its spawn point over decayTime seconds.
 */
using UnityEngine;

public class EpicFlamingDropping : MonoBehaviour
{

	public float decayTime = 3.0f;
	public float proportionalDamage = 0.3f;
	public float casualProportionalDamage = 0.2f;
	float timeElapsed;
	Vector3 endPosition;
	Vector3 startPosition;
	
	void Start ()
	{
		endPosition = transform.position + Vector3.up * -0.3f;
		startPosition = transform.position;
		startPosition.y = GameData.instance.groundHeight;
	}

	void OnTriggerEnter (Collider collider)
	{
		GameCharacter c = collider.GetComponent<GameCharacter>();
		// Gelatinous cubes are skipped, so they take neither damage nor a hit reaction.
		if (c != null && !(c is GelatinousCube))
		{
			EpicData.EnvironmentalDamage(c, proportionalDamage, casualProportionalDamage);
			c.HitTaken(Vector3.zero, 0, 0, 0.75f, false);
		}
	}

	void Update ()
	{
		timeElapsed += Time.deltaTime;
		float p = timeElapsed / decayTime;
		transform.position = Vector3.Lerp(startPosition, endPosition, p);


		if (timeElapsed > decayTime)
		{
			Destroy(gameObject);
		}
	}
}
