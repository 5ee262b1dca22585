/*
 * Tracks which map tile its entity stands on each frame, notifying the new tile before the old one
 * on every change, and exits the last tile with stepOut set when destroyed. Lookups are skipped
 * while no map exists or its boundaries have zero width.
 */
using UnityEngine;

public class EpicTileCollider : MonoBehaviour
{
	private Entity myEntity;

	private Tile lastTile;

	private RandomTilemap _map;

	private RandomTilemap map
	{
		get
		{
			if (_map == null)
			{
				_map = RandomTilemap.instance;
			}
			return _map;
		}
	}

	private void Awake()
	{
		myEntity = base.GetComponent<Entity>();
	}

	private void OnDestroy()
	{
		if (lastTile != null)
		{
			lastTile.EntityExitedTile(myEntity, stepOut: true);
		}
	}

	private void Update()
	{
		GameObject characterTile = map != null && map.levelBoundaries.width > 0 ? map.GetCharacterTile(myEntity) : null;
		if (characterTile != null)
		{
			Tile tile = characterTile.GetComponent<Tile>();
			if (tile != lastTile)
			{
				tile.EntityEnteredTile(myEntity);
				if (lastTile != null)
				{
					lastTile.EntityExitedTile(myEntity, stepOut: false);
				}
				lastTile = tile;
			}
		}
	}
}
