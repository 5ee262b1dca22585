/*
 * Grid cell that records the entity on it and passes enter and exit events to a SpecialTile
 * component on the same object.
 */
using UnityEngine;

public class Tile : MonoBehaviour
{
	public bool walkable = true;
	public Entity entityOnTile;

	public void EntityEnteredTile(Entity entity)
	{
		entityOnTile = entity;
		SpecialTile special = GetComponent<SpecialTile>();
		if(special != null)
		{
			special.EntityEntered(entity);
		}
	}

	public void EntityExitedTile(Entity entity, bool stepOut)
	{
		// Cleared only when the leaving entity is the one recorded, so another entity's exit
		// doesn't erase it.
		if(entityOnTile == entity)
		{
			entityOnTile = null;
		}
		SpecialTile special = GetComponent<SpecialTile>();
		if(special != null)
		{
			special.EntityExited(entity, stepOut);
		}
	}
}
