/*
 * Drives a bomb that starts at startHeight, cannot be hit, and waits waitUntilFall seconds while
 * its shadow grows and fades in. It then descends at dropSpeed until it reaches ground height,
 * snaps to it and explodes. SetHandler registers the rock with a FallingRocksQuestHandler, and
 * OnDestroy removes it again.
 */
using UnityEngine;

public class FallingRock : EpicBomb {
	
	public float startHeight = 2f;
	
	// The time before we start dropping, 0 means instantly
	public float waitUntilFall = 3f;
	
	public float maxShadowAlpha = 0.18f;
	public float minShadowAlpha;
	
	// The time before max alpha gets reached, 0 means no fade in.
	public float shadowFadeInTime = 1f;
	
	public float minShadowSize = 0.2f;
	public float maxShadowSize = 0.5f;
	
	FallingRocksQuestHandler myHandler;
	
	float timeElapsed;
	bool wasDropping = false;
	ShadowPlane shadowPlane;
	
	public void SetHandler(FallingRocksQuestHandler handler)
	{
		myHandler = handler;
		myHandler.Add(this);
	}
	
	/// <summary>
	/// Assumes SetHandler was called before the rock is destroyed.
	/// </summary>
	void OnDestroy()
	{
		myHandler.Remove(this);
	}
	
	protected override void OnStart () {
		base.OnStart();
		wasDropping = true;
		
		SetHittable(false);
		SetHeight(startHeight);
		
		shadowPlane = transform.FindComponent<ShadowPlane>();
		if(waitUntilFall > 0 && shadowFadeInTime > 0)
			shadowPlane.SetAlpha(minShadowAlpha);
	}

	void AdjustHeight(float amount)
	{
		Vector3 pos = transform.position;
		pos.y += amount;
		transform.position = pos;
	}
	
	void SetHeight(float y)
	{
		Vector3 pos = transform.position;
		pos.y = y;
		transform.position = pos;
	}
	
	void Update () {
		timeElapsed += Time.deltaTime;
		
		if(timeElapsed > waitUntilFall) {
			if(transform.position.y > EpicData.epicInstance.groundHeight) {
				AdjustHeight(Time.deltaTime * dropSpeed * -1);
			}
			else if (wasDropping) {
				wasDropping = false;
	            SetHeight(EpicData.epicInstance.groundHeight);
				Explode();
			}
		}
		else if(waitUntilFall > 0) {
			// Example: waitUntilFall 3 at 1.5 seconds gives a scale of 0.35. Lerp clamps, so the
			// alpha holds at its maximum once shadowFadeInTime has passed.
			shadowPlane.SetScale(Mathf.Lerp(minShadowSize, maxShadowSize, timeElapsed/waitUntilFall));
			
			if(shadowFadeInTime > 0) {
				shadowPlane.SetAlpha(Mathf.Lerp(minShadowAlpha, maxShadowAlpha, timeElapsed/shadowFadeInTime));
			}
		}
	}	
}
