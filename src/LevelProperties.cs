/*
 * Snapshot of the current level, written to and read from game.sav through SaveGame. Custom
 * ISerializable code writes each field by name and records every name in "entries". That list lets
 * the reading constructor skip optional fields a save lacks. Enums are stored as strings, the data
 * dictionary as parallel key and value arrays, and the adventure by name, resolved again through
 * LevelStructure. EnemyData and TileData write their own fields the same way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class LevelProperties : ISerializable
{
    /** General **/
    public int levelNumber = 0;
    public string questName;
    public int enemyCount = 0;
    public int phase = 0;

    /** Chest **/
    public string chestType;
    public int randomType;
    public ItemSlot chestItemSlot;

	public Dictionary<string, string> data;

    /** Tilemap **/
    public string levelType;
    public string enemyGroup;
    public string[] bossModifiers;
	public string lastGroup; // used for throne room bosses

	public bool adventureCompleted;
	public Adventure currentAdventure;
	public bool questCompleted = false;
	public bool treasureOpened = false;

    /** Stuff found on the level; enemies, tiles **/
    public EnemyData[] enemies;
    public TileData[,] tiles;

	/// <summary>
	/// Held during GetObjectData so that AddValue can both write a value and record its name.
	/// </summary>
	private SerializationInfo info;
	private List<string> entries;

	/// <summary>
	/// Creates empty entries and data so that GetObjectData can run on a fresh instance.
	/// </summary>
	public LevelProperties ()
	{
		if (entries == null)
			entries = new List<string>();
		
		if (data == null)
			data = new Dictionary<string, string>();
	}

	public LevelProperties (SerializationInfo info, StreamingContext context)
	{
		// Every save must contain "entries". SerializationInfo.GetValue throws
		// SerializationException for any name that is missing.
		string[] serEntries = (string[])info.GetValue("entries", typeof(string[]));
		entries = new List<string>(serEntries);

		levelNumber = (int)info.GetValue("levelNumber", typeof(int));
		questName = (string)info.GetValue("questName", typeof(string));
		enemyCount = (int)info.GetValue("enemyCount", typeof(int));
		phase = (int)info.GetValue("phase", typeof(int));

		chestType = (string)info.GetValue("chestType", typeof(string));
		randomType = (int)info.GetValue("randomType", typeof(int));
		string chestItemSlotString = (string)info.GetValue("chestItemSlot", typeof(string));
		// Parsed by member name. A name with no matching ItemSlot makes Enum.Parse throw.
		chestItemSlot = (ItemSlot)Enum.Parse(typeof(ItemSlot), chestItemSlotString);

		string[] dataKeys = (string[])info.GetValue("dataKeys", typeof(string[]));
		string[] dataValues = (string[])info.GetValue("dataValues", typeof(string[]));
		data = new Dictionary<string, string>();
		// Pairs keys and values by index, which matches the single loop that filled both arrays on
		// save.
		for(int i = 0; i < dataKeys.Length; ++i)
			data.Add(dataKeys[i], dataValues[i]);

		levelType = (string)info.GetValue("levelType", typeof(string));
		enemyGroup = (string)info.GetValue("enemyGroup", typeof(string));
		enemies = (EnemyData[])info.GetValue("enemies", typeof(EnemyData[]));
		tiles = (TileData[,])info.GetValue("tiles", typeof(TileData[,]));

		// Only bossModifiers, lastGroup and treasureOpened are optional. Every other read requires
		// its name to be present.
		if(entries.Contains("bossModifiers"))
			bossModifiers = (string[])info.GetValue("bossModifiers", typeof(string[]));
		if(entries.Contains("lastGroup"))
			lastGroup = (string)info.GetValue("lastGroup", typeof(string));

		// LevelStructure.instance must exist when a level save is read.
		currentAdventure = LevelStructure.instance.GetAdventure( (string)info.GetValue("currentAdventure", typeof(string)) );

		questCompleted = (bool)info.GetValue("questCompleted", typeof(bool));
		if(entries.Contains("treasureOpened"))
			treasureOpened = (bool)info.GetValue("treasureOpened", typeof(bool));
	}

    /** Static functions **/

    public static bool Exists()
    {
        // With debug loading disabled, Exists is false, so Delete does nothing, Load returns a
        // fresh instance, and Save returns early.
        if (EpicDebugger.debug && EpicDebugger.loadingDisabled) return false;
        return SaveGame.Exists("game.sav");
    }

    public static void Delete()
    {
        if (LevelProperties.Exists())
            SaveGame.DeleteFile("game.sav");
    }

    public static LevelProperties Load()
    {
        if(EpicDebugger.debug && EpicDebugger.loadingDisabled) return new LevelProperties();
        return (LevelProperties) SaveGame.LoadFromFile("game.sav");
    }

    public void Save()
    {
        if(EpicDebugger.debug && EpicDebugger.loadingDisabled) return;

		SaveGame.SaveToFile( this, "game.sav" );
    }

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		if (info == null)
			return;

		this.info = info;
		// Cleared first so that only the names written by this call are listed. "entries" itself
		// is added directly at the end, so it never lists itself.
		entries.Clear();

		AddValue("levelNumber", levelNumber, typeof(int));
		AddValue("questName", questName, typeof(string));
		AddValue("enemyCount", enemyCount, typeof(int));
		AddValue("phase", phase, typeof(int));

		AddValue("chestType", chestType, typeof(string));
		AddValue("randomType", randomType, typeof(int));
		AddValue("chestItemSlot", chestItemSlot.ToString(), typeof(string));

		string[] dataKeys = new string[data.Keys.Count];
		string[] dataValues = new string[data.Values.Count];
		int i = 0;
		foreach(string key in data.Keys)
		{
			dataKeys[i] = key;
			dataValues[i] = data[key];
			++i;
		}

		AddValue("dataKeys", dataKeys, typeof(string[]));
		AddValue("dataValues", dataValues, typeof(string[]));

		AddValue("levelType", levelType, typeof(string));
		AddValue("enemyGroup", enemyGroup, typeof(string));
		AddValue("enemies", enemies, typeof(EnemyData[]));
		AddValue("tiles", tiles, typeof(TileData[,]));
		AddValue("lastGroup", lastGroup, typeof(string));

		// currentAdventure must be set before saving, since its name is read here.
		AddValue("currentAdventure", currentAdventure.name, typeof(string));

		// Left out when null. The reader checks entries before reading it.
		if(bossModifiers != null)
			AddValue("bossModifiers", bossModifiers, typeof(string[]));

		AddValue("questCompleted", questCompleted, typeof(bool));
		AddValue("treasureOpened", treasureOpened, typeof(bool));

		info.AddValue("entries", entries.ToArray(), typeof(string[]));
	}

	void AddValue(string entry, System.Object value, Type type)
	{
		entries.Add(entry);
		info.AddValue(entry, value, type);
	}

    /** Sub-classes **/

    [Serializable]
    public class EnemyData : ISerializable
    {
		public string name;
        public float x;
        public float y;
        public float z;

        public EpicEnemyHat hat;

        public EnemyData()
		{}

		public EnemyData(SerializationInfo info, StreamingContext context) 
		{
			name = (string) info.GetValue("name", typeof(string));
			x = (float) info.GetValue("x", typeof(float));
			y = (float) info.GetValue("y", typeof(float));
			z = (float) info.GetValue("z", typeof(float));
			// The hat is stored as its EpicEnemyHat member name and parsed back by name.
			hat = (EpicEnemyHat )Enum.Parse(typeof(EpicEnemyHat), (string) info.GetValue("hat", typeof(string)));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			if(info == null) return;
			info.AddValue("name", name, typeof(string));
			info.AddValue("x", x, typeof(float));
			info.AddValue("y", y, typeof(float));
			info.AddValue("z", z, typeof(float));
			info.AddValue("hat", hat.ToString(), typeof(string));
		}

		public UnityEngine.Vector3 position 
		{
			get { return new UnityEngine.Vector3(x, y, z); }
			set { x = value.x; y = value.y; z = value.z; }
		}
    }

    [Serializable]
    public class TileData : ISerializable
    {
        public int number;
        public bool blocked;
        public int rock;
		public string special;

        public TileData()
		{}

		public TileData(SerializationInfo info, StreamingContext context) 
		{
			number = (int) info.GetValue("number", typeof(int));
			blocked = (bool) info.GetValue("blocked", typeof(bool));
			rock = (int) info.GetValue("rock", typeof(int));
			special = (string) info.GetValue("special", typeof(string));
		}
		
        public void GetObjectData(SerializationInfo info, StreamingContext context) 
		{
			if(info == null) return;
			info.AddValue("number", number, typeof(int));
			info.AddValue("blocked", blocked, typeof(bool));
			info.AddValue("rock", rock, typeof(int));
			info.AddValue("special", special, typeof(string));
		}
    }
}
