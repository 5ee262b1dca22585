/*
 * Empty hooks that Tile calls when an entity enters or leaves, for subclasses to override.
 */
using UnityEngine;

public class SpecialTile : MonoBehaviour
{
	public virtual void EntityEntered(Entity entity)
	{
	}

	public virtual void EntityExited(Entity entity, bool destroyed)
	{
	}
}
