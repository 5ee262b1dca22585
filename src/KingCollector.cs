/*
 * Routes pickups to the King. Plain collectibles grant XP, HP and gold, and items go through
 * King.CollectItem, which applies the gear replacement rules.
 */
using UnityEngine;

public class KingCollector : Collector
{
	King myCollector;

	protected override void OnStart()
	{
		base.OnStart();
		myCollector = GetComponent<King>();
	}

	public override void Collect(Collectible collectible)
	{
		myCollector.AwardXP(collectible.experienceReward);
		myCollector.RecoverHP(collectible.hpRecovery);

		DebugView.Add("Level Gold", collectible.gold);
		// Gold is added even when it is zero. The floater and the gold display update only for
		// positive amounts, and the UI must be a GameUI.
		myCollector.AddIntStat("Gold", collectible.gold);

		if(collectible.gold > 0)
		{
			UIBase.instance.ShowFloater(collectible.gold.ToString(), myCollector, "gold");
			(UIBase.instance as GameUI).UpdateGold();
		}
	}

	public override void Collect(EpicItem item)
	{
		myCollector.CollectItem(item);
	}
	public override bool Accept(Collectible collectible)
	{
		// Items and healing are always accepted. Anything else depends on the current room's
		// enableCollection.
		if(collectible.GetComponent<EpicItem>() != null)
		{
			return true;
		}

		if(collectible.hpRecovery > 0)
		{
			return true;
		}

		return EpicLevel.currentRoom.enableCollection;
	}
}
