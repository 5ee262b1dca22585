/*
 * Quest definition asset holding map size, enemy settings, property flags and named parameters.
 * The tile map is a two-dimensional array at runtime and a flat serialized array in storage, and
 * SerializeMap and DeserializeMap copy between the two; Create must size the flat array first.
 * Start builds the quest handler from its type name, and QuestCompleted and OnUpdate forward to
 * the handler when one exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EpicQuest : ScriptableObject
{
	public int width = 4;
	public int height = 3;
	public bool alwaysFreeEnemySpawns;
	public int minEnemies;
	public int maxEnemies;
	public string[] availableEnemies;
	[SerializeField]
	TileProperty[] mapArray;
	public TileProperty[,] map;
	public QuestGoal goal;
	public string specialTile;
	public QuestProperty[] properties;
	public int minPhaseProgress;
	public int minLevel;
	public string questHandlerName;
	EpicQuestHandler questHandler;
	public List<string> parameterNames;
	public List<float> parameters;

	public void CopyValuesFrom(EpicQuest other)
	{
		// Appends rather than replaces, so both lists must keep the same length for GetParameter
		// to pair names with values.
		parameters.AddRange(other.parameters);
		parameterNames.AddRange(other.parameterNames);
	}
	
	public List<string> excludeFromTilesets;
	

	
	public EpicLevelType levelType
	{
		get {
			EpicLevelType type = EpicLevelType.Normal;
			// Boss takes priority over Waypoint, and Waypoint over Gate; with none of them the
			// level is Normal.
			if (HasProperty(QuestProperty.Boss))
			{
				type = EpicLevelType.Boss;
			}
			else if (HasProperty(QuestProperty.Waypoint))
			{
				type = EpicLevelType.Waypoint;
			}
			else if (HasProperty(QuestProperty.Gate))
			{
				type = EpicLevelType.Gate;
			}
			return type;
		}
	}

	public EpicQuestHandler GetQuestHandler ()
	{
		return questHandler;
	}

	public float GetParameter (string name)
	{
		// The first matching name wins, and an unknown name yields 0.
		for (int n = 0; n < parameterNames.Count; n++)
		{
			if (parameterNames[n] == name)
			{
				return parameters[n];
			}
		}
		return 0;
	}
	
	public bool CanBeIn (string tileset)
	{
		if (excludeFromTilesets == null)
		{
			return true;
		}
		foreach (string excluded in excludeFromTilesets)
		{
			// The comparison ignores case, so "Forest" is excluded by "forest".
			if (tileset.ToLower() == excluded.ToLower())
			{
				return false;
			}
		}
		return true;
	}


	public void SetQuestHandler (string name)
	{
		// The handler type is chosen by its class name.
		questHandler = ScriptableObject.CreateInstance(name) as EpicQuestHandler;
		questHandler.Create(this);
	}

	public void RemoveQuestHandler ()
	{
		questHandler = null;
	}

	public void Start()
	{
		if (!string.IsNullOrEmpty(questHandlerName))
		{
			SetQuestHandler(questHandlerName);
		}
	}
	
	public void SerializeMap ()
	{
		for (int x = 0; x < width; x ++)
		{
			for (int y = 0; y < height; y ++)
			{
				// Row-major layout: with width 4, tile (1,2) is stored at 2 × 4 + 1 = 9.
				mapArray[y * width + x] = map[x,y];
			}
		}
	}
	
	public void DeserializeMap ()
	{
		// An existing map is reused, so it keeps the dimensions it was created with.
		if (map == null)
		{
			map = new TileProperty[width, height];
		}
		for (int x = 0; x < width; x ++)
		{
			for (int y = 0; y < height; y ++)
			{
				map[x,y] = mapArray[y * width + x];
			}
		}
	}
	
	public bool IsCombatQuest ()
	{
		// Boss, Gate and Waypoint quests count as combat even with NoEnemies; otherwise NoEnemies
		// or SpawningEnemies rules combat out.
		if (HasProperty(QuestProperty.Boss) || HasProperty(QuestProperty.Gate) || HasProperty(QuestProperty.Waypoint))
		{
			return true;
		}
		if (HasProperty(QuestProperty.NoEnemies) || HasProperty(QuestProperty.SpawningEnemies))
		{
			return false;
		}
		return true;
	}
	
	public bool HasProperty (QuestProperty property)
	{
		if (properties == null)
		{
			return false;
		}
		foreach (QuestProperty p in properties)
		{
			if (p == property)
			{
				return true;
			}
		}
		return false;
	}
	
	public void AddProperty (QuestProperty property)
	{
		// A property that is already present is not added a second time.
		if (HasProperty(property))
		{
			return;
		}
		QuestProperty[] temp;
		if (properties == null)
		{
			temp = new QuestProperty[1];
		}
		else
		{
			temp = new QuestProperty[properties.Length + 1];
			Array.Copy(properties, temp, properties.Length);
		}
		temp[temp.Length - 1] = property;
		properties = temp;
	}
	
	public void RemoveProperty (QuestProperty property)
	{
		if (!HasProperty(property))
		{
			return;
		}
		QuestProperty[] temp = new QuestProperty[properties.Length - 1];
		int n = 0;
		foreach (QuestProperty p in properties)
		{
			if (p != property)
			{
				temp[n++] = p;
			}
		}
		properties = temp;
	}
	
	public static string[] GetQuestNames (List<EpicQuest> list, bool addEmptyInBeginning = false)
	{
		string[] names;
		if (addEmptyInBeginning)
		{
			// With the leading "None" entry the array gains one slot and list items shift by one:
			// list [a, b] gives ["None", a, b].
			names = new string[list.Count + 1];
		}
		else
		{
			names = new string[list.Count];
		}
		if (addEmptyInBeginning)
		{
			names[0] = "None";
		}
		for (int n = addEmptyInBeginning ? 1 : 0; n < names.Length; n++)
		{
			int d = 0;
			if (addEmptyInBeginning)
			{
				d = -1;
			}
			if (list[n + d] == null)
			{
				// Null list entries appear as "Null".
				names[n] = "Null";
			}
			else
			{
				names[n] = list[n + d].name;
			}
		}
		return names;
	}
	
	public void QuestCompleted ()
	{
		if (questHandler != null)
		{
			questHandler.QuestCompleted();
		}
	}
	
	public void Create ()
	{
		mapArray = new TileProperty[width * height];
	}

	public void OnUpdate ()
	{
		if (questHandler != null)
		{
			questHandler.OnUpdate();
		}
	}

	public bool CanSpawnEnemies ()
	{
		// NoEnemies blocks spawning unless SpawnOnTreasureOpened is also set.
		if (HasProperty(QuestProperty.NoEnemies) && !HasProperty(QuestProperty.SpawnOnTreasureOpened))
		{
			return false;
		}
		return true;
	}

}
