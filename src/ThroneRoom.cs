using UnityEngine;
using System.Collections;
using System.Collections.Generic;
#if !UNITY_FLASH
using System.Runtime.Serialization;
#endif

public class ThroneRoom : EpicLevel
{
	public Color startAmbient = Color.clear;
	public Color endAmbient = Color.clear;
	public int maxGold = 1000;
	public Transform entryPoint;
	public Transform resurrectionPoint;

	Transform playerTransform;

	public override Color ambientColor
	{
		get
		{
			return startAmbient == Color.clear ? RenderSettings.ambientLight : Color.Lerp(startAmbient, endAmbient, progress);
		}
	}

	int goldStash;

	List<GoldPile> goldPiles;

	public GameObject sceneThrone;
	public GameObject[] thrones;
	public int[] thronePrices;

	int currentThroneLevel;

	void UpdateThrone()
	{
		int oldThroneLevel = currentThroneLevel;
		while (currentThroneLevel < thrones.Length - 1 && goldStash >= thronePrices[currentThroneLevel + 1])
		{
			currentThroneLevel++;
		}

		if (currentThroneLevel != oldThroneLevel)
		{
			Transform throneParent = sceneThrone.transform.parent;
			GameObject newThrone = Instantiate(thrones[currentThroneLevel]) as GameObject;
			newThrone.transform.parent = throneParent;
			newThrone.transform.localPosition = sceneThrone.transform.localPosition;
			newThrone.transform.localRotation = sceneThrone.transform.localRotation;
			Destroy(sceneThrone);
			sceneThrone = newThrone;
		}
	}

