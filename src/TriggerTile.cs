/*
 * Passes every GameCharacter that enters this tile to the current quest handler, after the base
 * SpecialTile handling has run.
 */
using UnityEngine;

public class TriggerTile : SpecialTile
{
	public override void EntityEntered (Entity entity)
	{
		base.EntityEntered(entity);

		GameCharacter character = entity as GameCharacter;
		
		if(character != null)
		{	
			EpicQuestHandler handler = EpicData.epicInstance.GetQuestHandler();
			if(handler != null)
			{
				handler.OnCharacterEnteredTriggerTile(character, this);
			}
		}
	}
}
