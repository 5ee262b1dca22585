/*
 * Extends GameData with level transitions, treasure and explosion-force values, and quest state
 * for a side-scrolling adventure. Level changes run as coroutines started on UIBase.instance.
 * AdvanceToNextLevel picks the next tileset from saved level properties, throne-room waypoint data
 * or the level structure, creates the level prefab off to the side, and slides it into place with
 * ScrollLevel before starting the tilemap and enemies. RestartGame saves, logs and clears
 * adventure state, then ReturnToThroneRoom scrolls the old level out, shows ending, death or trial
 * screens and reloads the scene. Treasure, enemy-removal and all-enemies-killed events check
 * currentQuest's goal and call QuestCompleted, which records castle completion, achievements and
 * the saved level flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Rand = UnityEngine.Random;

public class EpicData : GameData
{
    public float decaySpeed = 1f;
    public float waitBeforeDecay = 1f;
    public float decayDistance = 1f;

    public float collectibleSuctionSpeed = 3f;
    public float collectibleSuctionMaxHeight = 3f;
    public Vector3 collectibleRotation = new Vector3(180f, 0f, 0f);

    public AudioClip endFanfare;
    /// <summary>
    /// ScrollLevel adds Time.deltaTime * scrollSpeed to its progress each frame, so a slide lasts
    /// about 1 / scrollSpeed seconds; at 2 that is about half a second.
    /// </summary>
    public float scrollSpeed = 2f;

    public string[] chestTypes = new string[]{ "random", "treasure", "gear"};
    public int baseTreasureAmount = 9;
    public float treasureMultiplier = 0.1f;
    public float casualTreasureMultiplier = 1.25f;
    /// <summary>
    /// Fraction of the player's max hitpoints returned by GetChestHealthAmount; with 100 max
    /// hitpoints and 0.3 the result is 30.
    /// </summary>
    public float chestHealthAmount = 0.3f;
    /// <summary>
    /// Cached in OnEnabled from the scene objects "Exit Target" and "Enter Target"; levels being
    /// left scroll toward exitTarget, or toward enterTarget when going left, and the throne room
    /// starts at exitTarget before sliding in.
    /// </summary>
    private Vector3 exitTarget;
    private Vector3 enterTarget;
    /// <summary>
    /// Value returned by throneRoomProgress.
    /// </summary>
    public float debugProgress = 0f;

    /// <summary>
    /// Static, so it keeps its value across the scene reload that ends ReturnToThroneRoom;
    /// returnedFromQuest reads any nonzero value as true.
    /// </summary>
    public static int goldSpared = 0;
    public static EpicData epicInstance
    {
        get
        {
            // Casts the shared GameData instance, so this only works when that instance is an
            // EpicData.
            return (EpicData)instance;
        }
    }

	public bool returnedFromQuest 
	{
		get
		{
            return !(goldSpared == 0);
        }
	}

    public AudioClip bossFanfare;
    public AudioClip bossTheme;


    public Vector3 explosionForceMin;
    public Vector3 explosionForceMax;

    public Vector3 chestExplosionForceMin;
    public Vector3 chestExplosionForceMax;

    public Color notInteractableColor;

    // Quests
    private EpicQuest currentQuest;
    /// <summary>
    /// Set by QuestCompleted and by SetCurrentQuest's argument, and cleared again by Ambush; while
    /// true, OnUpdate stops forwarding updates to the quest and QuestCompleted returns early.
    /// </summary>
    private bool questCompleted = false;



    public float throneRoomProgress
    {
        get
        {
            return debugProgress;
        }
    }

    public string[] rewardsWithSizes = new string[] { "collectible_treasure" };

    public NumberStringPair[] collectibleSizes;

    public bool newGame
    {
        get
        {
            // True only when the player has never adventured and no saved level properties exist
            // to resume from.
            return !epicInstance.hasAdventured && !LevelProperties.Exists();
        }
    }

    /// <summary>
    /// Damage is a fraction of the target's max hitpoints, rounded up, with a separate fraction in
    /// casual mode; for 50 max hitpoints and 0.15 the result is 7.5, which becomes 8, so any
    /// positive fraction deals at least 1.
    /// </summary>
    public static void EnvironmentalDamage(GameCharacter target, float proportionalDamage, float casualProportionalDamage)
    {
        // Casual player damage
        int damage = Mathf.CeilToInt(target.maxHitpoints * (EpicSettings.casual ? casualProportionalDamage : proportionalDamage));
        target.ReduceHP(damage);
    }

    /// <summary>
    /// Returns the full width of the level's frame renderer, scaled by how much wider the window is
    /// than 4:3. For a 16:9 window the ratio is about 1.333, so extents.x of 5 gives 10 * 1.333,
    /// about 13.3. A null level gives 0.
    /// </summary>
    float LevelWidth(GameObject level)
    {
        if (level == null)
        {
            return 0f;
        }

        Transform frame = level.transform.FindByName("frame");
        if (frame == null)
        {
            // The throne room is measured by its own mesh when it has no "frame" child.
            frame = level.transform.FindByName("epic_throneroom");
        }

        float targetaspect = 4.0f / 3.0f;
        float windowaspect = (float)Screen.width / (float)Screen.height;

        float ratio = windowaspect / targetaspect;

       return frame.renderer.bounds.extents.x * 2 * ratio;
    }

    public string GetCurrentQuestName()
    {
        if (currentQuest != null)
        {
            return currentQuest.name;
        }

        return "None";
    }
	
	public bool isQuestActive
	{
		get
		{
			// Active means a quest has been set and has not yet been completed or re-opened by
			// Ambush.
			return currentQuest != null && !questCompleted;
		}
	}

    bool displayQuestSelectionDialog
    {
        get
        {
            // AdvanceToNextLevel opens the world map when this is true: either the next location
            // is the world map or the debugger asks to jump to it.
            return CurrentGameData.instance.nextLocation == NextLocation.WorldMap || (EpicDebugger.debug && EpicDebugger.instance.jumpToMap);
        }
    }

	public bool hasAdventured
	{
		get
		{
			return CurrentGameData.instance.hasAdventured;
		}
	}

    /// <summary>
    /// Skips null slots and enemies that are already dead, so calling it twice does not kill anyone
    /// again.
    /// </summary>
    public void KillAllEnemies()
    {
        foreach (GameCharacter enemy in enemies)
        {
            if (enemy != null && !enemy.isDead)
            {
                // Die is called before HitTaken, which then gets zero force and zero amounts.
                enemy.Die(false);
                enemy.HitTaken(Vector3.zero, 0f, 0f, 0f, false);
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first item with this exact name, or null if none matches.
    /// </summary>
    public EpicItem GetItem(string name)
    {
        foreach (EpicItem item in allItems)
        {
            if (item.name == name)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first item matching both slot and tier, or null.
    /// </summary>
    public EpicItem FindItem(ItemSlot slot, int tier)
    {
        foreach (EpicItem item in allItems)
        {
            if (item.slot == slot && item.tier == tier)
            {
                return item;
            }
        }

        return null;
    }

    public int GetTreasureAmount()
    {
        // Returns 0 instead of throwing when any of the adventure state it needs is missing, such
        // as outside an adventure.
        if (CurrentGameData.instance == null || CurrentGameData.instance.currentAdventure == null || CurrentGameData.instance.currentLevelProperties == null)
        {
            return 0;
        }

        // The effective level is the adventure's base level plus the level number within it; an
        // adventure at level 5 on its third level gives 8.
        int level = CurrentGameData.instance.currentAdventure.level + CurrentGameData.instance.currentLevelProperties.levelNumber;
        return GetTreasureAmount(level);
    }

    public int GetTreasureAmount(int level)
    {
        // The player must be a King; its own treasure multiplier scales the result.
        float multiplier = ((King)GetPlayer()).treasureMultiplier;

        DebugView.Set("Multiplier", multiplier.ToString());
        // Example: level 10 with base 9 and multiplier 0.1 gives 9 + round(1.0) = 10; with a King
        // multiplier of 1 and casual 1.25 this is 12.5, which Mathf.RoundToInt rounds to the even
        // 12.
        int treasure = Mathf.RoundToInt((baseTreasureAmount + Mathf.RoundToInt(level * treasureMultiplier)) * multiplier * (EpicSettings.casual ? casualTreasureMultiplier : 1f));
        DebugView.Set("Treasure", treasure.ToString());
        return treasure;
    }

    public void ReplaceTexturesWithCompressed()
    {
    }

    protected override void OnEnabled()
    {
		if (Application.isPlaying)
		{
			// Characters pass through collectibles, and collectibles pass through each other, so
			// spilled loot doesn't block or stack on anything.
			Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Characters"), LayerMask.NameToLayer("Collectibles"));
			Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Collectibles"), LayerMask.NameToLayer("Collectibles"));
		}

		if (Application.isPlaying)
		{
			// Both target objects must be present and active in the scene, because GameObject.Find
			// only finds active objects and a missing one would throw here.
			exitTarget = GameObject.Find("Exit Target").transform.position;
			enterTarget = GameObject.Find("Enter Target").transform.position;
		}
    }

    /// <summary>
    /// Returns the first custom force entry whose name equals the given name; a null name or a
    /// missing table gives null.
    /// </summary>
    public EpicData.ObjectForcePair GetPairFor(string name)
    {
        if (name == null || customForces == null)
        {
            return null;
        }

        foreach (ObjectForcePair pair in customForces)
        {
            if (pair.name == name)
            {
                return pair;
            }
        }

        return null;
    }

    /// <summary>
    /// Force source priority: a named per-item override, then the chest range, then the default
    /// range. Each axis is drawn on its own from its min and max, so the result lies anywhere
    /// inside that box.
    /// </summary>
    public Vector3 GetExplosionForce(bool isChest = false, string itemName = null)
    {
        Vector3 min, max;

        ObjectForcePair match = GetPairFor(itemName);
        if (match != null)
        {
            min = match.minForce;
            max = match.maxForce;
        }
        else if (isChest)
        {
            min = chestExplosionForceMin;
            max = chestExplosionForceMax;
        }
        else
        {
            min = explosionForceMin;
            max = explosionForceMax;
        }

        
        float x = Rand.Range(min.x, max.x);
        float y = Rand.Range(min.y, max.y);
        float z = Rand.Range(min.z, max.z);

        return new Vector3(x, y, z);

    }

    public void ChangeLevel(GameObject prev, Transform player, bool increaseLevelCount, bool loadedLevel = false)
    {
        // The coroutine runs on the UI object, so it only advances while that object exists.
        UIBase.instance.StartCoroutine(AdvanceToNextLevel(prev, player, increaseLevelCount, loadedLevel));
    }

    public string GetRandomChest(ChestType type)
    {
        // Builds a Resources path from the chest type in lower case, for example ChestType.Golden
        // gives "Prefabs/Objects/epic_chest_golden".
        return "Prefabs/Objects/epic_chest_" + type.ToString().ToLower();
    }

    public int GetChestHealthAmount()
    {
        return Mathf.RoundToInt(GetPlayer().maxHitpoints * chestHealthAmount);
    }


    /// <summary>
    /// Stops the game, saves and reports score unless leaving for the waypoint or a saved level,
    /// clears adventure flags, then hands off to ReturnToThroneRoom, which ends with a scene
    /// reload.
    /// </summary>
    public void RestartGame(GameObject prev, NextLocation nextLocation, bool goLeft, bool resetGame = false)
    {
        GameData.instance.gameRunning = false;
        GameCharacter player = GameData.instance.GetPlayer();

        // Clears the static boss flag so the next scene starts without a boss.
        EpicBoss.exists = false;

        CurrentGameData.instance.previousQuest = null;
        CurrentGameData.instance.lastEnemyGroup = null;
        bool gameCompleted = false;
        
        (UIBase.instance as GameUI).LevelExited();

        // Don't save if you just died or opened the waypoint
        if (nextLocation != NextLocation.Waypoint && nextLocation != NextLocation.SavedLevel)
        {
            if (!resetGame)
            {
                // resetGame skips the King save.
                King.Save(false);
            }

            if (player != null)
            {
                player.gameObject.SetActive(false);
                // Reports the gold stat before the level's saved properties are deleted below.
                SocialWrapper.ReportScore(player.GetStatAsInt("Gold"), "DW_EPIC_GOLDRUN");
            }
            // Removing the saved level properties makes the next AdvanceToNextLevel start from
            // waypoint data instead of resuming this level.
            LevelProperties.Delete();
            // The analytics event and the ending only happen when leaving an adventure that was
            // marked completed; an adventure with an end boss also sets gameCompleted, which is
            // passed on as showEnding.
            if ((nextLocation == NextLocation.Exit || nextLocation == NextLocation.WorldMap) && CurrentGameData.instance.adventureCompleted)
            {
                Dictionary<string, string> parms = new Dictionary<string, string>();
                parms.Add("Adventure", CurrentGameData.instance.currentAdventure.name);
                Analytics.LogEvent("Adventure Ended", false, parms);
                if (CurrentGameData.instance.currentAdventure.endBoss)
                {
                    gameCompleted = true;
                }
            }
        }
    
        // Cleared here, after the check above has read it, so the flag never leaks into the next
        // adventure.
        CurrentGameData.instance.adventureCompleted = false;

        bool skipLevels = false;

		// Finishing a boss quest clears the current adventure; for the adventure named "Key Castle
		// A1" skipLevels is also set and passed on as the last argument of ReturnToThroneRoom.
		if (CurrentGameData.instance.currentAdventure != null && questCompleted && currentQuest.HasProperty(QuestProperty.Boss))
        {
            if (CurrentGameData.instance.currentAdventure.name == "Key Castle A1")
            {

                skipLevels = true;
            }
            CurrentGameData.instance.currentAdventure = null;
        }

        CurrentGameData.instance.nextLocation = nextLocation;
		// Death is shown only when no player exists and permadeath is on.
		UIBase.instance.StartCoroutine(ReturnToThroneRoom(prev, goLeft, gameCompleted, player == null && EpicSettings.permadeath, skipLevels));
	
    }

    /// <summary>
    /// Destroys the live enemies and any earlier removed by OnEnemyRemoved whose objects still
    /// exist.
    /// </summary>
    public void LevelEnded()
    {
        foreach (GameObject enemy in GetEnemiesAsGameObjects())
        {
            Destroy(enemy);
        }

        if (removedEnemies != null)
        {
            foreach (GameCharacter enemy in removedEnemies)
            {
                if (enemy != null)
                {
                    Destroy(enemy.gameObject);
                }
            }
        }
    }

    public override void OnAuthenticateSocialPlatform()
    {
        base.OnAuthenticateSocialPlatform();
    }
    /// <summary>
    /// Buttons are blocked first and one frame is skipped before cleanup starts. The music is
    /// stopped, the old level scrolls out, ending or death or trial screens run in that order, and
    /// then the UI is destroyed, the adventure ended, data saved and the current scene reloaded.
    /// </summary>
    private IEnumerator ReturnToThroneRoom(GameObject prev, bool goLeft, bool showEnding, bool showDeath, bool showDifficultyDialog)
    {
        (UIBase.instance as GameUI).acceptButtons = false;

        yield return null;

        LevelEnded();
        MusicPlayer.Play(null, true, true);
        if (prev != null)
        {
            // goLeft sends the level toward enterTarget instead of exitTarget.
            yield return UIBase.instance.StartCoroutine(ScrollLevel(prev, goLeft ? enterTarget : exitTarget));
        }


        // Only show this if this is the end boss, not the outer gate.
        if (showEnding)
        {
            yield return UIBase.instance.StartCoroutine((UIBase.instance as GameUI).ShowGameEnding());
        }

        if (showDeath)
        {
            yield return UIBase.instance.StartCoroutine((UIBase.instance as GameUI).ShowDeath());
        }
        else if (TrialEnded())
        {
            yield return UIBase.instance.StartCoroutine((UIBase.instance as GameUI).ShowTrialEnd());
        }

        UIBase.Destroy();
        CurrentGameData.instance.AdventureEnded();

        Save();

        // Reloading the current scene rebuilds the throne room from saved data.
        Application.LoadLevel(Application.loadedLevelName);
    }

    public delegate void ThroneRoomEntered();
    public void ReturnedToThroneRoom(GameObject throneRoom, ThroneRoomEntered throneRoomEntered)
    {
        UIBase.instance.StartCoroutine(SlideInThroneRoom(throneRoom, throneRoomEntered));
    }

    /// <summary>
    /// Remembers the throne room's placed position, moves it to exitTarget, waits briefly, then
    /// slides it back to that position before invoking the callback, which may be null.
    /// </summary>
    private IEnumerator SlideInThroneRoom(GameObject throneRoom, ThroneRoomEntered throneRoomEntered)
    {
        Vector3 target = throneRoom.transform.position;
        throneRoom.transform.position = exitTarget;
        yield return new WaitForSeconds(0.1f);
        yield return UIBase.instance.StartCoroutine(ScrollLevel(throneRoom, target));

        if (throneRoomEntered != null)
        {
            throneRoomEntered.Invoke();
        }

    }

    /// <summary>
    /// Set through SetNextAdventureName; null after the map closes means no adventure was picked.
    /// It is also compared with ThroneRoomData.previousAdventure to decide whether to resume at a
    /// waypoint.
    /// </summary>
    private string nextAdventureName;
    private List<string> replacedTextures;

    public void SetNextAdventureName(string next)
    {
        nextAdventureName = next;
    }

    /// <summary>
    /// Hides the player and polls the world map every frame until it closes, then either returns to
    /// the throne room or sets the chosen adventure.
    /// </summary>
    private IEnumerator MapScreen()
    {
        GameUI ui = UIBase.instance as GameUI;
        GetPlayer().gameObject.SetActive(false);
        ui.ShowWorldMap();
        while (ui.WorldMapOpen())
        {
            ui.WorldMapUpdate();
            yield return null;
        }

        if (nextAdventureName == null)
        {
            // No adventure selected, back to throne room
            CurrentGameData.instance.skipThroneRoom = false;
            // No selection: RestartGame runs and starts the return coroutine, and
            // AdvanceToNextLevel stops after this coroutine returns.
            RestartGame(null, NextLocation.ThroneRoom, true, false);
        }
        else
        {
            CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure(nextAdventureName);
            if (EpicDebugControls.deathCount > 0)
            {
                EpicDebugControls.deathCount--;
            }
        }

        // A chosen adventure always starts counting levels from 1.
        Set("Current Level", "1");
        yield return null;
        // The player is shown again only when an adventure was set.
        if (GetPlayer() != null && CurrentGameData.instance.currentAdventure != null)
        {
            GetPlayer().gameObject.SetActive(true);
        }
    }

    private bool TrialEnded()
    {
        // Only trial builds end, and only once the castle named "Key Castle A2" is recorded as
        // completed.
        return EpicSettings.trial && ThroneRoomData.Load().IsCastleCompleted("Key Castle A2");
    }

    /// <summary>
    /// Saves the room, updates the level counter, scrolls the old level out (unless loading a saved
    /// level), may open the world map, picks a tileset, creates and slides in the new level, then
    /// starts the tilemap and enemies and re-enables buttons.
    /// </summary>
    private IEnumerator AdvanceToNextLevel(GameObject prev, Transform player, bool increaseLevelCount, bool loadedLevel = false)
    {
		EpicLevel.currentRoom.Save();

        CurrentGameData.instance.hasAdventured = true;

        (UIBase.instance as GameUI).acceptButtons = false;
        // The stored level counter must parse as an integer, or int.Parse throws.
        int currentLevel = int.Parse(GameData.instance.Get("Current Level"));
        if (increaseLevelCount)
        {
            currentLevel++;
        }

        if (currentLevel == 0)
        {
            Debug.LogError("Current level is 0!");
        }

        if (EpicDebugger.debug && EpicDebugger.instance.nextLevelNumber > 0)
        {
            currentLevel = EpicDebugger.instance.nextLevelNumber;
        }

        DebugView.Set("Level", currentLevel.ToString());
        GameData.instance.Set("Current Level", currentLevel.ToString());

        // Default placement when there is no previous level.
        Vector3 prevPosition = new Vector3(0f, 0.25f, 0f);
        if (prev != null)
        {
            // The player is parented to the old level's Exit so it moves with the level as it
            // scrolls out.
            player.transform.parent = prev.transform.FindChild("Exit");
            player.transform.localPosition = Vector3.zero;
            prevPosition = prev.transform.position;
        }



        // Levels restored from saved data skip cleanup, the scroll-out, end screens and the world
        // map.
        if (!loadedLevel)
        {
            LevelEnded();
            if (prev != null)
            {
                yield return UIBase.instance.StartCoroutine(ScrollLevel(prev, exitTarget));
            }

            if (EpicDebugger.debug && EpicDebugger.instance.showEnding)
            {
                yield return UIBase.instance.StartCoroutine((UIBase.instance as GameUI).ShowGameEnding());
            }

            if (TrialEnded())
            {
                yield return UIBase.instance.StartCoroutine((UIBase.instance as GameUI).ShowTrialEnd());
            }

            if (!EpicDebugger.debug || !EpicDebugger.instance.jumpToLevel)
            {
                if (displayQuestSelectionDialog)
                {
                    yield return UIBase.instance.StartCoroutine(MapScreen());
                    if (nextAdventureName == null)
                    {
                        // Stops here because MapScreen has already called RestartGame.
                        yield break;
                    }
                }
            }
        }

        if (EpicDebugger.debug && EpicDebugger.instance.jumpToLevel && !EpicDebugger.instance.jumpToMap)
        {
            if (!string.IsNullOrEmpty(EpicDebugger.instance.nextAdventureName))
            {
                CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure(EpicDebugger.instance.nextAdventureName);
            }
            else
            {
                CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure("Test Adventure");
            }
        }

        string tileset;
        // With no level properties yet, the tileset comes from a saved level, the waypoint
        // terrain, or a fresh pick for level 1; otherwise the current level's properties decide.
        if (CurrentGameData.instance.currentLevelProperties == null)
        {
            if (LevelProperties.Exists())
            {
                CurrentGameData.instance.currentLevelProperties = LevelProperties.Load();
                tileset = CurrentGameData.instance.currentLevelProperties.levelType;
                CurrentGameData.instance.currentAdventure = CurrentGameData.instance.currentLevelProperties.currentAdventure;
            }
            else
            {
                ThroneRoomData data = ThroneRoomData.Load();
                if (CurrentGameData.instance.nextLocation == NextLocation.Waypoint)
                {
                    tileset = data.waypointTerrain;
                }
                else if (data.previousAdventure != null && data.previousAdventure == nextAdventureName)
                {
                    tileset = data.waypointTerrain;
                    currentLevel = data.GetWaypointLevel();
                    Set("Current Level", currentLevel.ToString());
                    CurrentGameData.instance.nextLocation = NextLocation.Waypoint;
                }
                else
                {
                    // A fresh adventure starts at level 1 and records that level, its tileset and
                    // the adventure as the waypoint.
                    currentLevel = 1;
                    tileset = LevelStructure.instance.GetTileSet(CurrentGameData.instance.currentAdventure, currentLevel, null);
                    data = ThroneRoomData.SaveWaypointLevel(1, tileset, CurrentGameData.instance.currentAdventure);
                    data.previousAdventure = nextAdventureName;
                }
            }

            if (CurrentGameData.instance.currentAdventure.rooms > 1)
            {
                (UIBase.instance as GameUI).CreateJourneyMeter(CurrentGameData.instance.currentAdventure);
            }


        }
        else
        {
            // On the level right after a waypoint (for example level 4 when level 3 is a
            // waypoint), an adventure with several or fixed terrains picks a new tileset and
            // passes the current one to be discarded; otherwise the tileset carries over.
            if (CurrentGameData.instance.currentAdventure.IsWaypointLevel(currentLevel - 1) && (CurrentGameData.instance.currentAdventure.terrains.Count > 1 || CurrentGameData.instance.currentAdventure.hasFixedTerrains))
            {
                string discardTileset = CurrentGameData.instance.currentLevelProperties.levelType;
                tileset = LevelStructure.instance.GetTileSet(CurrentGameData.instance.currentAdventure, currentLevel, discardTileset);
            }
            else
            {
                tileset = CurrentGameData.instance.currentLevelProperties.levelType;
            }
        }

        if (EpicDebugger.debug && !string.IsNullOrEmpty(EpicDebugger.instance.forceTileset))
        {
	        tileset = EpicDebugger.instance.forceTileset;
	    }

        // The new level is placed 2.5 level widths left of the camera; with the camera at x 0 and
        // a width of 13.3 that is about 33 units off, and it later scrolls to prevPosition.
        GameObject next = CreateNewLevel(prevPosition + new Vector3(Camera.main.transform.position.x - LevelWidth(prev) * 2.5f, 0f, 0f), tileset);

        if (loadedLevel)
        {
            RandomTilemap.instance.LoadLevel();
        }

        // The player rides inside the new level at its spawn point while it slides in.
        player.transform.parent = next.transform.FindChild("Spawn Point");
        player.transform.localPosition = Vector3.zero;

        if (prev != null)
        {
            // The old level is destroyed only after the player has been moved off it.
            Destroy(prev);
        }

        if (CurrentGameData.instance.currentAdventure.rooms > 1)
        {
            (UIBase.instance as GameUI).UpdateJourneyMeter(currentLevel);
        }

        yield return new WaitForSeconds(0.1f);

        NewLevelCreated();

        ReplaceTexturesWithCompressed();

        if (EpicSettings.lowEndDevice)
        {
            yield return new WaitForSeconds(1f);
        }

        if (!loadedLevel)
        {
            yield return UIBase.instance.StartCoroutine(ScrollLevel(next, prevPosition));
        }
        else
        {
            // Restored levels snap into place instead of sliding.
            next.transform.position = prevPosition;
        }
        // Unparenting after the slide leaves the player at the spawn point's world position.
        player.transform.parent = null;
		(UIBase.instance as GameUI).NextLevel();
        (UIBase.instance as GameUI).acceptInput = true;		

		// The tilemap starts before enemies are told the level began; false here, while Ambush
		// passes true.
		RandomTilemap.instance.StartLevel();
        if (enemies != null)
	        {
	            foreach (EpicEnemy enemy in enemies)
	            {
	            if (enemy != null)
	            {
		            enemy.OnLevelStarted(false);
	                }
	            }
	        }

        Debug.Log("end advance level");
        (UIBase.instance as GameUI).acceptButtons = true;
    }

    public void NewLevelCreated()
    {
        // Each new room sets the scene's ambient light from its own colour.
        RenderSettings.ambientLight = EpicLevel.currentRoom.ambientColor;
    }

    GameObject CreateNewLevel(Vector3 position, string tileset)
    {
        // The tileset name is lower-cased into the prefab path, so "Desert" loads
        // "Prefabs/Levels/Map-desert".
        GameObject prefab = (GameObject) Resources.Load("Prefabs/Levels/Map-" + tileset.ToLower());
        GameObject level = (GameObject) Instantiate(prefab, position, prefab.transform.rotation);
        return level;
    }

    /// <summary>
    /// Progress is applied before it is increased, so the first frame shows the start position; the
    /// last lerp may fall short of 1, so the level is snapped to the target at the end.
    /// </summary>
    IEnumerator ScrollLevel(GameObject level, Vector3 target)
    {
        Vector3 original = level.transform.position;
        float t = 0;
        while (t < 1f)
        {
            level.transform.position = Vector3.Lerp(original, target, t);
            yield return null;
            t += Time.deltaTime * scrollSpeed;
        }

		if (level != null)
		{
			level.transform.position = target;
		}

    }

    /// <summary>
    /// The previous level moves by half its renderer width in the given direction while the next
    /// level moves to the previous level's starting spot; only the next level is snapped at the
    /// end.
    /// </summary>
    IEnumerator ScrollLevels(GameObject prev, GameObject next, int direction = 1)
    {
        float width = prev.renderer.bounds.extents.x;
        Vector3 prevTarget = prev.transform.position + (new Vector3(width, 0f, 0f) * direction);
        Vector3 prevOriginal = prev.transform.position;

        Vector3 nextTarget = prev.transform.position;
        Vector3 nextOriginal = next.transform.position;
        float t = 0;
        while (t < 1f)
        {
            prev.transform.position = Vector3.Lerp(prevOriginal, prevTarget, t);
            next.transform.position = Vector3.Lerp(nextOriginal, nextTarget, t);
            yield return null;
            t += Time.deltaTime * scrollSpeed;
        }
        next.transform.position = nextTarget;
    }

    
    /// <summary>
    /// Serializable so name-matched force ranges can be set in the inspector and found by
    /// GetPairFor.
    /// </summary>
    [System.Serializable]
    public class ObjectForcePair
    {
        public string name;
        public Vector3 minForce;
        public Vector3 maxForce;
    }


    public ExplodeItems.Reward[] defaultRewards;
    public EpicItem[] allItems;
    public ObjectForcePair[] customForces;

    /// <summary>
    /// Ignored when the quest is already completed or the player is missing or dead. Boss and gate
    /// quests also mark the adventure and castle completed, update achievements and show a
    /// direction arrow. Every completion then disables buttons, lights the fireplace and persists
    /// the completed flag.
    /// </summary>
    public void QuestCompleted(string bossName = null)
    {

        if (questCompleted || GetPlayer() == null || GetPlayer().isDead)
        {
            return;
        }

		(GetPlayer() as King).Celebrate();
        Exit.Activate(true, currentQuest.levelType);

        Dictionary<string, object> parms = new Dictionary<string, object>();
        parms.Add("adventure", CurrentGameData.instance.currentAdventure.name);

        if (currentQuest.levelType == EpicLevelType.Boss || currentQuest.levelType == EpicLevelType.Gate)
        {
            ThroneRoomData data = ThroneRoomData.Load();
            // Without a boss name the fanfare and completion floater play here; with one, only the
            // boss is added to the parameters.
            if (bossName == null)
            {
                MusicPlayer.Play(endFanfare, false, true);
                (UIBase.instance as GameUI).ShowBigFloater(CurrentGameData.instance.locationCompletionText);
            }
            else
            {

                parms.Add("boss", bossName);
            }

            CurrentGameData.instance.adventureCompleted = true;

            // Checked before CompleteCastle runs below, so the first-time flag is only set on the
            // first completion.
            if (!data.IsCastleCompleted(CurrentGameData.instance.currentAdventure.name))
            {
                CurrentGameData.instance.adventureCompletedForTheFirstTime = true;
            }

            if (CurrentGameData.instance.currentAdventure.chestType == ChestType.Golden || CurrentGameData.instance.currentAdventure.chestType == ChestType.Silver)
            {
                // The treasure achievement advances only when RecordAchievementProgress returns
                // false for this adventure.
                if (!ThroneRoomData.RecordAchievementProgress("HiddenTreasures", CurrentGameData.instance.currentAdventure.name))
                {
                    SocialWrapper.AdvanceAchievement("DW_EPIC_ADVENTURE_TREASURES", 1);
                }
            }

            if (!String.IsNullOrEmpty (CurrentGameData.instance.currentAdventure.achievementID)  && !String.IsNullOrEmpty(CurrentGameData.instance.currentAdventure.achievementID))
            {
                SocialWrapper.CompleteAchivement("DW_EPIC_ADVENTURE_STORY" + CurrentGameData.instance.currentAdventure.achievementID);
            }

            data.CompleteCastle(CurrentGameData.instance.currentAdventure.name);
            // Clearing both adventure names stops a later pick of this adventure from resuming at
            // the old waypoint.
            data.currentAdventure = null;
            data.previousAdventure = null;
            (UIBase.instance as GameUI).ShowDirectionArrow(true, currentQuest.levelType == EpicLevelType.Gate ? 1 : -1);

        }

        ButtonTile.DisableAll();
        currentQuest.QuestCompleted();
        parms.Add("quest", currentQuest.name);
        // Set after notifying the quest, which also stops OnUpdate forwarding to it.
        questCompleted = true;
		Fireplace.Light();

		// The completed flag goes into the saved level properties and the King is saved, so
		// resuming this level keeps the quest completed.
		LevelProperties properties = LevelProperties.Load();
		if (properties != null)
		{
			properties.questCompleted = true;
			properties.Save();
			King.Save(false);
		}
		else
		{
			Debug.Log("No Level Properties");
		}

        parms.Add("casual", EpicSettings.casual);
        parms.Add("permadeath", EpicSettings.permadeath);
        GameUI.SetRecordingButtonVisible(true, parms);
    }

    public void CheckQuestConditions()
    {
    }

    /// <summary>
    /// Spawns enemies and, only if any appeared, re-opens the quest, deactivates the exit, starts
    /// the enemies with true and switches the goal to DefeatEnemies, so OnAllEnemiesKilled
    /// completes the quest.
    /// </summary>
    public void Ambush()
    {
        if (RandomTilemap.instance.SpawnEnemies(5f, null, 0) > 0)
        {
			questCompleted = false;
			Exit.Activate(false, EpicLevelType.Normal);          

            if (enemies == null)
            {
                // Allocates the enemy array at monsterCap if it does not exist yet.
                enemies = new GameCharacter[monsterCap];
            }

            foreach (GameCharacter enemy in enemies)
            {
                if (enemy != null)
                {
                    (enemy as EpicEnemy).OnLevelStarted(true);
                }
            }

            currentQuest.goal = QuestGoal.DefeatEnemies;
        }
    }

    /// <summary>
    /// Saves the opened flag first. The ambush runs before the goal check: if it spawns enemies the
    /// goal becomes DefeatEnemies and a GetTreasure quest waits for the kills, and if nothing
    /// spawns the quest completes here.
    /// </summary>
    public void OnTreasureOpened()
    {
		LevelProperties properties = LevelProperties.Load();
		properties.treasureOpened = true;
		properties.Save();

        if (currentQuest.HasProperty(QuestProperty.SpawnOnTreasureOpened))
        {
            Ambush();
        }

        if (currentQuest.goal == QuestGoal.GetTreasure)
        {
            QuestCompleted();
        }
    }


    protected override void OnAllEnemiesKilled()
    {
        if (currentQuest.goal == QuestGoal.DefeatEnemies)
        {
            QuestCompleted();
        }
    }

    public void SetCurrentQuest(EpicQuest quest, bool completed)
    {
        // Works on a copy, so runtime changes such as Ambush changing the goal don't touch the
        // quest passed in.
        currentQuest = (EpicQuest)Instantiate(quest);
		monsterCount = 0;
        questCompleted = completed;
		// A quest already completed starts again only when it has AlwaysStart.
		if (!completed || quest.HasProperty(QuestProperty.AlwaysStart))
		{
	        currentQuest.Start();
		}
    }


    public void RemoveQuestHandler()
    {
        currentQuest.RemoveQuestHandler();
    }


    /// <summary>
    /// Null-safe; returns null when no quest is set.
    /// </summary>
    public EpicQuestHandler GetQuestHandler()
    {
        if (currentQuest == null)
        {
            return null;
        }
        else
        {
            return currentQuest.GetQuestHandler();
        }
    }

    public void SetQuestHandler(string name)
    {
        currentQuest.SetQuestHandler(name);
    }

    public void CopyQuestProperties(string other)
    {
        // Copies values from the quest with this name in the level structure into the current
        // quest.
        currentQuest.CopyValuesFrom(LevelStructure.instance.GetQuest(other));
    }

    public void OnUpdate()
    {
        if (currentQuest != null && !questCompleted)
        {
            currentQuest.OnUpdate();
        }
    }

    public bool CanSpawnMonsters()
    {
        return currentQuest.CanSpawnEnemies();
    }

    List<GameCharacter> removedEnemies;

    /// <summary>
    /// Reads the enemy at index and records it for LevelEnded before base.OnEnemyRemoved runs,
    /// which is last.
    /// </summary>
    protected override void OnEnemyRemoved(int index)
    {
        if (removedEnemies == null)
        {
            removedEnemies = new List<GameCharacter>();
        }
        removedEnemies.Add(enemies[index]);

        if (GetQuestHandler() != null)
        {
            GetQuestHandler().OnEnemyKilled(enemies[index]);
        }

        if (!questCompleted && currentQuest.HasProperty(QuestProperty.RespawnEnemies))
        {
            // Respawns an enemy by the removed enemy's name while the quest is open and has
            // RespawnEnemies.
            RandomTilemap.instance.SpawnEnemy(removedEnemies[removedEnemies.Count - 1].name, 3f);

        }

        base.OnEnemyRemoved(index);
    }

	protected override void Destroyed()
	{
		// Tears down the level structure together with this data object.
		LevelStructure.instance.Destroy();
	}

    public bool QuestHas(QuestProperty prop)
    {
        if (currentQuest != null)
        {
            return currentQuest.HasProperty(prop);
        }
        return false;
    }

    /// <summary>
    /// Saves the base game data and then the throne room data.
    /// </summary>
    public override void Save()
    {
        base.Save();

        ThroneRoomData.Save();
    }
}
