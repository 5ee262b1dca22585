/*
 * Becomes active once acquired. On confirmation it drops one collectible, but only while the
 * player is below full hitpoints.
 */
using UnityEngine;

public class EpicHealthDispenser : EpicTargetableEntity
{
	public override void Acquired (ThroneRoomData data)
	{
		base.Acquired(data);
		gameObject.SetActive(true);
	}

	protected override void Confirmed ()
	{
		GameCharacter player = GameData.instance.GetPlayer();
		if (player.hitpoints < player.maxHitpoints)
		{
			StartCoroutine(GetComponent<ExplodeItems>().SpawnCollectibles(1, false));
		}
	}
}
