/*
 * Trap tile for enemies whose name contains Blockold: the first one to enter is stopped and holds
 * the tile until it leaves. All traps share a static list, and filling the last empty trap
 * completes the quest.
 */
using System.Collections.Generic;

public class BlockoldTrap : SpecialTile
{
	private bool taken;
	private static List<BlockoldTrap> traps;
	private Entity myEntity;

	private void Awake ()
	{
		if(traps == null)
		{
			traps = new List<BlockoldTrap>();
		}
		traps.Add(this);
	}

	private void OnDestroy ()
	{
		traps.Remove(this);
	}

	public override void EntityExited (Entity entity, bool destroyed)
	{
		base.EntityExited (entity, destroyed);
		if(myEntity == entity)
		{
			myEntity = null;
			taken = false;
		}
	}

	public override void EntityEntered (Entity entity)
	{
		base.EntityEntered (entity);
		if(taken)
		{
			return;	
		}
		
		EpicEnemy enemy = entity as EpicEnemy;
		if(enemy != null && enemy.name.Contains("Blockold"))
		{
			// Marked taken before the scan so this trap counts as filled; with three traps, two
			// already taken, this entry completes the quest.
			taken = true;
			enemy.Stop(true);
			myEntity = enemy;

			bool allTaken = true;
			foreach(BlockoldTrap trap in traps)
			{
				if(!trap.taken)
				{
					allTaken = false;
					break;
				}
			}
			if(allTaken)
			{
				EpicData.epicInstance.QuestCompleted(null);	
			}
		}
	}
}
