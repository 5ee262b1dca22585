/*
 * The player's character. It reads and writes its stats to player.sav. On a new game it starts
 * asleep and runs a wake-up sequence. It records the tier equipped in each upgradeable slot and
 * decides whether a picked-up item replaces the one already equipped. The collectedItems list is
 * shared state: CacheStatValues fills it from the "CollectedItems" stat, CollectItem appends to
 * it, SaveStats writes it back, and SaveCollectedItems empties it. OnAwake stores this object in
 * the static instance, so the static Save can reach the king without a reference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class King : EpicCharacter
{
	public Texture2D pantsTexture;
	/// <summary>
	/// Holds the equipped tier for each upgradeable slot. UpdateGearLevels replaces it whole, so it
	/// stays null until OnStart has run.
	/// </summary>
	Dictionary<ItemSlot, int> currentGearLevels;

	protected override void OnAwake()
	{
		// Debug builds only: swaps the directional pad for debug controls. Unity's Destroy takes
		// effect at the end of the frame, so the attack's control refresh is invoked 0.01 s later,
		// once the pad component is gone.
		if(Debug.isDebugBuild && EpicDebugger.instance.debugControls)
		{
			gameObject.AddComponent<EpicDebugControls>();
			Destroy(GetComponent<DirectionalPadControls>());
			Invoke("RefreshControls", 0.01f);
			gameObject.layer = LayerMask.NameToLayer("NoColObjects"); //do not collide with enemies
			Time.timeScale = EpicDebugger.instance.debugTimeScale;
		}
		base.OnAwake();
		// Set after base.OnAwake. The static Save writes nothing while this is null.
		instance = this;
	}

	public void ReplenishHitpoints()
	{
		hitpoints = maxHitpoints;
	}

	public GameObject sleepEffectPrefab;
	GameObject sleepEffect;
	public Vector3 sleepEffectOffset;

	public bool wasDead
	{
		// Stored in the "State" stat as "dead" or "alive", so it travels with the save data. A
		// missing stat reads as not dead.
		get { return HasStat("State") && GetStat("State")=="dead"; }
		set { SetStat("State", value ? "dead" : "alive"); }
	}

	private void RefreshControls()
	{
		GetComponent<KingAttack>().RefreshControls();
	}

	ShadowPlane shadow;
	protected override bool catchFirstMovement { get { return true; } }

	protected override void CacheStatValues()
	{
		base.CacheStatValues();

		// The list is only replaced when the stat exists. Otherwise it keeps its current value,
		// which may be null.
		if(HasStat("CollectedItems"))
		{
			string collectedItemsString = GetStat("CollectedItems");
			collectedItems = new List<string>(StringTools.ParseCommaSeparatedList(collectedItemsString));
		}
	}
	protected override void SaveStats()
	{
		base.SaveStats();

		// A null or empty list leaves any existing stat untouched. Entries are joined with ", ",
		// so ["A","B"] is stored as "A, B".
		if(collectedItems != null && collectedItems.Count > 0)
		{
			string collectedItemsString = string.Join(", ", collectedItems.ToArray());
			SetStat("CollectedItems", collectedItemsString);
		}
	}

	void OnInventoryLoaded()
	{
	}

	public float treasureMultiplier
	{
		get
		{
			// While dead the multiplier is 1 whatever the stat says. When alive and the stat is
			// missing, it also defaults to 1.
			if(!isDead)
				return GetStatAsFloat("Treasure Multiplier", 1);
			else
				return 1;
		}
	}

	public void Load()
	{
		// The cast assumes player.sav holds a SerializableDictionary. OnStart checks SaveExists
		// before calling this.
		Load((SerializableDictionary<string, string>)SaveGame.LoadFromFile("player.sav"));
	}

	bool sleeping;

	public void StealPants()
	{
		// noPantsTexture is the model's own texture, captured in OnStart, so this puts back the
		// look the model had before pantsTexture was applied.
		skinnedMeshRenderer.material.mainTexture = noPantsTexture;
		Instantiate(stealPantsEffect, cachedPosition + stealPantsEffectOffset, Quaternion.identity);
	}

	Collector collector;

	protected override void OnStart()
	{
		base.OnStart();
		shadow = myTransform.FindComponent<ShadowPlane>();

		// Loading runs before UpgradeData.UpdatePlayer, so the upgrade pass applies to the loaded
		// stats.
		if(!EpicDebugger.loadingDisabled && SaveExists())
		{
			Load();
		}
		if(ThroneRoomData.Exists())
		{
			UpgradeData.instance.UpdatePlayer(this);
		}

		// When no game exists yet, the model's texture is kept as noPantsTexture and pantsTexture
		// is put on.
		if(!EpicSettings.gameExists
			&& !EpicDebugger.skipStartStuff)
		{
			noPantsTexture = skinnedMeshRenderer.material.mainTexture as Texture2D;
			skinnedMeshRenderer.material.mainTexture = pantsTexture;
		}

		// New game: the king lies asleep. He is uncontrollable and inactive, the sleep sound
		// loops, he faces yaw 270, a sleep effect is parented at sleepEffectOffset, and the shadow
		// follows the child transform named Bip01.
		if(EpicData.epicInstance.newGame && !EpicDebugger.skipStartStuff)
		{
			_controllable = false;
			isActive = false;
			sleeping = true;
			SoundManager.PlaySound(gameObject, "king-sleep-loop", true, 0);
			animation.Play("sleep", PlayMode.StopAll);
			myTransform.rotation = Quaternion.Euler(0,270,0);
			sleepEffect = Instantiate(sleepEffectPrefab) as GameObject;
			sleepEffect.transform.parent = myTransform;
			sleepEffect.transform.localPosition = sleepEffectOffset;
			shadow.UseAnotherTransformAsPosition = true;
			shadow.anotherTransform = myTransform.Find("Bip01");
		}
		else
		{
			_controllable = true;
		}

		collector = GetComponent<Collector>();

		// Runs after loading and upgrading, so the tiers reflect the gear actually equipped.
		UpdateGearLevels();
	}

	IEnumerator CelebrateCo()
	{
		yield return new WaitForSeconds(1);

		SoundManager.PlaySound(gameObject, "king-voice-positive", false, 0);
	}

	public void Celebrate()
	{
		StartCoroutine( CelebrateCo() );
	}

	protected override void Moved()
	{
		// Once awake, the method returns before base.Moved, so any movement after waking skips all
		// of this.
		if(!sleeping)
			return;

		base.Moved();

		// If a game exists, the king wakes himself through WakeUp. If not, the throne room intro
		// takes over, and controls stay off until WokenUp(true) is called.
		if(EpicSettings.gameExists)
		{
			sleeping = false;
			Destroy(sleepEffect);

			animation.CrossFade("wakeup", wakeupCrossFade);
			StartCoroutine( WakeUp() );
		}
		else
		{
			sleeping = false;
			ThroneRoom.instance.Intro();
		}
	}

	public float wakeupCrossFade = 0.3f;
	public int explodeGoldCap = 50;

	bool _controllable;
	public bool controllable { get { return _controllable; } }

	public static bool SaveExists()
	{
		return SaveGame.Exists("player.sav");
	}

	/// <summary>
	/// Called from outside the sleep sequence. With false it silences the sleep loop and plays the
	/// wake sound. With true it hands over control.
	/// </summary>
	public void WokenUp(bool enableControls)
	{
		Destroy(sleepEffect);

		if(!enableControls)
		{
			audio.Stop();
			audio.loop = false;
			audio.clip = null;
			SoundManager.PlaySound(gameObject, "king-wake-up", false, 0);
		}
		if(enableControls)
		{
			_controllable = true;
			isActive = true;
		}
	}

	/// <summary>
	/// Waits 1.2 times the crossfade (0.3 s gives 0.36 s), then checks once per frame until
	/// "wakeup" stops playing, and only then enables control.
	/// </summary>
	IEnumerator WakeUp()
	{
		audio.Stop();
		audio.loop = false;
		SoundManager.PlaySound(gameObject, "king-wake-up", false, 0);

		yield return new WaitForSeconds(wakeupCrossFade * 1.2f);

		animation.Stop("sleep");
		while(animation.IsPlaying("wakeup"))
		{
			yield return null;
		}
		isActive = true;
		_controllable = true;
	}

	/// <summary>
	/// An empty upgradeable slot counts as tier 0, except Armor, which counts as 1. For example, an
	/// empty Weapon gives 0 and empty Armor gives 1.
	/// </summary>
	public void UpdateGearLevels()
	{
		currentGearLevels = new Dictionary<ItemSlot, int>();
		foreach(ItemSlot slot in GetUpgradeableItemSlots())
		{
			EpicItem item = myInventory.GetEquipped(slot) as EpicItem;
			if(item != null)
			{
				currentGearLevels[slot] = item.tier;
			}
			else
			{
				currentGearLevels[slot] = (slot == ItemSlot.Armor) ? 1 : 0;
			}
		}
	}
	public void ReclaimItems(Item particularItem = null)
	{
		myInventory.ReclaimStolenItems(particularItem);
	}

	public string equipSound = "gear-equip";

	/// <summary>
	/// Needs UpdateGearLevels to have filled at least one slot. With no keys, index 0 is out of
	/// range.
	/// </summary>
	public ItemSlot GetRandomUpgradeableSlot()
	{
		List<ItemSlot> slots = new List<ItemSlot>(currentGearLevels.Keys);
		return slots[Random.Range(0, slots.Count)];
	}
	public int GetCurrentTierForSlot(ItemSlot slot)
	{
		// Throws KeyNotFoundException for a slot that GetUpgradeableItemSlots did not return.
		return currentGearLevels[slot];
	}

	public override void Reclaim(Item item)
	{
		base.Reclaim(item);
		// A non-EpicItem casts to null, and CollectItem ignores null.
		CollectItem(item as EpicItem);
	}

	public void CollectItem(EpicItem epicItem)
	{
		if(epicItem == null) return;

		if(collectedItems == null)
		{
			collectedItems = new List<string>();
		}
		// The name is recorded even when the item is thrown away below.
		collectedItems.Add(epicItem.name);

		if(epicItem.rigidbody != null) Destroy(epicItem.rigidbody);
		if(epicItem.collider != null) Destroy(epicItem.collider);

		EpicItem equipped = myInventory.GetEquipped(epicItem.slot) as EpicItem;

		SoundManager.PlaySound(gameObject, equipSound, false, 0);
		// The new item is kept if the slot is empty, its tier is at least the equipped tier, or
		// either tier is -1. With tier 2 equipped, a tier 3 item is added and the tier 2 item
		// removed, while a tier 1 item is destroyed.
		if(equipped == null || equipped.tier <= epicItem.tier || equipped.tier == -1 || epicItem.tier == -1)
		{
			myInventory.Add(epicItem);
			UpdateGearLevels();

			// The old item is removed only when both tiers are real. If either is -1, both stay in
			// the inventory.
			if(equipped != null && equipped.tier != -1 && epicItem.tier != -1)
			{
				myInventory.Remove(equipped);
			}

			//heal when you get armor
			if(epicItem.slot == ItemSlot.Armor)
			{
				RecoverHP(2);
			}

			((EpicAttack)baseAttack).RefreshEquippedWeapon();
		}
		else
		{
			//make it disappear
			Destroy(epicItem.gameObject);
		}

		// Runs on both branches. A Destroy issued above takes effect only at the end of the frame.
		epicItem.SetOnGround(false);
	}

	/// <summary>
	/// When a tier -1 item leaves a slot, the first inventory item for that slot with a real tier
	/// is equipped again before the base handling. The cast requires every listed item to be an
	/// EpicItem.
	/// </summary>
	public override void ItemUnequipped(Item item)
	{
		EpicItem epicItem = item as EpicItem;
		if(epicItem != null && epicItem.tier == -1)
		{
			foreach(Item itm in myInventory.GetItemList(false))
			{
				if(itm.slot == item.slot && ((EpicItem)itm).tier != -1)
				{
					myInventory.Equip(itm, false);
					break;
				}
			}
		}
		base.ItemUnequipped(item);
	}

	protected override bool canLoseHP { get { return vulnerable; } }
	protected override bool vulnerable
	{
		get
		{
			if(EpicDebugger.debug && EpicDebugger.instance.immortalKing)
				return false;

			return base.vulnerable;
		}
	}

	protected override void OnHitEntity(Entity entity)
	{
		base.OnHitEntity(entity);

		Item item = entity as Item;
		if(item != null)
		{
			EpicItem epicItem = item as EpicItem;
			if(item.rigidbody != null) Destroy(item.rigidbody);
			if(item.collider != null) Destroy(item.collider);

			EpicItem equipped = myInventory.GetEquipped(item.slot) as EpicItem;

			// Looser than CollectItem: an item that is not an EpicItem is always added, tier -1
			// gets no special case, the old item is not removed, and no sound plays.
			if(equipped == null || epicItem == null || equipped.tier <= epicItem.tier)
			{
				myInventory.Add(item);
				UpdateGearLevels();
			}
			else
			{
				//make it disappear
				Destroy(item.gameObject);
			}

			if(epicItem != null)
			{
				epicItem.SetOnGround(false);
			}
		}
	}

	protected override void OnOnDestroy()
	{
		base.OnOnDestroy();
	}

	public void AcquireItem(string name)
	{
		Item prefab = Item.Load(name);
		EpicItem epicItem = Instantiate(prefab) as EpicItem;

		epicItem.name = prefab.name;

		CollectItem(epicItem);
	}

	/// <summary>
	/// Order: analytics, the playerKilled flag, deleting the level save, a full wipe under
	/// permadeath, the dead state, reclaiming stolen items, then a gold burst.
	/// </summary>
	protected override float OnKilled()
	{
		EpicDebugControls.deathCount++;

		SerializableDictionary<string, string> values = new SerializableDictionary<string, string>();
		values.Add("Quest", EpicData.epicInstance.GetCurrentQuestName());
		values.Add("Adventure", CurrentGameData.instance.currentAdventure.name);
		Analytics.LogEvent("Player Died", false, values);

		CurrentGameData.instance.playerKilled = true;
		// The level save survives only while a quest is active and a boss exists.
		if(!EpicData.epicInstance.isQuestActive || !EpicBoss.exists)
		{
			LevelProperties.Delete();
		}

		wasKilled = true;
		CurrentGameData.instance.currentLevelProperties = null;

		if(EpicSettings.permadeath)
		{
			ThroneRoomData.Reset();
			CurrentGameData.Reset();
			SaveGame.DeleteAllFiles();
		}

		wasDead = true;

		ReclaimItems();

		// Integer half of the gold, capped: 7 gold drops 3, and 130 gold gives 65, capped to 50.
		int goldLimit = GetStatAsInt("Gold", 0) / 2;
		GetComponent<ExplodeItems>().Explode(Mathf.Min(goldLimit, explodeGoldCap), true);

		return base.OnKilled();
	}

	bool wasKilled;

	protected override void OnChangedHP(int amount)
	{
		base.OnChangedHP(amount);
	}

	float timeSinceLastHurr = 0;
	float timeToNextHurr = 0;

	protected override void OnUpdate()
	{
		base.OnUpdate();

		// A timer of 0 means unset. Each interval is drawn from 3 to 10 seconds.
		if(timeToNextHurr == 0)
			timeToNextHurr = Random.Range(3f, 10f);

		timeSinceLastHurr += Time.deltaTime;
		if(timeSinceLastHurr > timeToNextHurr)
		{
			timeSinceLastHurr = 0;
			timeToNextHurr = Random.Range(3f, 10f);

			// Debug auto-restart after more than five deaths: returns to the throne room, saves
			// with the collected items flushed, and clears game and level data.
			if(EpicDebugger.instance.debugControls
				&& EpicDebugControls.deathCount > 5
				&& RandomTilemap.instance != null)
			{
				EpicData.epicInstance.RestartGame(RandomTilemap.instance.gameObject, NextLocation.ThroneRoom, true);
				(EpicData.epicInstance.GetPlayer() as King).ReclaimItems();
				CurrentGameData.instance.previousQuest = null;
				Save(true);	//a new/deleted quest is active for analytics, and to remove the "last moment drama"
				GameData.instance.Reset();
				LevelProperties.Delete();
			}
		}

		Collectible.CollectAround(collector, 1);

		// reset player when they've fallen down the abyss
		if(myTransform.position.y < -3)
		{
			// Below y = -3 the fall costs a proportional share of HP, with a separate share in
			// casual mode. A survivor is put 1 unit above tile (0, 1), the shadow is reset, and
			// the controller is settled.
			EpicData.EnvironmentalDamage(this, proportionalFallDamage, casualProportionalFallDamage);

			// RandomTilemap.instance is dereferenced here and again below.
			if(RandomTilemap.instance.name.Contains("bridge"))
				SocialWrapper.CompleteAchivement("DW_EPIC_ADVENTURE_FALL_DOWN");


			if(hitpoints > 0)
			{
				myTransform.position = RandomTilemap.instance.GetTile(0, 1).transform.position + new Vector3(0, 1, 0);
				shadow.Restart();
				controller.SimpleMove(Vector3.zero);
			}
			else
			{
				Die();
			}
		}

		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.N))
		{
			foreach(GameCharacter c in GameData.instance.GetEnemies())
				if(c!=null) c.Die();
		}
		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.V))
		{
			ReduceHP(1);
		}
		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.F))
		{
			RecoverHP(1);
		}
		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Alpha0))
		{
			SetStat("Gold", "0");
		}
	}

	public float proportionalFallDamage = 0.3f;
	public float casualProportionalFallDamage = 0.2f;

	protected override void LevelGained()
	{
		base.LevelGained();

		// Every level-up refills HP to the new maximum.
		hitpoints = maxHitpoints;
	}

	void OnApplicationPause(bool paused)
	{
		// Skipped in the editor and during a quest. On iPhone, stolen items are reclaimed before
		// saving.
		if(paused && !Application.isEditor && !EpicData.epicInstance.isQuestActive)
		{
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				ReclaimItems();
			}
			
			Save();
		}
	}

	void OnApplicationQuit()
	{
		if(!EpicData.epicInstance.isQuestActive)
		{
			ReclaimItems();
			Save();
		}
	}

	/// <summary>
	/// Categories are mapped to slots. Any unmatched category keeps the Armor default, and empty
	/// slots are skipped.
	/// </summary>
	public void UpgradeItems(Dictionary<string, int> levels, Dictionary<string, float[]> stats)
	{
		foreach(string category in levels.Keys)
		{
			ItemSlot slot = ItemSlot.Armor;
			switch(category)
			{
			case "sword":	slot = ItemSlot.Weapon;	break;
			case "shield":	slot = ItemSlot.Shield;	break;
			case "armor":	slot = ItemSlot.Armor;	break;
			case "crown":	slot = ItemSlot.Helm;	break;
			}

			if(myInventory.GetEquipped(slot)!=null)
			{
				(myInventory.GetEquipped(slot) as EpicItem).SetItemLevel(levels[category], stats[category]);
			}
		}

		// check to update the hp (when you die and get a new weapon with more hp)
		if(CurrentGameData.instance.playerKilled)
		{
			hitpoints = maxHitpoints;
			CurrentGameData.instance.playerKilled = false;
			UIBase.instance.UpdatePlayerHitpoints();
		}
	}

	List<string> collectedItems;

	/// <summary>
	/// Runs only if something was collected since the last flush. It records the names of all
	/// currently equipped items, not the collected list, into the throne room data, then clears the
	/// list and the stat.
	/// </summary>
	public void SaveCollectedItems()
	{
		if(collectedItems != null && collectedItems.Count > 0)
		{
			ThroneRoomData troomData = ThroneRoomData.Load();
			foreach(Item item in myInventory.GetAllEquippedItems())
			{
				if(item!=null) troomData.AddCollectedItem(item.name);
			}
			collectedItems.Clear();

			RemoveStat("CollectedItems");
		}
	}

	/// <summary>
	/// Does nothing when debug loading is disabled or no King has awoken. With saveItems, the flush
	/// runs before player.sav is written.
	/// </summary>
	public static void Save(bool saveItems = false)
	{
		if(EpicDebugger.debug && EpicDebugger.instance.disableLoading)
			return;

		if(instance != null)
		{
			if(saveItems)
			{
				instance.SaveCollectedItems();
			}

			SaveGame.SaveToFile(instance.GetSaveData(), "player.sav");
		}
	}

	Texture2D noPantsTexture;
	static King instance;

	public GameObject stealPantsEffect;
	public Vector3 stealPantsEffectOffset;
}
