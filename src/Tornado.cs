/*
 * Moves a tornado around a rectangle in its parent's local XZ plane, bouncing off the edges, and
 * turns it slightly at fixed intervals. Start picks a random horizontal heading and starts its
 * sound. Kill disables and notifies its TornadoCollider components, stops its particles, then
 * fades the tint alpha before destroying the object.
 */
using UnityEngine;
using System.Collections;

public class Tornado : MonoBehaviour
{
	public float maxX = 3.5f;
	public float maxY = 3f;
	/// <summary>
	/// minY and maxY bound the local z axis, not y.
	/// </summary>
	public float minX;
	public float minY;
	public float newDirInterval = 5;
	public float speed = 2;
	
	Vector3 direction;
	
	float timeElapsed;
	
	bool killed;
	
	public string sound;
	
	public void Kill()
	{
		foreach(TornadoCollider tc in transform.FindComponents<TornadoCollider>())
		{
			tc.enabled = false;
			tc.Killed();
		}
		
		foreach(ParticleSystem ps in transform.FindComponents<ParticleSystem>())
		{
			ps.Stop();
		}
		
		StartCoroutine(FadeOut());
	}
	
	IEnumerator FadeOut()
	{
		Color color = renderer.material.GetColor("_TintColor");
		// t advances by frame time, so alpha falls from 1 to 0 over roughly one second at any
		// frame rate.
		for(float t = 0; t < 1; t += Time.deltaTime)
		{
			color.a = 1 - t;
			renderer.material.SetColor("_TintColor", color);
			yield return null;
		}
		Destroy(gameObject);
	}
	
	// Use this for initialization
	void Start () 
	{
		direction = Random.onUnitSphere;
		direction.y = 0;
		direction.Normalize();
		SoundManager.PlaySound(gameObject, sound, true, 0);
	}
	
	// Update is called once per frame
	void Update () 
	{
		Vector3 offset = transform.localPosition + (direction * speed * Time.deltaTime);
		
		// Flipping the direction affects later frames. This frame's step is clamped below, so the
		// object stops at the edge.
		if(offset.z < minY || offset.z > maxY)
		{
			direction.z *= -1;
		}
		
		if(offset.x < minX || offset.x > maxX)
		{
			direction.x *= -1;
		}
		
		timeElapsed += Time.deltaTime;
		
		if(timeElapsed > newDirInterval)
		{
			timeElapsed = 0;
			// Turns at most 0.15π radians (27°) toward a random direction. y is zeroed and the
			// vector renormalized so the movement stays horizontal.
			direction = Vector3.RotateTowards(direction, Random.onUnitSphere, .15f * Mathf.PI, 0);
			direction.y = 0;
			direction.Normalize();
		}
		
		float x = Mathf.Clamp(offset.x, minX, maxX);
		float z = Mathf.Clamp(offset.z, minY, maxY);
		transform.localPosition = new Vector3(x, 0, z);
	}
}
