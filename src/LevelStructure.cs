/*
 * A ScriptableObject asset, loaded from Resources under the name LevelStructure, holds quests,
 * adventures, enemy groups and a table of level definitions keyed by number. CreateLevel builds
 * one SingleLevel for an adventure room in two steps. FindNextQuest first picks a quest that fits
 * the room, then FindEnemyGroup picks a random enemy group whose enemies that quest allows. State
 * in CurrentGameData.instance (previousQuest, lastEnemyGroup, enemiesKilledInPreviousLevel)
 * carries over between calls, so consecutive levels avoid repeats. The levels dictionary is
 * mirrored into two serialized parallel lists: Save writes them and OnEnable rebuilds the
 * dictionary from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class LevelStructure : ScriptableObject {
	/// <summary>
	/// Cached asset; Destroy clears it so the next instance access loads it from Resources again.
	/// </summary>
	private static LevelStructure _instance;

	public List<EpicQuest> quests;
	public List<Adventure> adventures;
	public int[] questDifficulties;

	public List<EnemyGroup> enemyGroups;

	/// <summary>
	/// Parallel to dictionaryValues: entry i here is the key for entry i there; Save writes both
	/// and OnEnable reads both.
	/// </summary>
	[SerializeField]
	private List<int> dictionaryKeys;
	[SerializeField]
	private List<SingleLevel> dictionaryValues;
	
	/// <summary>
	/// Stays null until OnEnable finds saved keys or Create is called; Count, AddLevel and the
	/// other table methods need it set.
	/// </summary>
	private SerializableDictionary<int, SingleLevel> levels;

	public void Destroy() {
		_instance = null;
	}
	
	public static LevelStructure instance {
		get {
			if (_instance == null) {
				_instance = (LevelStructure)Resources.Load("LevelStructure", typeof(LevelStructure));
			}
			return _instance;
		}
	}

	public bool IsCreated() {
		return levels != null;
	}
	
	public static bool Exists() {
		// Loads the asset on every call and does not fill the cached instance.
		return Resources.Load("LevelStructure", typeof(LevelStructure)) != null;
	}

	public Adventure GetAdventure(string name) {
		// Null or empty names return null without scanning; names are compared trimmed, so "
		// Forest" matches "Forest ".
		if (!string.IsNullOrEmpty(name)) {
			foreach (Adventure adventure in adventures) {
				if (adventure.name.Trim() == name.Trim()) {
					return adventure;
				}
			}
		}
		return null;
	}

	public string GetTileSet(Adventure adventure, int level, string disardTileset = null) {
		// With fixed terrains the index is one past the highest waypoint the level strictly
		// exceeds. For waypoints [3, 6]: level 2 gives 0, level 3 gives 0, level 5 gives 1 and
		// level 7 gives 2, so fixedTerrains needs waypointCount + 1 entries.
		if (adventure.hasFixedTerrains) {
			int terrainIndex = 0;
			for (int i = adventure.waypointCount-1; i >= 0; i--) {
				if (level > adventure.waypoints[i]) {
					terrainIndex = i+1;
					break;
				}
			}
			return adventure.fixedTerrains[terrainIndex];
		}
		
		List<string> possibleTerrains = new List<string>();
		// Each tile is lowercased before the comparison, so disardTileset excludes a terrain only
		// when given in lowercase; a null disardTileset excludes nothing.
		foreach (string tile in adventure.terrains) {
			if (tile.ToLower() != disardTileset && CurrentGameData.instance.IsUnlocked(tile)) {
				possibleTerrains.Add(tile);
			}
		}
		
		return possibleTerrains[Random.Range(0, possibleTerrains.Count)];
	}

	public EpicQuest GetQuest(string name) {
		// Exact, case-sensitive match; the first quest with that name wins.
		foreach (EpicQuest quest in quests) {
			if (quest.name == name) {
				return quest;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps rooms reached by this level whose Boss and Waypoint flags both match the request and
	/// which fit the tileset. A Unique quest is skipped right after it was used, and a non-combat
	/// quest only counts when enemies were killed in the previous level.
	/// </summary>
	private EpicQuest FindNextQuest(Adventure adventure, bool boss, bool waypoint, string tileset, int level) {
		List<EpicQuest> availableQuests = new List<EpicQuest>();
		foreach (EpicQuest testQuest in adventure.availableRooms) {
			if (testQuest.minLevel <= level	&& testQuest.HasProperty(QuestProperty.Boss) == boss 
			    && testQuest.CanBeIn(tileset) 
			    && waypoint == testQuest.HasProperty(QuestProperty.Waypoint)) {
				if (!testQuest.HasProperty(QuestProperty.Unique) || CurrentGameData.instance.previousQuest != testQuest) {
					if (testQuest.IsCombatQuest() || CurrentGameData.instance.enemiesKilledInPreviousLevel) {
						availableQuests.Add(testQuest);
					}
				}
			}
		}
		if (availableQuests.Count == 0) {
			Debug.LogError("No available quests");
		}
		return availableQuests[Random.Range(0, availableQuests.Count)];
	}

	public void SetPreviousQuest(EpicQuest quest) {
		CurrentGameData.instance.previousQuest = quest;
	}

	public SingleLevel CreateLevel(Adventure adventure, int number, string tileset) {
		// Only the room whose number equals adventure.rooms is the last one, and it is a boss
		// level only in a boss adventure unless the debugger forces it.
		bool isLastLevel = number == adventure.rooms;
		bool isBossLevel = isLastLevel && adventure.boss;
		if (EpicDebugger.debug && EpicDebugger.instance.ForceBoss) {
			isBossLevel = true;
		}
		DebugView.Set("Boss Level", isBossLevel ? "Yes" : "No");
		
		bool isWaypoint = adventure.IsWaypointLevel(number);

		EpicQuest quest;
		if (EpicDebugger.debug && EpicDebugger.instance.nextLevelQuest != null) {
			quest = EpicDebugger.instance.nextLevelQuest;
		} else {
			quest = FindNextQuest(adventure, isBossLevel, isWaypoint, tileset, number);
		}
		// Recorded before the level is built, so the next FindNextQuest call can exclude a Unique
		// quest.
		CurrentGameData.instance.previousQuest = quest;
		ZenderixDebug.Log(quest.name);
		
		SingleLevel level = new SingleLevel();
		level.boss = isBossLevel;
		level.quest = quest;
		level.tileset = tileset;
		// Takes the larger of the two quest parameters: Rocks Per Phase 3 and Min Rocks 5 give 5.
		level.maxRocks = Mathf.Max((int)quest.GetParameter("Rocks Per Phase"), (int)quest.GetParameter("Min Rocks"));
		level.lastLevel = isLastLevel;

		if (!quest.HasProperty(QuestProperty.NoEnemies)) {
			// The group's boss flag comes from the quest's Boss property, not from isBossLevel.
			EnemyGroup group = FindEnemyGroup(adventure, number, quest, quest.HasProperty(QuestProperty.Boss));

			// The first attempt rejects a repeat of the last group; clearing lastEnemyGroup lets
			// the retry accept it when it is the only fit.
			if (group == null) {
				CurrentGameData.instance.lastEnemyGroup = null;
				group = FindEnemyGroup(adventure, number, quest, quest.HasProperty(QuestProperty.Boss));
			}
			
			if (group == null) {
				Debug.LogError("No enemies found for " + quest.name + " of " + adventure.name);
				ZenderixDebug.PrintLog();
			}
			
			// Stored so the next level's search can avoid this group.
			CurrentGameData.instance.lastEnemyGroup = group.name;
			DebugView.Set("Enemy Group", group.name);
			
			level.enemyGroups.Add(group);

		}
		return level;
	}

	/// <summary>
	/// Returns a one-element array holding a copy resized to enemyCount, or null when no group has
	/// that name.
	/// </summary>
	public EnemyGroup[] GetEnemyGroup(string name, int enemyCount) {
		foreach (EnemyGroup group in enemyGroups) {
			if (group.name == name) {
				EnemyGroup copy = group.Copy(enemyCount);
				return new EnemyGroup[] {copy};
			}
		}
		return null;
	}

	[System.Serializable]
	public class EnemyGroup {
		public string name;
		public List<string> enemies;
		public bool boss;
		public bool canBeSpawnedRandomly = true;

		public override bool Equals(object obj) {
			if (obj is EnemyGroup) {
				EnemyGroup otherObj = (EnemyGroup) obj;
				return otherObj.name == name;
			}
			return false;
		}
		
		public override int GetHashCode() {
			return name.GetHashCode();
		}
		
		/// <summary>
		/// Builds a new enemies list. -1 keeps the original length; longer counts repeat the last
		/// enemy, so [a, b] with 4 gives [a, b, b, b], and 1 gives [a].
		/// </summary>
		public EnemyGroup Copy(int enemyCount) {
			EnemyGroup copied = new EnemyGroup();
			copied.name = name;
			copied.boss = boss;
			copied.enemies = new List<string>();
			copied.canBeSpawnedRandomly = canBeSpawnedRandomly;

			if (enemyCount == -1) {
				enemyCount = enemies.Count;
			}
			
			for (int i=0;i<enemyCount;i++) {
				if (i < enemies.Count) {
					copied.enemies.Add(enemies[i]);
				} else {
					copied.enemies.Add(enemies[enemies.Count-1]);
				}
			}
			
			return copied;
		}
	}
	
	/// <summary>
	/// A group is kept only if it can spawn randomly, matches the boss flag, lies in the
	/// adventure's level range for its name and is not a non-boss repeat of the last group (unless
	/// acceptPrevious). Every one of its enemies must also be listed in quest.availableEnemies.
	/// </summary>
	public EnemyGroup FindEnemyGroup(Adventure adventure, int currentLevel, EpicQuest quest, bool boss, bool acceptPrevious = false) {
		
		List<EnemyGroup> validGroups = new List<EnemyGroup>();

		ZenderixDebug.Log(adventure.name + " groups: " + adventure.enemyGroups.Count);
		foreach (EnemyGroup group in adventure.enemyGroups) {
			ZenderixDebug.Log(group.name + " " + group.canBeSpawnedRandomly);
			
			if (!group.canBeSpawnedRandomly) {
				ZenderixDebug.Log("Can't spawn randomly.");
				continue;
			}
			
			bool valid = true;
			if (group.boss != boss) {
				valid = false;
				ZenderixDebug.Log("Boss mismatch. " + group.boss);
			} else {
				if (!acceptPrevious && !string.IsNullOrEmpty(CurrentGameData.instance.lastEnemyGroup) && group.name == CurrentGameData.instance.lastEnemyGroup && !boss) {
					ZenderixDebug.Log("Same as the previous enemy group.");
					valid = false;
				}

				int minLevel = adventure.GetMinLevel(group.name);
				int maxLevel = adventure.GetMaxLevel(group.name);
				if (currentLevel < minLevel || currentLevel > maxLevel ) {
					ZenderixDebug.Log("Out of level range. (" + currentLevel + " / " + minLevel + " - " + maxLevel + ")");
					valid = false;
				}
				
				// The debug override undoes the repeat and level-range rejections above but not
				// the enemy check that follows.
				if (EpicDebugger.debug && EpicDebugger.instance.nextLevelQuest != null) {
					valid = true;
				}
				
				foreach (string enemy in group.enemies) {
					bool available = false;
					foreach (string availableEnemy in quest.availableEnemies) {
						if (availableEnemy == enemy) {
							available = true;
							break;
						}
					}
					
					if (!available) {
						ZenderixDebug.Log("Enemies not available in the quest");

						valid = false;
						break;
					}
				}

				if (valid) {
					validGroups.Add(group);
				}
			}
		}
		if (validGroups.Count > 0) {
			return validGroups[Random.Range(0, validGroups.Count)];
		}
		return null;
	}
	
	[System.Serializable]
	public class SingleLevel {
		public List<EnemyGroup> enemyGroups;
		public EpicQuest quest;
		public int maxRocks;
		public string tileset;
		public bool lastLevel;
		public bool boss;
		public string specialTileComponent = string.Empty;

		public SingleLevel() {
			enemyGroups = new List<EnemyGroup>();
		}
		
		/// <summary>
		/// Sums probabilities from the last index down to index 1 and returns the first index where
		/// the sum passes the random value. For [0.5, 0.3, 0.2] and 0.4: 0.2 at index 2, then 0.5
		/// at index 1, which returns 1; with 0.6 the loop ends and the last index, 2, is returned.
		/// </summary>
		public int GetRandomTile(float[] tileProbabilities) {
			float rnd = Random.value;
			float sum = 0;
			for (int i=tileProbabilities.Length-1;i>0;i--) {
				sum += tileProbabilities[i];
				if (sum > rnd) {
					return i;
				}
			}
			return tileProbabilities.Length - 1;
		}
	}
	
	private void OnEnable() {
		// Rebuilds only when the dictionary is unset and keys were serialized, pairing keys and
		// values by index.
		if (levels == null && dictionaryKeys != null) {
			levels = new SerializableDictionary<int, SingleLevel>();
			for (int i=0;i<dictionaryKeys.Count;i++) {
				levels.Add(dictionaryKeys[i], dictionaryValues[i]);
			}
		}
	}

	public void Save() {
		// Reuses both lists when present, otherwise allocates new ones, then copies every
		// dictionary entry in key enumeration order.
		if (dictionaryKeys != null && dictionaryValues != null) {
			dictionaryKeys.Clear();
			dictionaryValues.Clear();
		} else {
			dictionaryKeys = new List<int>();
			dictionaryValues = new List<SingleLevel>();
		}
		
		foreach (var key in levels.Keys) {
			dictionaryKeys.Add(key);
			dictionaryValues.Add(levels[key]);
		}
	}

	public Dictionary<int, SingleLevel> GetLevels() {
		return levels;
	}

	public int Count {
		get {
			return levels.Count;
		}
	}

	public void Create() {
		// Replaces the table with an empty one, dropping any entries not yet saved.
		levels = new SerializableDictionary<int, SingleLevel>();
	}

	public void AddLevel(int level) {
		levels.Add(level, new SingleLevel());
	}

	public void ChangeLevel(int from, int to) {
		// Moves the same SingleLevel object to the new key by adding it there before removing the
		// old key.
		levels.Add(to, levels[from]);
		levels.Remove(from);
	}

	public void RemoveLevel(int number) {
		levels.Remove(number);
	}

	public bool HasLevel(int number) {
		return levels.ContainsKey(number);
	}
}
