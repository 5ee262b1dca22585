/*
 * Throne-room character that starts a new adventure when it is hit. On start, if an adventure
 * already exists, it moves to its move-away point, destroys itself and opens the exit; otherwise
 * the exit stays closed. A hit runs RemakeWorld, which shakes the doors, plays an effect,
 * randomizes a new adventure and opens the exit one second later through MoveAway.
 */
using UnityEngine;

public class AdventureStarter : EpicCharacter
{
	public GameObject worldRemakeAnimationPrefab;
	public Transform worldRemakeAnimationRoot;
	public Transform moveAwayTarget;

	protected override void OnStart ()
	{
		base.OnStart ();
		if(CurrentGameData.instance.currentAdventure != null)
		{
			myTransform.position = moveAwayTarget.position;
			Destroy(gameObject);
			Exit.Activate(true, EpicLevelType.ThroneRoom);
		}else
		{
			Exit.Activate(false, EpicLevelType.ThroneRoom);
		}
	}

	protected override void OnUpdate ()
	{
		base.OnUpdate ();

		// While idle it turns to face the main camera; copying its own height into the target
		// keeps it from tilting.
		if(!isMoving)
		{
			Camera camera = Camera.main;
			if(camera != null)
			{
				Vector3 target = camera.transform.position;
				target.y = myTransform.position.y;
				myTransform.LookAt(target);
			}
		}
	}

	protected override bool OnHit (GameCharacter attacker)
	{
		RemakeWorld();
		return base.OnHit(attacker);
	}

	public void RemakeWorld ()
	{
		// Turned off so further hits during the sequence do not start it again; AllDone is the
		// only shown code that turns hits back on.
		SetHittable(false);
		Exit.Activate(false, EpicLevelType.ThroneRoom);
		Exit.PlayAnim("thronedoors_shake");
		Instantiate (worldRemakeAnimationPrefab, worldRemakeAnimationRoot.position, worldRemakeAnimationPrefab.transform.rotation);
		ThroneRoom.instance.RandomizeNewAdventure(1);
		// Invoke calls by name, so the string must match the MoveAway method.
		Invoke("MoveAway", 1f);
	}

	private void AllDone ()
	{
		SetHittable(true);
	}

	private void MoveAway ()
	{
		Exit.Activate(true, EpicLevelType.ThroneRoom);
	}
}
