/*
 * Quest handler that completes when a character carrying a flag, a weapon with tier -1, steps on a
 * trigger tile. The flag is removed from the inventory, placed on the tile under the tilemap with
 * its default rotation, shown again, and the quest is reported complete.
 */
using UnityEngine;

public class CaptureTheFlagHandler : EpicQuestHandler
{
	protected override void OnStart ()
	{
	}
	
	public override void OnUpdate ()
	{
	}
	
	protected override void OnQuestCompleted ()
	{
	}
	
	public override void OnCharacterEnteredTriggerTile (GameCharacter character, TriggerTile tile)
	{
		base.OnCharacterEnteredTriggerTile (character, tile);
		
		EpicItem weapon = character.GetWeapon() as EpicItem;
		
		if(weapon != null && weapon.tier == -1) // it's a flag!
		{
			character.GetComponent<Inventory>().Remove(weapon);
			weapon.transform.parent = RandomTilemap.instance.transform;
			weapon.transform.position = tile.transform.position;
			weapon.transform.rotation = Quaternion.Euler(weapon.defaultRotation);
			weapon.gameObject.SetActive(true);
			EpicData.epicInstance.QuestCompleted(null);
		}
	}
}