	public float progress
	{
		get
		{
			return (float)currentThroneLevel / (float)throneRoomLevels.Length;
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		goldPiles = new List<GoldPile>();
		instance = this;
		RenderSettings.ambientLight = ambientColor;
		UpdateThrone();
		
		ObjectPool.Create();
				
		if(!CurrentGameData.instance.hasAdventured)
		{
			Analytics.Start();
		}
	}
	
	
	public Vector3 playerRotationAfterReturning;
	private ThroneRoomData lastLoadedData;
	public string[] unlockableTerrains;
	public int[] unlockableTerrainPrices;

	public TextAsset upgradeStatsTextAsset;
	public TextAsset upgradeCosts;
	
	public GameObject introBlockold;
	public Transform[] introPositions;
	
	IEnumerator Goto(AdventureStarterControls controls, Transform target)
	{
		controls.SetTarget(target);
		while (controls.hasTarget)
		{
			yield return null;
		}
	}
	
	IEnumerator IntroCo()
	{
		GameObject blockold = Instantiate(introBlockold) as GameObject;
		MusicPlayer.Play(introMusic, true, true);
		blockold.animation["idle"].speed = 1.5f;
		blockold.transform.parent = transform;
		blockold.transform.localPosition = introPositions[0].localPosition;
		AdventureStarterControls controls = blockold.GetComponent<AdventureStarterControls>();
		(UIBase.instance as GameUI).FadeOutLogo();
		yield return StartCoroutine(Goto(controls, introPositions[1]));
		blockold.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.Euler(0, -30, 0));
		yield return new WaitForSeconds(1);
		blockold.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.Euler(0, -60, 0));
		yield return new WaitForSeconds(1);
		blockold.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.Euler(0, 30, 0));
		yield return new WaitForSeconds(1);
		yield return StartCoroutine(Goto(controls, introPositions[2]));
		blockold.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.Euler(0, -30, 0));
		yield return new WaitForSeconds(1);
		blockold.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.Euler(0, 180, 0));
		yield return new WaitForSeconds(1);
		blockold.GetComponent<RigidbodyController>().SetLookRotation(Quaternion.Euler(0, 90, 0));
		blockold.animation.CrossFade("grab", .1f);
		blockold.GetComponent<GameCharacter>().speed = 2.5f;
		SoundManager.PlaySound(blockold, "blockold-steal", false, 0);
		blockold.animation["Run_Carry"].speed = 2;		
		playerTransform.animation.CrossFade("introwakeup", .5f);
		playerTransform.GetComponent<King>().WokenUp(false);
		playerTransform.GetComponent<King>().StealPants();
		EpicItem pants = Instantiate(Resources.Load("Prefabs/Objects/epic_pants", typeof(EpicItem))) as EpicItem;
		blockold.GetComponent<ObjectCarrier>().GrabItem(pants);
		blockold.GetComponent<ObjectCarrier>().StartCarrying(pants.gameObject, null);
		yield return new WaitForSeconds(.5f);
		yield return StartCoroutine(Goto(controls, introPositions[3]));
		Destroy(blockold);
		playerTransform.animation["wakeup"].time = 2;
		playerTransform.animation.CrossFade("wakeup", .1f);
		MusicPlayer.Play(music, true, true);
		yield return StartCoroutine((UIBase.instance as GameUI).FadeCamera());
		playerTransform.GetComponent<King>().WokenUp(true);
		SocialWrapper.CompleteAchivement ("DW_EPIC_ADVENTURE_STARTED");
		EpicSettings.gameExists = true;
	}

	public string[] upgradeIcons;
	
	public static bool visited;

	public int currentThroneRoomLevel;
	public int[] throneRoomLevels;

	bool _introRunning;
	
	public static ThroneRoom instance;
	public AudioClip introMusic;

	public Vector2 kingPosition;

	void Start()
	{
		if(LevelProperties.Exists())
		{
			CurrentGameData.instance.nextLocation = NextLocation.SavedLevel;
		}

		if(CurrentGameData.instance.nextLocation != NextLocation.NotSet || (EpicDebugger.debug && (EpicDebugger.instance.jumpToMap || EpicDebugger.instance.jumpToLevel || EpicDebugger.instance.showEnding)))
		{
			gameObject.SetActive(false);
			visited = false;
			PlayerSpawn.instance.HideAfterSpawn();
			return;
		}
		else
		{
			EpicData.epicInstance.ReplaceTexturesWithCompressed();
			visited = true;

			if(!EpicDebugger.skipStartStuff)
			{
				if(!EpicData.epicInstance.hasAdventured)
				{
					Overlay.IrisEffect(new Vector2(kingPosition.x * Screen.width, kingPosition.y * Screen.height), true);
				}
			}
		}

	}
	
	public void Intro()
	{
		if(!_introRunning)
		{
			_introRunning = true;
			StartCoroutine(IntroCo());
		}
	}
	
	public int GetCurrentGoldStash()
	{
		return goldStash;
	}
	
	public int GetCurrentCrystalStash()
	{
		return 0;
	}
	
	public void AddGoldPile(GoldPile pile)
	{
		goldPiles.Add(pile);
	}
	
	public void AddGold(int amount)
	{
		SetGoldStash(goldStash + amount, false);
	}

	public GoldPile FindActiveGoldPile()
	{
		foreach(GoldPile pile in goldPiles)
		{
			if(goldStash >= pile.startGold && goldStash <= pile.endGold)
			{
				return pile;
			}
		}
		return null;
	}

	public override void Save()
	{
		if(GameData.instance.GetPlayer().isActive)
		{
			ThroneRoomData data = ThroneRoomData.Load();
			data.goldStash = goldStash;
			King.Save(false);
			UpgradeData.instance.Save();
		}
	}
	
	public void SetGoldStash(int value, bool save = true)
	{
		goldStash = value;
		
		foreach (GoldPile pile in goldPiles)
		{
			pile.UpdatePosition(value);
		}
		
		for(int i = 0; i < throneRoomLevels.Length; i++)
		{
			if (goldStash >= throneRoomLevels[i])
			{
				currentThroneRoomLevel = i;
			}
		}
		
		for(int i = 0; i < unlockableTerrainPrices.Length; i++)
		{
			if(unlockableTerrainPrices[i] <= goldStash)
			{
				CurrentGameData.instance.Unlock(unlockableTerrains[i]);
			}
		}

		RenderSettings.ambientLight = EpicLevel.currentRoom.ambientColor;
		
		FadeWindowMaterials.instance.FadeMaterial(progress);
		UpdateThrone();

		EpicTargetableEntity.CheckExistingTargetTables(goldStash, lastLoadedData);
		
		if(save)
		{
			Save();
		}
	}

	public void RandomizeNewAdventure(int difficulty)
	{
	}
	
	public string currentAdventure
	{
		get
		{
			if(lastLoadedData == null)
			{
				return null;
			}
			return lastLoadedData.currentAdventure;
		}
	}

	void SetupQuestSign(ThroneRoomData data, King player)
	{
	}
	
	public void PlayerSpawned()
	{
		EpicData.epicInstance.ReplaceTexturesWithCompressed();
		King player = GameData.instance.GetPlayer() as King;
		player.SetVisible(true, true);
		UpgradeData.instance.UpdatePlayer(player);
		playerTransform = player.transform;
		ThroneRoomData data = ThroneRoomData.Load();

		if(CurrentGameData.instance.nextLocation != NextLocation.SavedLevel && CurrentGameData.instance.nextLocation != NextLocation.Waypoint)
		{
			PlayMusic();
		}

		lastLoadedData = data;
		SetGoldStash(data.goldStash, false);
		EpicDebugger.instance.GameStarted();
		
		if(!gameObject.activeInHierarchy)
		{
			bool fromSpare = false;
			
			if(EpicDebugger.debug)
			{
				player.transform.parent = transform;
			}
			
			if(CurrentGameData.instance.nextLocation == NextLocation.SavedLevel)
			{
				fromSpare = true;
			}
			else if(CurrentGameData.instance.nextLocation == NextLocation.Waypoint)
			{
				GameData.instance.Set("Current Level", data.GetWaypointLevel().ToString());
			}
			
			Exit.Activate(false, EpicLevelType.ThroneRoom);
			player.transform.rotation = Quaternion.Euler(0, 270, 0);
			
			EpicData.epicInstance.ChangeLevel(null, playerTransform, false, fromSpare);
			
			if(!EpicDebugger.debug && EpicDebugger.instance.jumpToMap)
			{
				Destroy(gameObject);
			}
			return;
		}
		else if(EpicDebugger.debug && EpicDebugger.instance.jumpToLevel)
		{
			Exit.Activate(false, EpicLevelType.ThroneRoom);
			EpicData.epicInstance.ChangeLevel(gameObject, playerTransform, false, false);
			return;
		}
		
		CurrentGameData.instance.nextLocation = NextLocation.WorldMap;
		
		CurrentGameData.instance.lastEnemyGroup = null;
		
		if(!EpicDebugger.debug || string.IsNullOrEmpty(EpicDebugger.instance.nextAdventureName))
		{
			if(!string.IsNullOrEmpty(data.currentAdventure))
			{
				CurrentGameData.instance.currentAdventure = LevelStructure.instance.GetAdventure(data.currentAdventure);
			}
		}
		SetupQuestSign(data, player);
		
		EpicData.epicInstance.NewLevelCreated();
		
		if(EpicData.epicInstance.hasAdventured)
		{
			playerTransform.parent = transform;
			playerTransform.position = entryPoint.position;
			playerTransform.rotation = Quaternion.Euler(playerRotationAfterReturning);
			EpicData.epicInstance.ReturnedToThroneRoom(gameObject, ThroneRoomentered);
			UIBase.instance.SetControlsEnabled(false);
		}
		
		if(!UpgradeData.instance.CanAffordNewUpgradesWith())
		{
			(UIBase.instance as GameUI).ShowDirectionArrow(true, 1);
		}

		(UIBase.instance as GameUI).UpdateGold();
	}
	
	public void ThroneRoomentered()
	{
		UIBase.instance.SetControlsEnabled(true);
		EpicData.goldSpared = 0;
	}
	
	void ReturnToLevel()
	{
	}
	
	void OnApplicationQuit()
	{
		Save();
	}
	
	void OnApplicationPause(bool pause)
	{
		if(!Application.isEditor && pause)
		{
			Save();
		}
	}
}

