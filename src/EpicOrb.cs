/*
 * Becomes active once acquired; confirmation has no effect.
 */
using UnityEngine;
public class EpicOrb : EpicTargetableEntity
{
	protected override void Confirmed ()
	{
	}

	public override void Acquired (ThroneRoomData data)
	{
		base.Acquired(data);
		gameObject.SetActive(true);
	}
}
