/*
 * Targeting that always returns the EpicBoss found once on awake, or null if none existed then.
 */
using UnityEngine;

public class BossTargeting : BaseTargeting {

	private Entity boss;

	protected override void OnAwake ()
	{
		base.OnAwake ();
		boss = (EpicBoss)GameObject.FindObjectOfType(typeof(EpicBoss));	
	}

	public override Entity GetTarget ()
	{

		return this.boss;
	}
}