[System.Serializable]
public class ThroneRoomData : SerializableClass
{
	int _goldStash;
	
	List<string> collectedItemsList;
	
	public string currentAdventure;
	
	int _wp;

	public string[] completedCastles;
	public string lastCompletedCastle;

	public int[] upgrades;
	
	public string waypointTerrain;
	
	public int lastAdventureDifficulty;

	public int maxDifficulty;

	public string previousAdventure;

	public ThroneRoomData()
	{
		
	}

#if !UNITY_FLASH
	public ThroneRoomData(SerializationInfo info, StreamingContext context) : base(info, context){	}
#endif

	static ThroneRoomData instance;
	
	public int goldStash
	{
		get
		{
			return _goldStash;
		}
		set
		{
			_goldStash = value;
		}
	}

	public static void Reset()
	{
		instance = null;
		UpgradeData.Reset();
	}
	
	int waypointLevel
	{
		get
		{
			return _wp;
		}
		set
		{
			_wp = value;
		}
	}

	public bool endBossKilled;
	
	public static bool Exists()
	{
		if(EpicDebugger.debug && EpicDebugger.loadingDisabled)
		{
			return false;
		}

		return SaveGame.Exists("throneroom.sav");
	}
	
	public static ThroneRoomData Load()
	{
		if(EpicDebugger.debug && EpicDebugger.loadingDisabled)
		{
			return new ThroneRoomData();
		}

		if(instance == null)
		{
			if(Exists())
			{
				instance = SaveGame.LoadFromFile("throneroom.sav") as ThroneRoomData;
			}
			else
			{
				instance = new ThroneRoomData();
			}
		}
		
		return instance;
	}

