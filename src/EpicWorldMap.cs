/*
 * Singleton asset loaded lazily from Resources under "EpicWorldMap", holding per-area key counts,
 * area x coordinates and the map's adventures. The chest arrays are private and unserialized, so
 * they hold only what code assigns at runtime.
 */
using UnityEngine;

public class EpicWorldMap : ScriptableObject
{
	private AdventureInfo[] _goldChest;

	private AdventureInfo[] _silverChest;

	public int[] keysPerArea;

	public float[] areaXCoordinates;

	public AdventureInfo[] mapAdventures;

	private static EpicWorldMap _instance;

	public static EpicWorldMap instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (EpicWorldMap)Resources.Load("EpicWorldMap");
			}
			return _instance;
		}
	}

	public AdventureInfo[] goldChest
	{
		get
		{
			return _goldChest;
		}
		set
		{
			_goldChest = value;
		}
	}

	public AdventureInfo[] silverChest
	{
		get
		{
			return _silverChest;
		}
		set
		{
			_silverChest = value;
		}
	}

	public static void SetArea(AdventureInfo info, float scale)
	{
	}
}
