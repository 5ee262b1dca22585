/*
 * Holds the editable settings of one adventure: its room pool, waypoint levels, terrain list,
 * chest and boss flags, and a level range for each enemy group. Duplicate builds a copy with new
 * lists and arrays, so edits to the copy's containers leave the original alone. GetGroup creates a
 * missing level range on demand, so the four Get/Set level methods never work on a null group.
 * HasAvailableTerrains checks the terrain list against the shared unlocked state, and
 * IsWaypointLevel checks a level against the stored waypoints.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable] 
public class Adventure
{
	public string name;
	public List<EpicQuest> availableRooms;
	/// <summary>
	/// Sets how many leading entries of waypoints IsWaypointLevel scans, so it must not exceed
	/// waypoints.Length.
	/// </summary>
	public int waypointCount = 1;
	public int[] waypoints;
	public List<EnemyGroupLevels> enemyGroupLevels;
	public int level;
	public bool boss;
	public string chestEnemyPostFix = string.Empty;

	public List<string> terrains;
	public int rooms;

	public bool useAlternateEndRoom;

	public bool hasFixedTerrains;
	public string[] fixedTerrains;

	public string achievementID = string.Empty;

	public ChestType chestType;

	public bool endBoss;

	public Adventure(string name)
	{
		this.name = name;
		availableRooms = new List<EpicQuest>();
		_enemyGroups = new List<global::LevelStructure.EnemyGroup>();
		terrains = new List<string>();
	}

	public Adventure Duplicate ()
	{
		// Needs non-null waypoints and enemyGroupLevels, since their Length and contents are read
		// directly below.
		Adventure adventure = new Adventure(name + " Copy");
		adventure.waypointCount = waypointCount;
		adventure.level = level;				
		adventure.chestEnemyPostFix = chestEnemyPostFix;
		adventure.chestType = chestType;
		adventure.boss = boss;
		adventure.rooms = rooms;
				
		adventure.waypoints = new int[waypoints.Length];
		// The list is new but holds the same EpicQuest references as the original.
		adventure.availableRooms = new List<EpicQuest>(availableRooms);	
		
		
		// A fresh array plus a copy means changing a waypoint on the copy leaves the original's
		// array untouched.
		System.Array.Copy(waypoints, adventure.waypoints, waypoints.Length);
		adventure.enemyGroupLevels = new List<EnemyGroupLevels>();
		foreach(EnemyGroupLevels group in enemyGroupLevels)
		{
			// Each range is duplicated so that changing min or max on the copy does not change the
			// original.
			adventure.enemyGroupLevels.Add(group.Duplicate());	
		}
		
		adventure._enemyGroups = new List<LevelStructure.EnemyGroup>(_enemyGroups);
		adventure.terrains = new List<string>(terrains);
		return adventure;
	}
	
	
	public List<LevelStructure.EnemyGroup> enemyGroups
	{
		get { return _enemyGroups; }	
	}
	
	public bool HasAvailableTerrains()
	{
		int count = 0;
		// Returns true once at least one terrain is unlocked; an empty list gives false.
		foreach(string t in terrains)
		{
			if(CurrentGameData.instance.IsUnlocked(t))
			{
				count ++;	
			}
		}
		return count > 0;
	}

	/// <summary>
	/// Only the first waypointCount entries count: with waypointCount 2 and waypoints {3, 7, 9},
	/// level 9 returns false.
	/// </summary>
	public bool IsWaypointLevel(int level)
	{
		if(waypointCount == 0)
		{
			return false;	
		}
		
		for(int i = 0; i < waypointCount; i++)
		{
			if(waypoints[i] == level)
			{
				return true;	
			}
		}
		return false;
	}

	public List<LevelStructure.EnemyGroup> _enemyGroups;

	/// <summary>
	/// Matches on the exact name, and an unknown name gets a new range stored and returned, so even
	/// GetMinLevel adds an entry; for example, with rooms 5 a new group gets range 1 to 5.
	/// </summary>
	public EnemyGroupLevels GetGroup(string groupName)
	{
		// Recreates the list if it is null, which lets lookups work on an object whose list was
		// never set.
		if(enemyGroupLevels == null)
		{
			enemyGroupLevels = new List<EnemyGroupLevels>();
		}
		foreach(EnemyGroupLevels group in enemyGroupLevels)
		{
			if(group.groupName == groupName)
			{
				return group;
			}
		}
		EnemyGroupLevels newGroup = new EnemyGroupLevels();
		newGroup.groupName = groupName;
		newGroup.minLevel = 1;
		newGroup.maxLevel = rooms;
		enemyGroupLevels.Add(newGroup);
		return newGroup;
	}
	
	public int GetMinLevel(string groupName)
	{
		EnemyGroupLevels group = GetGroup(groupName);
		return group.minLevel;
	}
	
	public int GetMaxLevel(string groupName)
	{
		EnemyGroupLevels group = GetGroup(groupName);
		return group.maxLevel;
	}
	
	public void SetMinLevel(string groupName, int value)
	{
		EnemyGroupLevels group = GetGroup(groupName);
		group.minLevel = value ;
	}
	
	public void SetMaxLevel(string groupName, int value)
	{
		EnemyGroupLevels group = GetGroup(groupName);
		group.maxLevel = value;
	}

	[System.Serializable]
	public class EnemyGroupLevels
	{
		public string groupName;
		public int minLevel;
		public int maxLevel;
		
		public EnemyGroupLevels ()
		{
			
		}

		public EnemyGroupLevels Duplicate ()
		{
			return new EnemyGroupLevels()
			{
				groupName = this.groupName,
				minLevel = this.minLevel,
				maxLevel = this.maxLevel,
			};
		}
	}

}