	public static bool RecordAchievementProgress(string id, string item)
	{
		return Achievements.RecordAchievementProgress(id, item);
	}
	
	public bool IsCastleCompleted(string castle)
	{
		if(EpicDebugger.debug)
		{
			if(EpicDebugger.instance.allCastlesCompleted)
			{
				return true;
			}

			if(EpicDebugger.instance.completedAdventures != null && EpicDebugger.instance.completedAdventures.Length > 0)
			{
				foreach(string s in EpicDebugger.instance.completedAdventures)
				{
					if(s == castle)
					{
						return true;
					}
				}
			}

			return false;
		}

		if(completedCastles == null)
		{
			return false;
		}

		foreach(string s in completedCastles)
		{
			if(s == castle)
			{
				return true;
			}
		}

		return false;
	}
	
	public void CompleteCastle(string adventure)
	{
		if(IsCastleCompleted(adventure))
		{
			return;
		}
		
		string[] newCompleted;

		if(completedCastles != null)
		{
			 newCompleted = new string[completedCastles.Length + 1];
			System.Array.Copy(completedCastles, newCompleted, completedCastles.Length);
		}
		else
		{
			newCompleted = new string[1];
		}

		newCompleted[newCompleted.Length - 1] = adventure;

		completedCastles = newCompleted;

		lastCompletedCastle = adventure;
	}
	
	void SetWaypointLevel(int level, string terrain, Adventure adventure)
	{
		bool ok = false;

		if(adventure != null)
		{
			foreach(int i in adventure.waypoints)
			{
				if(level == i)
				{
					ok = true;
					break;
				}
			}


			if(level != 1 && level != adventure.rooms && !ok)
			{
				Debug.LogError("Invalid waypoint: " + level);
			}
		}

		waypointLevel = level;
		waypointTerrain = terrain;
	}
	
	public int GetWaypointLevel()
	{
		return waypointLevel;
	}
	
	public static ThroneRoomData SaveWaypointLevel(int level, string terrain, Adventure adventure)
	{
		ThroneRoomData data = Load();
		data.SetWaypointLevel(level, terrain, adventure);
		return data;
	}
	
	public static void Save()
	{
		if(instance == null)
		{
			return;
		}
		if(!EpicDebugger.debug || !EpicDebugger.loadingDisabled)
		{
			SaveGame.SaveToFile(instance, "throneroom.sav");
		}
	}
	
