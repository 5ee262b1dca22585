/*
 * Quest handler that completes once every EpicRock found at start is gone or down to zero
 * hitpoints. Rocks are gathered once in OnStart, so rocks spawned later are not counted, and the
 * completed flag keeps QuestCompleted from firing twice.
 */
using UnityEngine;

public class BlockedQuestHandler : EpicQuestHandler
{
	private EpicRock[] rocks;
	private bool completed;

	protected override void OnStart ()
	{
		rocks = (EpicRock[])GameObject.FindObjectsOfType(typeof(EpicRock));
		completed = false;
	}
	
	public override void OnUpdate ()
	{
		if(completed)
		{
			return;	
		}
		
		bool redyToFinish = true;
		
		foreach(EpicRock rock in rocks)
		{
			// The null check covers rocks already destroyed, which Unity objects report as null.
			if(rock != null && rock.hitpoints > 0)
			{
				redyToFinish = false;
				break;
			}
		}
		
		if(redyToFinish)
		{
			completed = true;
			EpicData.epicInstance.QuestCompleted(null);
		}
	}
	
	protected override void OnQuestCompleted ()
	{
	}
	
	public override void OnCharacterEnteredTriggerTile (GameCharacter character, TriggerTile tile)
	{
	}
}
