/*
 * Spawns loot from an object when it is hit or destroyed. Explode starts the SpawnCollectibles
 * coroutine, which turns a treasure amount into prefab paths using a cumulative reward table and
 * size tiers. SpawnItem then pulls each path from the object pool and gives it force, a rigidbody
 * and a collider. SpawnItems draws a fixed item list without repeats, and an item stored with
 * AddItem is pushed out when the death flag matches dropOnDeath. CreateRewardTable and
 * GetCollectibleNames are static, so quest handlers reuse them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExplodeItems : MonoBehaviour {
	
	public Vector3 offset = new Vector3(0.0f, 0.6f, 0.0f);
	public float distance = 1.0f;
	public float treasureMultiplier = 0.0f;
	
	public float forceMultiplier = 1.0f;
	/// <summary>
	/// Index into EpicData collectibleSizes where the size search starts; -1 starts from the last
	/// entry.
	/// </summary>
	public int maxSize = -1; //-1 = not set
	
	public bool chest = false;
	
	public int onDeathExperience = 0;
	public float sphereHeight = 0.9f;
	
	public bool spawnOverTime = false;
	public float spawnDelay = 0.275f;
	
	[System.Serializable]
	public class Reward
	{
		public float probability;
		public string name;
	}
	public Reward[] rewards;
	/// <summary>
	/// Keys are running sums of reward probabilities, so each key is the upper bound of that
	/// reward's range.
	/// </summary>
	private Dictionary<float, string> rewardTable;
	
	public string onDeathCollectible;
	
	public int minItems;
	public int maxItems;
	public string[] items;
	

	private GameObject tempItem;
	private LostTempItem lostTempItem;
	public delegate void LostTempItem(GameObject item);
	
	public bool dropOnDeath = false;
	public bool spawnItemsOnEveryHit = false;
	
	public EpicEnemy[] monsters;
	
	void Awake()
	{
		rewardTable = CreateRewardTable(rewards);
	}
	
	/// <summary>
	/// Example: probabilities 0.5, 0.3 and 0.2 give keys 0.5, 0.8 and 1.0. A reward with
	/// probability 0 repeats the previous sum, and Dictionary.Add throws on that duplicate key.
	/// </summary>
	public static Dictionary<float, string> CreateRewardTable(Reward[] rewards)
	{
		Dictionary<float,string> rewardTable = new Dictionary<float, string>();
		float probabilityCounter=0;
		foreach(Reward reward in rewards) {
			// Create a new probability range for this reward
			probabilityCounter = probabilityCounter + reward.probability;
			rewardTable.Add(probabilityCounter, reward.name);	
		}
		
		return rewardTable;
	}
	
	string GetRewardName(float number)
	{
		return GetRewardName(number, rewardTable);
	}
	
	/// <summary>
	/// Walks the keys in the dictionary's enumeration order and returns the first name whose key
	/// exceeds number. For example, 0.65 against keys 0.5, 0.8 and 1.0 returns the second reward.
	/// If no key is larger, the last name seen is returned, and an empty table gives null.
	/// </summary>
	static string GetRewardName(float number, Dictionary<float, string> rewardTable)
	{
		// Find our reward
		string rewardName = null;
		foreach(float key in rewardTable.Keys)
		{
			rewardName = rewardTable[key];
			
			if(number < key)
				return rewardName;
		}
		
		return rewardName;
	}
	
	public void AddItem(GameObject item, LostTempItem lostTempItem)
	{
		tempItem = item;
		this.lostTempItem = lostTempItem;
	}
	
	/// <summary>
	/// Example: multiplier 0.5 and a treasure amount of 7 give ceil(3.5) = 4. With min 5 the result
	/// is 5.
	/// </summary>
	public int GetAmount(int min) {
		return Mathf.Max(Mathf.CeilToInt(treasureMultiplier * EpicData.epicInstance.GetTreasureAmount()),  min);
	}
	
	public void Explode(int min) {
		int amount = GetAmount(min);
		
		Explode(amount, true);
	}
	
	/// <summary>
	/// Each pass draws a reward and spends part of the remaining amount until nothing is left.
	/// Rewards listed in rewardsWithSizes take the highest-index size tier, at or below searchSize,
	/// whose number fits what remains. Other rewards cost 1 and use "_small". Example with tier
	/// numbers 1, 5 and 10 and amount 12: 10 leaves 2, then 1 and 1, giving three prefabs.
	/// </summary>
	public static string[] GetCollectibleNames(int amount, Dictionary<float, string> rewardTable, int maxSize, bool spawnSmaller) {
		List<string> spawnedObjects = new List<string>();	
		int spawnedAmount = amount;
		while(spawnedAmount > 0)
		{
			string rewardName = GetRewardName(Random.value, rewardTable);
			
			bool found = false;
			foreach(string collectibleWithSize in EpicData.epicInstance.rewardsWithSizes)
			{
				if(collectibleWithSize == rewardName)
				{
					found = true;
					break;
				}
			}
			
			string sizePostfix = "_small";
			if(found)
			{
				NumberStringPair[] collectibleSizes = EpicData.epicInstance.collectibleSizes;
				
				bool substracted = false;
				
				// If we are going to need to spawn a lot of collectible, skip the default (power 0).
				if(maxSize == 0 && amount > 20 )
					maxSize = 1;
				
				if(maxSize == 1 && amount > 100 )
					maxSize = 2;
				
				int searchSize = maxSize >= 0 ? maxSize : collectibleSizes.Length-1;
			
				for(int n = searchSize;n >= 0;n --)
				{
					if(collectibleSizes[n].number <= spawnedAmount)
					{
						// With spawnSmaller, each fitting tier is accepted only 15% of the time,
						// so the search tends to fall through to smaller tiers.
						bool notSmaller = !spawnSmaller || Random.value < 0.15f;
						
						if(notSmaller)
						{
							spawnedAmount -= collectibleSizes[n].number;
							sizePostfix = "_" + collectibleSizes[n].name;
							substracted = true;
							break;
						}
					}
				}
				
				// When no tier was taken, the amount still drops by one and the "_small" postfix
				// stays. This guarantees the loop ends.
				if(!substracted)
				{
					spawnedAmount --;
				}
			}
			else{
				spawnedAmount --;
			}
			
			// A null or empty reward name still uses up amount but adds no prefab.
			if(!string.IsNullOrEmpty(rewardName))
				spawnedObjects.Add("Prefabs/Collectibles/" + rewardName + sizePostfix);
		}
		
		return spawnedObjects.ToArray();
	}
	
	/// <summary>
	/// On death with onDeathCollectible set, onDeathExperience worth of that collectible spawns
	/// first and all at once. The regular rewards follow, waiting spawnDelay after each one when
	/// spawnOverTime is set.
	/// </summary>
	public IEnumerator SpawnCollectibles(int amount, bool onDeath)
	{
		string[] collectiblesToSpawn;
		if(onDeath && !string.IsNullOrEmpty(onDeathCollectible))
		{
			Dictionary<float, string> onDeathRewards = new Dictionary<float, string>();
			onDeathRewards.Add(1, onDeathCollectible);
			
			collectiblesToSpawn = GetCollectibleNames(onDeathExperience, onDeathRewards, maxSize, spawnSmaller);
			foreach(string collectible in collectiblesToSpawn)
			{
				SpawnItem(collectible);
			}
		}
		
		collectiblesToSpawn = GetCollectibleNames(amount, rewardTable, maxSize, spawnSmaller);
		foreach(string collectible in collectiblesToSpawn) {
			SpawnItem(collectible);
			
			if(spawnOverTime)
				yield return new WaitForSeconds(spawnDelay);
		}
	}
	 
	public void SpawnCustomItems(int amount, string prefab)
	{
		for (int i = 0; i < amount; i++) {
			SpawnItem(prefab);
		}
	}
	
	public void SpawnItems(OnDestoyCallback.GameObjectDestroyed destroyedCallback=null) {
		if(items == null || items.Length == 0)
			return;
		
		// The integer Random.Range excludes its maximum, so the +1 makes maxItems reachable.
		int amount = Random.Range(minItems, maxItems + 1);
		
		List<string> temp = new List<string>(items);
		
		// Each draw removes the chosen name from the copy, so no list entry spawns twice.
		for (int i = 0; i < amount; i++) {
			int index = Random.Range(0, temp.Count);
			SpawnItem(temp[index], destroyedCallback);
			temp.RemoveAt(index);
		}
	}
	
	public void SpawnMonster(string monsterName) {
		// The current adventure's chest enemy postfix is appended before the prefab is loaded from
		// Resources.
		monsterName += CurrentGameData.instance.currentAdventure.chestEnemyPostFix;
		EpicEnemy monsterToSpawn = (EpicEnemy)Resources.Load("Prefabs/Characters/" + monsterName, typeof(EpicEnemy));
		SpawnMonster(monsterToSpawn);
	}
	
	public void SpawnMonster(EpicEnemy monster)
	{
		EpicEnemy spawnedMonster = (EpicEnemy)Instantiate(monster, transform.position + offset, Quaternion.identity);
		spawnedMonster.transform.parent = RandomTilemap.instance.transform;
		spawnedMonster.OnLevelStarted(true);
	}
	
	/// <summary>
	/// Each read rolls every axis independently between customForceMin and customForceMax.
	/// </summary>
	Vector3 customForce
	{
		get
		{
			return new Vector3(
				Random.Range(customForceMin.x, customForceMax.x),
				Random.Range(customForceMin.y, customForceMax.y),
				Random.Range(customForceMin.z, customForceMax.z)
			);
		}
	}
	
	public Vector3 customForceMin;
	public Vector3 customForceMax;
	
	public bool useCustomForce = false;
	
	public bool spawnSmaller = false;
	
	/// <summary>
	/// The random offset lies inside a sphere of radius distance, with its height scaled by
	/// sphereHeight. Chests get no added rigidbody or collider and are told EndedCarrying instead.
	/// The force is turned into this object's local frame and scaled by forceMultiplier.
	/// </summary>
	void SpawnItem(string prefab, OnDestoyCallback.GameObjectDestroyed destroyedCallback=null){
		
		Vector3 randomOffset = Random.insideUnitSphere * distance;
		randomOffset.y *= sphereHeight;
		
		GameObject spawnedItem = ObjectPool.Instantiate(prefab, transform.position + offset + randomOffset, Quaternion.Euler(EpicData.epicInstance.collectibleRotation));
		spawnedItem.transform.parent = EpicLevel.currentRoom.transform;
		
		Collectible collectible = spawnedItem.GetComponent<Collectible>();
		if(collectible != null)
			collectible.SetDefaultRotation();
		
		Chest chest = spawnedItem.GetComponent<Chest>();
		
		if(chest == null && spawnedItem.rigidbody == null)
			spawnedItem.AddComponent<Rigidbody>();
		
		if(spawnedItem.rigidbody != null)
		{
			Vector3 force;
			if(useCustomForce)
				force = customForce;
			else
				force = EpicData.epicInstance.GetExplosionForce(this.chest, spawnedItem.name);
			
			spawnedItem.rigidbody.AddForce(transform.TransformDirection(force * forceMultiplier));
			spawnedItem.rigidbody.freezeRotation = true;
		}
		
		spawnedItem.transform.localScale = Vector3.one;
		
		if(chest == null && spawnedItem.collider == null)
		{
			SphereCollider sphere = spawnedItem.AddComponent<SphereCollider>();
			// Expects an Item component on any spawned non-chest that arrives without a collider.
			// The radius is only ever raised to minimumColliderSize, never lowered.
			float size = spawnedItem.GetComponent<Item>().minimumColliderSize;
			if(size > sphere.radius)
			{
				sphere.radius = size;
			}
		}
		if(chest != null)
			chest.EndedCarrying();
		
		EpicItem epicItem = spawnedItem.GetComponent<EpicItem>();
		if(epicItem != null)
			epicItem.SetOnGround(true);
		
		// The given callback replaces any callback already on the item's OnDestoyCallback.
		if(destroyedCallback != null)
		{
			OnDestoyCallback destroyed = spawnedItem.GetComponent<OnDestoyCallback>();
			if(destroyed == null)
			{
				destroyed = spawnedItem.AddComponent<OnDestoyCallback>();
			}
			destroyed.callback = destroyedCallback;
		}
	}
	
	public bool HasCarriedItem()
	{
		return tempItem != null;
	}
	
	/// <summary>
	/// Requires a stored item. The item is reparented to the tilemap and gets a collider, scale 1
	/// and, unless it is a chest, a push out. The lostTempItem callback runs once and is cleared,
	/// and the item is marked as no longer grabbed.
	/// </summary>
	public void DropCarriedItem()
	{
		// Reset item's parent
		tempItem.transform.parent = RandomTilemap.instance.transform;
		
		// Reset item's collider
		if(tempItem.collider == null) {
			SphereCollider sphere = tempItem.AddComponent<SphereCollider>();
			float size = tempItem.GetComponent<Item>().minimumColliderSize;
			if(size > sphere.radius) {
				sphere.radius = size;
			}
		}
		
		Collectible c = tempItem.GetComponent<Collectible>();
		
		// Reset item's scale
		tempItem.transform.localScale = Vector3.one;
		if(tempItem.GetComponent<Chest>() == null)
		{
			// Reset item's rigidbody
			if(tempItem.rigidbody == null)
				tempItem.AddComponent<Rigidbody>();

			tempItem.rigidbody.freezeRotation = true;
			
			// Apply force to spit the item out
			tempItem.rigidbody.AddForce(transform.TransformDirection(EpicData.epicInstance.GetExplosionForce(chest, null) * forceMultiplier));
		}
		
		if(lostTempItem != null)
		{
			lostTempItem(tempItem);
			lostTempItem = null;
		}
		
		if(c != null)
		{
			c.Grabbed(false);
		}
		
		tempItem = null;
	}
	
	/// <summary>
	/// The stored item drops only when onDeath equals dropOnDeath. With dropOnDeath true it drops
	/// on death; with it false it drops on non-death hits.
	/// </summary>
	public void Explode(int amount, bool onDeath, OnDestoyCallback.GameObjectDestroyed destoyedCallBack=null) 
	{	
		StartCoroutine(SpawnCollectibles(amount, onDeath));
		
		if(onDeath || spawnItemsOnEveryHit)
			SpawnItems(destoyedCallBack);
		
		if(tempItem != null && dropOnDeath == onDeath) {
			DropCarriedItem();
		}
	}
}