	protected override void OnDeserialize()
	{
		goldStash = (int)GetValue("goldStash", typeof(int));
		
		if(HasEntry("collectedItems"))
		{
			collectedItemsList = new List<string>((string[])GetValue("collectedItems", typeof(string[])));
		}
		
		if(HasEntry("currentAdventure"))
		{
			currentAdventure = (string)GetValue("currentAdventure", typeof(string));
		}

		if(HasEntry("waypointLevel"))
		{
			waypointLevel = (int)GetValue("waypointLevel", typeof(int));
		}
		
		if(HasEntry("lastAdventureDifficulty"))
		{
			lastAdventureDifficulty = (int)GetValue("lastAdventureDifficulty", typeof(int));
		}

		if(HasEntry("maxDifficulty"))
		{
			maxDifficulty = (int)GetValue("maxDifficulty", typeof(int));
		}

		if(HasEntry("waypointTerrain"))
		{
			waypointTerrain = (string)GetValue("waypointTerrain", typeof(string));
		}
		
		if(HasEntry("completedCastles"))
		{
			completedCastles = (string[])GetValue("completedCastles", typeof(string[]));
		}
		
		if(HasEntry("lastCompletedCastle"))
		{
			lastCompletedCastle = (string)GetValue("lastCompletedCastle", typeof(string));
		}
		
		if(HasEntry("upgrades"))
		{
			upgrades = (int[])GetValue("upgrades", typeof(int[]));
		}
		
		if(HasEntry("previousAdventure"))
		{
			previousAdventure = (string)GetValue("previousAdventure", typeof(string));
		}

		if(HasEntry("endBossKilled"))
		{
			endBossKilled = (bool)GetValue("endBossKilled", typeof(bool));
		}
	}

	protected override void OnGetObjectData()
	{
		AddValue("goldStash", goldStash, typeof(int));
		
		if(collectedItemsList != null)
		{
			ZenderixDebug.Log("Saving collected items: " + collectedItemsList.Count);
			AddValue("collectedItems", collectedItemsList.ToArray(), typeof(string[]));
		}
		else
		{
			ZenderixDebug.Log("Collected items was null");
		}
		
		if(currentAdventure != null)
		{
			AddValue("currentAdventure", currentAdventure, typeof(string));
		}
		else
		{
			RemoveEntry("currentAdventure");
		}
		
		AddValue("waypointLevel", waypointLevel, typeof(int));
		AddValue("lastAdventureDifficulty", lastAdventureDifficulty, typeof(int));
		AddValue("maxDifficulty", maxDifficulty, typeof(int));

		if(waypointTerrain != null)
		{
			AddValue("waypointTerrain", waypointTerrain, typeof(string));
		}
		
		if(completedCastles != null)
		{
			AddValue("completedCastles", completedCastles, typeof(string[]));
		}
		if(lastCompletedCastle != null)
		{
			AddValue("lastCompletedCastle", lastCompletedCastle, typeof(string));
		}
		
		if(upgrades != null)
		{
			AddValue("upgrades", upgrades, typeof(int[]));
		}
		if(previousAdventure != null)
		{
			AddValue("previousAdventure", previousAdventure, typeof(string));
		}
		AddValue("endBossKilled", endBossKilled, typeof(bool));
	}
	
	public bool AnyCollectedItems()
	{
		return (collectedItemsList != null && collectedItemsList.Count > 0);
	}
	
	public bool HasCollectedItem(string name)
	{
		if(collectedItemsList == null || collectedItemsList.Count == 0)
		{
			return false;
		}
		
		return collectedItemsList.Contains(name);
	}
	
	public void AddCollectedItem(string item)
	{
		if(collectedItemsList == null)
		{
			collectedItemsList = new List<string>();
		}
		
		if(!collectedItemsList.Contains(item))
		{
			collectedItemsList.Add(item);
		}
		
		ZenderixDebug.Log("Collected items: " + collectedItemsList.Count);
	}
}
