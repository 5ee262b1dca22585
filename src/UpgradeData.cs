/*
 * Keeps gear upgrade state for four tracks. Costs and per-level stats come from two
 * comma-separated text assets. Committed levels are loaded from ThroneRoomData, and a working copy
 * is what the player edits. IncreaseTrack and DecreaseTrack spend and refund gold against the
 * working copy, and record a tier item every largeIconInterval levels. Cancel rolls the working
 * copy back to the committed levels. Accept commits it and passes items, gold and upgrades to the
 * King. Save copies committed levels into ThroneRoomData.upgrades. The constructor needs
 * ThroneRoom.instance for both parsers, and Start must run first so gold reflects the player.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UpgradeData
{
	/// <summary>
	/// Purchasable levels per track. Costs have trackLength rows, while stats have trackLength+1
	/// rows because level 0 is the base value.
	/// </summary>
	public int trackLength = 15;
	/// <summary>
	/// With the default of 5, levels 5, 10 and 15 grant items named
	/// epic_&lt;gear&gt;_t&lt;level/5+1&gt;, such as epic_sword_t2 at level 5.
	/// </summary>
	public int largeIconInterval = 5;
	/// <summary>
	/// Indexed [gear][current level]: the price of moving from that level to the next one.
	/// </summary>
	public Dictionary<string, int[]> trackCosts;
	static UpgradeData _instance;

	/// <summary>
	/// Committed levels. DecreaseTrack cannot go below them, and Cancel restores them.
	/// </summary>
	Dictionary<string, int> finalTrackProgress;
	public Dictionary<string, int> trackProgress;
	/// <summary>
	/// Indexed [gear][level], where level 0 is the base value.
	/// </summary>
	Dictionary<string, float[]> upgradeStats;

	int gold;

	/// <summary>
	/// Tier items earned in this session. Accept grants them to the player and Cancel discards
	/// them.
	/// </summary>
	List<string> acquiredItems;

	public UpgradeData()
	{
		Load();

		ParseTrackCosts();
		ParseUpgradeStats();
	}

	/// <summary>
	/// The order matches the CSV columns and the slots of ThroneRoomData.upgrades.
	/// </summary>
	public static string[] tracks = new string[]{"sword", "shield", "armor", "crown"};
	/// <summary>
	/// Created lazily on first access. After Reset, the next access reloads from saved data.
	/// </summary>
	public static UpgradeData instance
	{
		get
		{
			if (_instance == null)
				_instance = new UpgradeData();
			return _instance;
		}
	}

	public static void Reset()
	{
		_instance = null;
	}

	public int currentGold
	{
		get
		{
			return gold;
		}
	}

	public void Start(King player)
	{
		gold = player.GetStatAsInt("Gold");
		foreach(var key in trackProgress.Keys)
		{
			ZenderixDebug.Log(key + ": " + trackProgress[key]);
		}
	}

	/// <summary>
	/// Buys at most one level per track, in track order. Because IncreaseTrack deducts gold, buying
	/// on an earlier track can leave a later track unaffordable.
	/// </summary>
	public void PurchaseNextUpgrade()
	{
		foreach(var track in tracks)
		{
			int progress = 0;
			if(trackProgress.ContainsKey(track))
				progress = trackProgress[track];
			
			if(progress < trackCosts[track].Length)
			{
				int cost = trackCosts[track][progress];
				if(cost <= gold)
				{
					IncreaseTrack(track);
				}

			}
		}
	}

	/// <summary>
	/// Formats the stat at the current level. For example, shield 0.05 gives "05%", armor 3 gives
	/// "9", and crown 1.2 gives "+20%".
	/// </summary>
	public string GetStat(string gear)
	{
		int progress = 0;
		if(trackProgress.ContainsKey(gear))
			progress = trackProgress[gear];
		
		float f = upgradeStats[gear][progress];

		switch(gear)
		{
			case "sword":
				return f.ToString();
			case "shield":
				return (f * 100).ToString ("00")+"%";
			case "armor":
				return (f+6).ToString ();	
			case "crown":
				return "+"+((f-1)*100).ToString("0")+"%";
		}
		return string.Empty;
	}

	//first upgrade should be 1
	//0 is base.
	
	public bool CanDecrease(string gear)
	{
		int finalProgress = 0;
		if(finalTrackProgress.ContainsKey(gear))
			finalProgress = finalTrackProgress[gear];

		return trackProgress.ContainsKey(gear) && trackProgress[gear] > finalProgress;
	}

	/// <summary>
	/// The tier item is removed before the decrement, so its name uses the level being undone:
	/// level 5 removes epic_&lt;gear&gt;_t2. The refund is the cost at the new level, which matches
	/// what IncreaseTrack charged to climb from it.
	/// </summary>
	public void DecreaseTrack(string gear)
	{
		if(CanDecrease(gear))
		{
			if(trackProgress[gear] % largeIconInterval == 0)
			{	
				int index = (trackProgress[gear]/largeIconInterval) + 1 ;

				string item = "epic_" + gear + "_t" + index;
 				acquiredItems.Remove(item);
			}

			trackProgress[gear]--;
			gold += trackCosts[gear][trackProgress[gear]];
		}
	}

	/// <summary>
	/// Returns null when gold is short. Otherwise it returns the stat gain, formatted as a percent
	/// for shield and crown; for example, shield 0.10 to 0.15 gives "+5%".
	/// </summary>
	public string IncreaseTrack(string gear)
	{
		string stat = null;

		if(!trackProgress.ContainsKey(gear))
			trackProgress.Add(gear, 0);

		if(gold >= trackCosts[gear][trackProgress[gear]])
		{
			gold -= trackCosts[gear][trackProgress[gear]];
			trackProgress[gear]++;

			// Tier items are recorded only when the new level is a multiple of largeIconInterval.
			if(trackProgress[gear] % largeIconInterval == 0)
			{	
				if(acquiredItems == null)
					acquiredItems = new List<string>();

				int index = (trackProgress[gear]/largeIconInterval) + 1 ;
				string item = "epic_" + gear + "_t" + index;
				acquiredItems.Add(item);
			}
						
			int currentProgress = trackProgress[gear];

			float previous = 0;
			if(currentProgress > 0)
			{
				previous = upgradeStats[gear][currentProgress-1];
			}

			float dif = upgradeStats[gear][currentProgress] - previous;

			stat =  "+" + (gear == "crown" || gear == "shield" ? (dif * 100).ToString("0") : dif.ToString() );

			if(gear == "shield" || gear == "crown")
				stat += "%";
		}
		return stat;
	}



	/// <summary>
	/// Checks the level against the cost array's length, so a fully upgraded track returns false.
	/// </summary>
	public bool CanAffordNextIn(string gear)
	{
		int progress = 0;
		if(trackProgress.ContainsKey(gear))
			progress = trackProgress[gear];

		if(progress < trackCosts[gear].Length)
		{
			int cost = trackCosts[gear][progress];
			if(cost <= gold)
			{
				return true;
			}
		}

		return false;
	}

	public bool CanAffordNewUpgradesWith()
	{
		foreach(var gear in tracks)
		{
			if(CanAffordNextIn(gear))
			{
				return true;
			}	
		}

		return false;
	}

	/// <summary>
	/// Saves only committed levels, not the working copy. Tracks never committed are saved as 0.
	/// </summary>
	public void Save()
	{
		// save the upgrade data
		ThroneRoomData data = ThroneRoomData.Load();

		int[] indices = new int[4];
		
		for(int c = 0; c < tracks.Length; c++)
		{
			if(finalTrackProgress.ContainsKey(tracks[c]))
			{			
				indices[c] = finalTrackProgress[tracks[c]];
			}
		}
		
		data.upgrades = indices;
	}


	/// <summary>
	/// Reads the first trackLength+1 lines, with column c belonging to tracks[c]. InvariantCulture
	/// makes decimal points parse the same on any locale.
	/// </summary>
	void ParseUpgradeStats()
	{
		upgradeStats = new Dictionary<string, float[]>();

		string[] lines = ThroneRoom.instance.upgradeStatsTextAsset.text.Split ('\n');
		
		for(int r = 0; r < trackLength+1; r++)
		{
			string[] rowSplit = lines[r].Split(',');
			
			for(int c = 0; c < tracks.Length; c++)
			{
				string gear = tracks[c];

				if(!upgradeStats.ContainsKey(gear))
					upgradeStats.Add(gear, new float[trackLength+1]);

				upgradeStats[gear][r] = float.Parse(rowSplit[c], System.Globalization.CultureInfo.InvariantCulture);
			}

			
		}
	}

	/// <summary>
	/// Keys are copied first because changing the dictionary while enumerating its Keys can
	/// invalidate the enumerator.
	/// </summary>
	public void Cancel()
	{
		List<string> list = new List<string>(trackProgress.Keys);

		foreach(var gear in list)
		{
			if(finalTrackProgress.ContainsKey(gear))
			{
				trackProgress[gear] = finalTrackProgress[gear];
			}else
				trackProgress[gear] = 0;
			
		}

		if(acquiredItems != null)
			acquiredItems.Clear();
	}

	/// <summary>
	/// Ti counts the tracks committed at level 5*i or above, for i from 1 to 3. For example, levels
	/// 10, 10, 10 and 5 complete only T1. The changed flag is set only when a level rises or is
	/// newly added, and that refills hitpoints.
	/// </summary>
	public void Accept(King player)
	{
		int[] achievementIndices = new int[4];

		Dictionary<string, string> analyticsValues = new Dictionary<string, string>();

		bool changed = false;

		foreach(var gear in trackProgress.Keys)
		{
			if(finalTrackProgress.ContainsKey(gear))
			{
				if(finalTrackProgress[gear] < trackProgress[gear])
				{
					changed = true;
				}

				finalTrackProgress[gear] = trackProgress[gear];
			}else
			{
				changed = true;
				finalTrackProgress.Add(gear, trackProgress[gear]);
			}

			analyticsValues.Add(gear, finalTrackProgress[gear].ToString());
			
			int indexT = finalTrackProgress[gear] / largeIconInterval;

			for(int i = 1; i < 4; i++)
			{
				if(indexT >= i)
				{
					achievementIndices[i]++;
				}
			}
		}

		
		for(int i = 0; i < 4; i++)
		{
			if(achievementIndices[i] == 4)
			{
				SocialWrapper.CompleteAchivement("DW_EPIC_ADVENTURE_GEAR_T" + i);
			}
		}

		Analytics.LogEvent("Upgrades Purchased", false, analyticsValues);

		if(acquiredItems != null)
		{
			foreach(var item in acquiredItems)
			{
				player.AcquireItem(item);
			}
		
			acquiredItems.Clear();
		}

		UpdatePlayer(player);

		// The gold left after this session's spending becomes the player's Gold stat.
		player.SetStat("Gold", gold.ToString());//remaining crowns

		if(changed)
			player.ReplenishHitpoints();
	}

	/// <summary>
	/// Levels of 0 are not copied into trackProgress; the other methods read a missing key as level
	/// 0.
	/// </summary>
	public void Load()
	{
		finalTrackProgress = new Dictionary<string, int>();
	
		trackProgress = new Dictionary<string, int>();

		ThroneRoomData data = ThroneRoomData.Load();

		if(data.upgrades != null)
		{
			ZenderixDebug.Log("Loading upgrades");
			finalTrackProgress["sword"] = data.upgrades[0];
			finalTrackProgress["shield"] = data.upgrades[1];
			finalTrackProgress["armor"] = data.upgrades[2];
			finalTrackProgress["crown"] = data.upgrades[3];
		}

		foreach(var key in finalTrackProgress.Keys)
		{
			if(finalTrackProgress[key] > 0)
				trackProgress.Add(key, finalTrackProgress[key]);
		}
	}

	/// <summary>
	/// When EpicDebugger.upgradeLevelsZero is false, the debugger's levels replace the working
	/// copy. Each track also gets the tier item for level/5+1; for example, level 7 gives t2 and
	/// level 0 gives t1.
	/// </summary>
	public void UpdatePlayer(King player)
	{
		if(!EpicDebugger.upgradeLevelsZero)
		{
			Dictionary<string, int> progress = new Dictionary<string, int>();

				for(int c = 0; c < tracks.Length; c++)
				{
					progress.Add(tracks[c], EpicDebugger.instance.upgradeLevels[c]);

					//award icons
					int iconIndex = EpicDebugger.instance.upgradeLevels[c] / largeIconInterval + 1;
					
					string itemName = "epic_" + tracks[c] + "_t" + iconIndex;

					player.AcquireItem(itemName);
				}

			player.UpgradeItems(progress, upgradeStats);
		}else
			player.UpgradeItems(trackProgress, upgradeStats);
	}

	/// <summary>
	/// Reads the first trackLength lines; column c holds the costs for tracks[c].
	/// </summary>
	void ParseTrackCosts()
	{
		trackCosts = new Dictionary<string, int[]>();

		string[] lines = ThroneRoom.instance.upgradeCosts.text.Split ('\n');

		for(int r = 0; r < trackLength; r++)
		{
			string[] rowSplit = lines[r].Split(',');

			for(int c = 0; c < tracks.Length; c++)
			{	
				string gear = tracks[c];

				if(!trackCosts.ContainsKey(gear))
					trackCosts.Add(gear, new int[trackLength]);
				

				trackCosts[gear][r] = int.Parse(rowSplit[c]);
			}
		}
	}

}
