/*
 * Holds scene-wide game state behind a static instance set in Awake: a string key-value store
 * seeded by Reset, the player spawned from a prefab, and an enemy slot array that grows when full.
 * Enemies enter through AddEnemy and leave through RemoveEnemy, which runs the overridable
 * OnEnemyRemoved and, once no slot is filled, OnAllEnemiesKilled. ForgetEnemy clears a slot
 * without those hooks. PlayerPrefs are flushed on pause and on destruction during quit, and
 * subclasses extend behaviour through the empty virtual hooks.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameData : MonoBehaviour
{
	public static GameData instance;

	public GameObject playerPrefab;
	public int monsterCap = 32;
	public int monsterCount;
	public float groundHeight = 0.1f;
	public bool gameRunning;

	/// <summary>
	/// Slots may hold null after removal; GetEnemies creates the array lazily with monsterCap
	/// entries.
	/// </summary>
	protected GameCharacter[] enemies;
	private GameCharacter player;
	private bool quitting;
	private Dictionary<string, string> values = new Dictionary<string, string>();

	/// <summary>
	/// Counts filled slots, unlike monsterCount, which in this class only AddEnemy changes.
	/// </summary>
	public int monsters
	{
		get
		{
			int count = 0;
			if(enemies != null)
			{
				foreach(GameCharacter enemy in enemies)
				{
					if(enemy != null)
					{
						count++;
					}
				}
			}
			return count;
		}
	}

	private void Awake()
	{
		instance = this;
		Reset();
	}

	private void OnEnable()
	{
		OnEnabled();
	}

	private void OnDestroy()
	{
		// Unity calls OnApplicationQuit before destroying objects at shutdown, so this flag limits
		// saving to teardown on quit rather than to scene changes.
		if(quitting)
		{
			Save();
		}
		Destroyed();
	}

	private void OnApplicationQuit()
	{
		quitting = true;
	}

	private void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			Save();
		}
	}

	protected virtual void OnEnabled()
	{
	}

	protected virtual void Destroyed()
	{
	}

	public virtual void Save()
	{
		PlayerPrefs.Save();
	}

	public virtual void OnAuthenticateSocialPlatform()
	{
	}

	public void Reset()
	{
		// Clears every key, then seeds the level so Get("Current Level") returns "1" instead of
		// null.
		values.Clear();
		values["Current Level"] = "1";
	}

	public string Get(string key)
	{
		string value;
		// A missing key leaves value null, so Get returns null rather than throwing.
		values.TryGetValue(key, out value);
		return value;
	}

	public void Set(string key, string value)
	{
		values[key] = value;
	}

	public GameCharacter CreatePlayer(Transform spawn)
	{
		GameObject go = (GameObject)Instantiate(playerPrefab, spawn.position, spawn.rotation);
		player = go.GetComponent<GameCharacter>();
		gameRunning = true;
		return player;
	}

	public GameCharacter GetPlayer()
	{
		return player;
	}

	public GameCharacter[] GetEnemies()
	{
		if(enemies == null)
		{
			enemies = new GameCharacter[monsterCap];
		}
		return enemies;
	}

	public GameObject[] GetEnemiesAsGameObjects()
	{
		List<GameObject> list = new List<GameObject>();
		foreach(GameCharacter enemy in GetEnemies())
		{
			if(enemy != null)
			{
				list.Add(enemy.gameObject);
			}
		}
		return list.ToArray();
	}

	public GameCharacter GetRandomEnemy(GameCharacter exclude)
	{
		List<GameCharacter> list = new List<GameCharacter>();
		foreach(GameCharacter enemy in GetEnemies())
		{
			if(enemy != null && enemy != exclude && !enemy.isDead)
			{
				list.Add(enemy);
			}
		}
		return list.Count > 0 ? list.GetRandomElement() : null;
	}

	public void AddEnemy(GameCharacter enemy)
	{
		GameCharacter[] list = GetEnemies();
		// Adding an enemy that is already present does nothing, so monsterCount counts it once.
		if(System.Array.IndexOf(list, enemy) >= 0)
		{
			return;
		}
		int index = 0;
		while(index < list.Length && list[index] != null)
		{
			index++;
		}
		// With every slot full, index equals the old length, and doubling (for example 32 to 64)
		// makes enemies[32] the first new slot. list still refers to the old array, so the write
		// below goes through enemies.
		if(index == list.Length)
		{
			System.Array.Resize(ref enemies, list.Length * 2);
		}
		enemies[index] = enemy;
		monsterCount++;
	}

	public void RemoveEnemy(GameCharacter enemy)
	{
		if(enemies == null)
		{
			return;
		}
		int index = System.Array.IndexOf(enemies, enemy);
		if(index >= 0)
		{
			OnEnemyRemoved(index);
		}
	}

	public void ForgetEnemy(GameCharacter enemy)
	{
		int index = enemies == null ? -1 : System.Array.IndexOf(enemies, enemy);
		if(index >= 0)
		{
			enemies[index] = null;
		}
	}

	protected virtual void OnEnemyRemoved(int index)
	{
		enemies[index] = null;
		// The slot is cleared first, so this count already excludes the removed enemy.
		if(monsters == 0)
		{
			OnAllEnemiesKilled();
		}
	}

	protected virtual void OnAllEnemiesKilled()
	{
	}

	public Entity[] FindEntitiesWithinOf(Entity entity, float range)
	{
		List<Entity> list = new List<Entity>();
		Vector3 position = entity.cachedPosition;
		foreach(Entity other in FindObjectsOfType(typeof(Entity)))
		{
			if(other == entity)
			{
				continue;
			}
			Vector3 difference = other.cachedPosition - position;
			difference.y = 0f;
			// This measures the horizontal gap between edges: centres 5 apart with sizes 1 and 0.5
			// give 3.5, which passes for range 3.5. Entities that aren't GameCharacters count as
			// size 0.
			if(difference.magnitude - SizeOf(entity) - SizeOf(other) <= range)
			{
				list.Add(other);
			}
		}
		return list.ToArray();
	}

	private static float SizeOf(Entity entity)
	{
		GameCharacter character = entity as GameCharacter;
		return character != null ? character.size : 0f;
	}
}
