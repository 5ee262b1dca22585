/*
 * Enumerations shared by the quest, tile, level and chest code; they hold no logic. Some members
 * are aliases that share an earlier member's underlying value.
 */
using UnityEngine;

public enum QuestProperty
{
	NoEnemies,
	RespawnEnemies,
	SpawnOnTreasureOpened,
	AlwaysOpen,
	Unique,
	NoBlockedTiles,
	SpawningEnemies,
	Waypoint,
	AlwaysStart,
	Boss,
	NoBreakables,
	Gate
}

public enum SteeringMode
{
	Seek,
	Flee,
	FleeUnderGaze,
	Escape
}

[System.Serializable]
public enum TileProperty
{
	Normal,
	EnemySpawn,
	AlwaysBlocked,
	AlwaysFree,
	TreasureSpawn,
	VillagerSpawn,
	FlagSpawn,
	Trigger,
	BombBoxSpawn,
	Rock,
	RockOrBlocked,
	BossSpawn,
	RandomSpecial,
	/// <summary>
	/// None has the same value 0 as Normal, so code cannot tell the two apart.
	/// </summary>
	None = Normal
}

public enum MainQuestEndState
{
	Victory,
	Failure,
	Forfeit
}

public enum QuestGoal
{
	DefeatEnemies,
	CaptureTheFlag,
	ReachTile,
	GetTreasure,
	DefeatBoss,
	Custom,
	DefeatXEnemies
}

public enum NextLocation
{
	ThroneRoom,
	Waypoint,
	WorldMap,
	SavedLevel,
	NextLevel,
	GameEnding,
	/// <summary>
	/// Exit, NotSet and SpawnablePrevious reuse earlier values, so a switch cannot list both an
	/// alias and its target as separate cases.
	/// </summary>
	Exit = WorldMap,
	NotSet = ThroneRoom,
	SpawnablePrevious = Waypoint
}

public enum EpicLevelType
{
	Normal,
	Waypoint,
	Boss,
	ThroneRoom,
	Gate
}

public enum ChestType
{
	Random,
	Silver,
	Golden,
	/// <summary>
	/// Normal equals Random, so a chest requested as Normal is treated as Random.
	/// </summary>
	Normal = Random
}

public enum AdventureType
{
	SilverChest,
	GoldChest,
	Normal,
	Boss,
	EndBoss,
	Gate
}

