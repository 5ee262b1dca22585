/*
 * Holds editor-only debug switches in an asset loaded from Resources and exposes them as static
 * properties. Each static property returns false, or upgradeLevelsZero returns true, unless
 * running in the editor with enableDebugging set. The asset also hands out the configured enemies
 * for the next level in rotation, and applies starting gold and experience when a game starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class EpicDebugger : ScriptableObject {

	public float debugTimeScale = 5f;
	public List<EpicEnemy> nextLevelEnemies;
	public EpicQuest nextLevelQuest;
	public int nextLevelNumber = -1;
	public string forceTileset;
	public bool enableDebugging = false;
	public bool disableEnemyAttacking = false;
	public bool disableEnemyMovement = false;
	
	/// <summary>
	/// The result is true when debugging is off or no levels are set. Otherwise it is true only if
	/// every entry is 0; for example, {0,2,0} gives false.
	/// </summary>
	public static bool upgradeLevelsZero {
		get {
			if(debug == false || instance.upgradeLevels == null) {
				return true;
			}
			for(int i = 0; i < instance.upgradeLevels.Length; i++) {
				if(instance.upgradeLevels[i] != 0) {
					return false;
				}
			}
			return true;
		}
	}

	public static bool collectionDisabled {
		get { return debug == true && instance.disableCollection == true; }
	}
	public static bool ignorePrices {
		get { return debug == true && instance.ignoreUpgradePrices == true; }
	}
	public static bool skipStartStuff {
		get { return debug == true && (instance.skipIntro == true || instance.jumpToMap == true || instance.jumpToLevel == true); }
	}
	public static bool allArmor {
		get { return debug == true && instance.unlockAllGear == true; }
	}

	public static bool debug {
		// Every static switch checks this first, so none of them has an effect in a built player.
		get { return Application.isEditor == true && instance.enableDebugging == true; }
	}
	
	public static bool loadingDisabled {
		get { return debug == true && instance.disableLoading == true; }
	}
	private static EpicDebugger _instance;
	public static EpicDebugger instance {
		// The asset is loaded lazily and cached. If the load fails, _instance stays null and the
		// load is attempted again on the next access.
		get { return _instance == null ? _instance = Resources.Load("EpicDebugger", typeof(EpicDebugger)) as EpicDebugger : _instance; }
	}
	
	/// <summary>
	/// A cursor into nextLevelEnemies, reset to 0 by LevelStarted.
	/// </summary>
	int nextEnemy = 0;
	public int playerStartGold;
	public int playerStartExperience;
	
	public bool displayFPS = false;
	
	public bool disableLoading = false;
	
	public bool ForceBoss = false;
	public bool singleModifierBoss = false;
	public bool immortalKing = false;
	
	public bool disableSummoning = false;
	
	public bool jumpToLevel = false;
	public bool overrideEnemyCount = false;
	public int enemyCount = 0;
	
	public bool turbo = false;
	
	public bool unlockAllGear = false;
	
	public bool ignoreUpgradePrices = false;
	
	public bool disableCollection = false;
	
	public string nextAdventureName;
	
	public bool debugControls = false;
	
	public bool alwaysHaveHats = false;
	
	public bool jumpToMap = false;
	
	public string[] completedAdventures;
	
	public bool skipIntro = false;
	
	public bool allCastlesCompleted = false;
	
	public string lastCompletedCastle;
	
	public int[] upgradeLevels;
		
	public bool endBossKilled = false;
	
	public bool disableAchievements = false;
	
	public bool forceLowEndDevice = false;
	
	public bool showJoystic = false;

	public bool showEnding = false;
	
	public string debugSaveDirectory;
	
	public void LevelStarted() {
		nextEnemy = 0;
	}
	
	public void GameStarted() {
		if(EpicDebugger.debug){
			// Only positive values are written, so 0 keeps the player's normal starting stats.
			if(playerStartGold > 0){
				GameData.instance.GetPlayer().SetStat("Gold", playerStartGold.ToString());
			}
			if(playerStartExperience > 0){
				GameData.instance.GetPlayer().SetStat("Experience", playerStartExperience.ToString());
			}
			(UIBase.instance as GameUI).UpdateGold();
		}
		// The upgrade data is started for the player whether or not debugging is on.
		UpgradeData.instance.Start(GameData.instance.GetPlayer() as King);
	}
	
	public GameObject GetNextDebugEnemy() {
		// Enemies are returned in rotation. With three entries the calls yield indices 0, 1, 2, 0,
		// and so on.
		GameObject enemy = nextLevelEnemies[nextEnemy].gameObject;
		nextEnemy++;
		if(nextEnemy == nextLevelEnemies.Count) {
			nextEnemy = 0;
		}
		return enemy;
	}
}
