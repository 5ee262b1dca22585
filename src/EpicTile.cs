/*
 * Stores a tile's grid location as a Point for other code to read.
 */
using UnityEngine;

public class EpicTile : MonoBehaviour
{
	public Point location;
}
