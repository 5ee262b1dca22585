/*
 * Holds the state of the current run in a lazily created singleton ScriptableObject; Reset
 * destroys it so that the next access builds a fresh one. On enable it picks the current adventure
 * from the debugger's chosen name or from the throne room save. Location text is resolved by
 * matching the current adventure's name against the world map's adventures.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurrentGameData : ScriptableObject
{
    private static CurrentGameData _instance;

    public bool playerKilled;
    public bool enemiesKilledInPreviousLevel;

    public bool hasAdventured = false;

    public EpicQuest previousQuest;

    private List<string> unlockedTerrains = null;
    public string lastVisitedLocation;

    public bool adventureCompletedForTheFirstTime;

    /// <summary>
    /// After this, the next read of instance creates a new object, whose OnEnable loads the current
    /// adventure again.
    /// </summary>
    public static void Reset()
    {
        Destroy(_instance);
        _instance = null;
    }

    public string locationName
    {
        get
        {
            // Returns the literal text Null when no map entry matches the current adventure's
            // name.
            foreach (AdventureInfo info in EpicWorldMap.instance.mapAdventures)
            {
                if (info.adventureName == currentAdventure.name)
                {
                    return Strings.Get(info.locationName);
                }
            }

            return "Null";
        }
    }

    public string locationCompletionText
    {
        get
        {
            // Puts the resolved location name in place of the $locationName token in the localized
            // template.
            return Strings.Get("location_completed").Replace("$locationName", locationName);
        }
    }

    public static CurrentGameData instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ScriptableObject.CreateInstance<CurrentGameData>();
            }

            return _instance;
        }
    }

    public bool adventureCompleted;

    public NextLocation nextLocation;

    public bool finalBossKilled;

    /// <summary>
    /// Seeds five default terrains on the first call and keeps an existing list.
    /// </summary>
    void CreateTerrainList()
    {
        if (unlockedTerrains == null)
        {
            unlockedTerrains = new List<string>();
            unlockedTerrains.Add("forest");
            unlockedTerrains.Add("desert");
            unlockedTerrains.Add("bridge");
            unlockedTerrains.Add("cellar");
            unlockedTerrains.Add("castle");
        }
    }

    /// <summary>
    /// Returns true for every terrain, so Unlock adds nothing.
    /// </summary>
    public bool IsUnlocked(string terrain)
    {
        return true;
    }

    /// <summary>
    /// With 5 rooms, level 5 is the last.
    /// </summary>
    public bool IsLastLevel(int level)
    {
        return level == currentAdventure.rooms;
    }

    public void Unlock(string terrain)
    {
        if (!IsUnlocked(terrain))
        {
            unlockedTerrains.Add(terrain.ToLower());
        }
    }

    private LevelProperties _currentLevelProperties;

    public LevelProperties currentLevelProperties
    {
        get
        {
            return _currentLevelProperties;
        }

        set
        {
            _currentLevelProperties = value;
        }
    }

    public bool skipThroneRoom;

    void OnEnable()
    {
        // In debug mode the debugger's adventure name takes precedence. Otherwise a saved throne
        // room with a non-empty adventure name sets it, and with neither, currentAdventure stays
        // unset.
        if (EpicDebugger.debug && !string.IsNullOrEmpty(EpicDebugger.instance.nextAdventureName))
        {
            currentAdventure = LevelStructure.instance.GetAdventure(EpicDebugger.instance.nextAdventureName.Trim());
        }
        else if (ThroneRoomData.Exists())
        {
            ThroneRoomData data = ThroneRoomData.Load();

            if (!string.IsNullOrEmpty(data.currentAdventure))
            {
                currentAdventure = LevelStructure.instance.GetAdventure(data.currentAdventure);
            }
        }
    }

    public void AdventureEnded()
    {
        currentLevelProperties = null;
    }

    public Adventure currentAdventure
    {
        get
        {
            return _currentAdventure;
        }

        set
        {
            _currentAdventure = value;
        }
    }

    private Adventure _currentAdventure;

    private string _lastEnemyGroup = null;

    public string lastEnemyGroup
    {
        get
        {
            return _lastEnemyGroup;
        }

        set
        {
            _lastEnemyGroup = value;
        }
    }
}
