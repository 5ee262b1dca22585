/*
 * Builds a grid level of tile prefabs, then places chests, flags, breakables, rocks and enemies on
 * it. The content comes either from fresh random rolls or from a saved LevelProperties record
 * being replayed. Start drives the order: it creates or loads levelProperties and resolves the
 * quest, then calls CreateMap to fill map, blockedMap and the spawn tile lists. It then snapshots
 * the enemy spawn tiles, spawns the first enemies and saves a new level. The loadLevel flag, set
 * through LoadLevel before Start, switches each stage between writing data and reading it back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

// Randomly generates the current level and places entities according to level data
public class RandomTilemap : EpicLevel
{
    /// <summary>
    /// Grid size in tiles: x is the number of columns along world x, y the number of rows along
    /// world z. Every array in this class is allocated with these dimensions.
    /// </summary>
    public Point size = new Point(3, 4);
    public string tileset;
    // This maybe ought to come from the individual tilesets,
    // some will have more variations than others
    public int breakableVariations = 2;
    /// <summary>
    /// Color.clear is the marker for using the scene's own ambient light instead of this value.
    /// </summary>
    public Color levelAmbientColor = Color.clear;
    /// <summary>
    /// Weights indexed by normal tile number; CreateMap passes them to createdLevel.GetRandomTile
    /// to choose a tile number for each free cell without a forced rock.
    /// </summary>
    public float[] normalTileProbabilities = new float[] { 0f, 0.6f, 0.2f, 0.2f };
    /// <summary>
    /// Number of distinct blocked tile prefabs; zero stops CreateMap from adding any random blocked
    /// tiles.
    /// </summary>
    public int blockedTileVariants = 3;
    /// <summary>
    /// Upper limit per normal tile number; a roll that would go over it falls back to tile number
    /// 1. With the defaults, the third tile rolled as number 2 becomes number 1.
    /// </summary>
    public int[] tileMaxCounts = new int[]{ 0, int.MaxValue, 2, 2 };
    /// <summary>
    /// Tile GameObjects by grid position, filled by CreateMap and read by every lookup and path
    /// method.
    /// </summary>
    private GameObject[,] map;
    /// <summary>
    /// True for cells whose TileData is blocked; other things that make a tile unwalkable, such as
    /// breakables and the fireplace, are not recorded here.
    /// </summary>
    private bool[,] blockedMap;
    private bool hasRocks;
    /// <summary>
    /// Static handle to the most recently awakened tilemap, set in OnAwake.
    /// </summary>
    public static RandomTilemap instance;
    private List<GameObject> obstacles;
    /// <summary>
    /// Spawn tiles still unused; CreateEnemy removes a tile once an enemy is placed on it.
    /// </summary>
    private List<GameObject> enemySpawnTiles;
    private List<GameObject> bossSpawnTiles;
    /// <summary>
    /// Snapshot of enemySpawnTiles taken right after CreateMap, used to refill the list in
    /// ResetSpawnTiles and CreateEnemy.
    /// </summary>
    private List<GameObject> originalEnemySpawnTiles;
    private int maxBreakables = 3;
    /// <summary>
    /// Grid points chosen as enemy spawns, collected while CreateMap reads the quest map and rolls
    /// tiles, before tile objects exist.
    /// </summary>
    private List<Point> enemySpawnPoints;
    private List<Point> bossSpawnPoints;
    private float elapsedTime = 0;
    private bool boss;
    /// <summary>
    /// Chosen treasure spawn, or null when the quest map has no treasure cells.
    /// </summary>
    private Point treasureLocation = null;
    private int _currentLevel = 0;
    private Rect _levelBoundaries;
    private bool gatesOpen;
    private LevelProperties levelProperties;
    /// <summary>
    /// Set by LoadLevel before Start so that Start, CreateMap, CreateEnemies and SpawnEnemy replay
    /// saved data; Start sets it back to false when it finishes.
    /// </summary>
    private bool loadLevel;
    /// <summary>
    /// Level rolled by LevelStructure for a new level; only assigned and read on the non-loading
    /// path.
    /// </summary>
    private LevelStructure.SingleLevel createdLevel;
    /// <summary>
    /// Spawn tiles holding an immobile enemy; IsFreeToSpawnTo rejects them until FreeSpawnTile
    /// removes them.
    /// </summary>
    private List<GameObject> immobileSpawns;
    private int breakableCount;
    /// <summary>
    /// Built on the first GetPath call and kept for later calls.
    /// </summary>
    private PathFinder finder;
    /// <summary>
    /// Enemies spawned by the latest SpawnEnemies or SpawnWaveEnemy call; SpawnEnemy appends only
    /// when the list exists.
    /// </summary>
    private List<EpicEnemy> lastSpawnedEnemies;
    /// <summary>
    /// Last EpicEnemy created by SpawnEnemy; CreateEnemies reads it right after a load spawn to
    /// restore the saved hat.
    /// </summary>
    private EpicEnemy previouslySpawnedEnemy;

    public RandomTilemap()
    {
    }

    public int currentLevel
    {
        get { return _currentLevel; }
        set { _currentLevel = value; }
    }

    /// <summary>
    /// Returns levelAmbientColor when one was set, otherwise the current RenderSettings ambient
    /// light.
    /// </summary>
    public override Color ambientColor
    {
        get
        {
            if (levelAmbientColor != Color.clear)
            {
                return levelAmbientColor;
            }
            return RenderSettings.ambientLight;
        }
    }

    /// <summary>
    /// Bomb chests use one fixed prefab path; other chests load the prefab named by the level's
    /// chestType plus postfix. levelProperties must already be set by Start before this is called.
    /// </summary>
    public GameObject GetChestPrefab(bool isBombChest, string postfix)
    {
        return (GameObject)Resources.Load(isBombChest ? "Prefabs/Objects/epic_bombbox" : levelProperties.chestType + postfix, 
            typeof(GameObject)); 
    }

    public Rect levelBoundaries
    {
        get
        {
            return _levelBoundaries;
        }
    }

    /// <summary>
    /// Overwrites the static instance each time a tilemap awakes, so the last one awakened is the
    /// one other code reaches.
    /// </summary>
    protected override void OnAwake()
    {
        instance = this;
    }

    public GameObject[] GetObstacles()
    {
        return obstacles.ToArray();
    }

    /// <summary>
    /// Returns the tile of the unblocked orthogonal neighbour of from that lies closest to to. When
    /// no such neighbour exists it falls back to the from tile itself, or to null if from is null.
    /// </summary>
    public GameObject FindNonBlockedTowards(Point from, Point to)
    {
        Point target = FindFreeTileAround(from, to);
        if (target == null)
        {
            			ZenderixDebug.LogWarning("Target is null");
            return from == null ? null : map[from.x, from.y];
        }

        return map[target.x, target.y];
    }

    /// <summary>
    /// Converts both characters to grid points through the tile colliders they stand in. A
    /// character that is on no tile gives a null point, and the point overload then returns null or
    /// the from tile.
    /// </summary>
    public GameObject FindNonBlockedTowards(GameCharacter from, GameCharacter to)
    {
        Point fromPoint = GetCharacterPoint(from);
        Point toPoint = GetCharacterPoint(to);
        return FindNonBlockedTowards(fromPoint, toPoint);
    }
    
    /// <summary>
    /// Bounds are checked first so that callers can probe cells around the edge without indexing
    /// outside blockedMap.
    /// </summary>
    public bool IsBlocked(int x, int y)
    {
        if (IsWithinMap (x, y)) {
            return blockedMap [x, y];
        } else {
            return true;		// Count outside tiles as blocked
        }
    }

    public GameObject GetTile(Point p)
    {
        return GetTile(p.x, p.y);
    }

    /// <summary>
    /// Unlike indexing map directly, out-of-range coordinates give null instead of throwing.
    /// </summary>
    public GameObject GetTile(int x, int y)
    {
        if (x < 0 || x >= size.x) return null;
        if (y < 0 || y >= size.y) return null;

        return map[x, y];
    }

    /// <summary>
    /// Rounds world x to a column and world z to a row; for example (1.4, 0, 2.6) becomes (1, 3).
    /// The point may lie outside the grid.
    /// </summary>
    public Point GetPoint(Vector3 pos)
    {
        return new Point(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z));
    }

    public bool IsWithinMap(int x, int y)
    {
        if (x < 0 || x >= size.x) return false;
        if (y < 0 || y >= size.y) return false;
        return true;
    }

    public bool IsWithinMap(Point p)
    {
        if (p.x < 0 || p.x >= size.x) return false;
        if (p.y < 0 || p.y >= size.y) return false;
        return true;
    }

    /// <summary>
    /// A position that rounds into the grid returns that point. Otherwise the nearest tile centre
    /// by squared distance is used, so (-0.7, 0, 2.2) rounds to (-1, 2), which is outside, and
    /// resolves to the tile at (0, 2).
    /// </summary>
    public Point GetClosestPointTo(Vector3 pos)
    {

        Point pt = GetPoint(pos);

        if (IsWithinMap(pt)) return pt;

        GameObject closest = null;
        float closestDistance = float.MaxValue;


        foreach (GameObject tile in map)
        {
            if (tile == null) continue;
            float dist = (tile.transform.position - pos).sqrMagnitude;
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closest = tile;
            }
        }
        // Draws a short upward debug ray at the chosen tile in the scene view.
        Debug.DrawRay(closest.transform.position, Vector3.up);

        return GetPoint(closest.transform.position);
    }

    /// <summary>
    /// Finds the first tile whose collider bounds contain pos. pos is a struct copy, so lifting its
    /// y to the collider centre compares only the horizontal footprint and leaves the caller's
    /// value unchanged.
    /// </summary>
    public GameObject GetPositionTile(Vector3 pos)
    {
        foreach (GameObject obj in map)
        {
            if (obj == null || obj.collider == null) continue;

            Bounds bounds = obj.collider.bounds;
            pos.y = (obj.collider.bounds.center.y);
            if (bounds.Contains(pos))
            {
                return obj;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Same containment test as GetPositionTile, applied to the character's cachedPosition; null
    /// when the character stands on no tile.
    /// </summary>
    public GameObject GetCharacterTile(Entity character)
    {
        foreach (GameObject obj in map)
        {
            if (obj == null || obj.collider == null) continue;

            Bounds bounds = obj.collider.bounds;
            Vector3 pos = character.cachedPosition;
            pos.y = (obj.collider.bounds.center.y);
            if (bounds.Contains(pos))
            {
                return obj;
            }
        }

        return null;
    }

    /// <summary>
    /// Considers only walkable tiles with no entity on them and keeps the largest squared distance.
    /// Because the comparison is strict and starts at 0, it returns null when no tile qualifies.
    /// </summary>
    public GameObject GetFurthestTileFrom(Vector3 position)
    {
        GameObject furthest = null;
        float furthestDistance = 0;
        foreach (GameObject tile in map)
        {
            if (tile == null) continue;
            
            Tile script = tile.GetComponent<Tile>();

            if (!script.walkable) continue;
            if(script.entityOnTile != null) continue;

            float dist = (position - tile.transform.position).sqrMagnitude;
            if (dist > furthestDistance)
            {
                furthest = tile;
                furthestDistance = dist;
            }
        }

        return furthest;
    }

    /// <summary>
    /// Reads the grid location from the EpicTile component that CreateMap adds to every tile.
    /// </summary>
    public Point GetCharacterPoint(GameCharacter character)
    {
        GameObject tile = GetCharacterTile(character);
        if (tile != null)
        {
            return tile.GetComponent<EpicTile>().location;
        }
        return null;
    }

    /// <summary>
    /// Walkability comes from each Tile component, not from blockedMap, so breakables and the
    /// fireplace also remove tiles from the result.
    /// </summary>
    public List<Tile> GetAllNonBlockedTiles(bool excludeEntryAndExit)
    {
        List<Tile> list = new List<Tile>();
        for (int i = 0; i < size.x; i++)
        {
            for (int j = 0; j < size.y; j++)
            {
                if (excludeEntryAndExit)
                {
                    // Skips row 1 in columns 0 and 3; (3, 1) is the entry point that CreateMap
                    // also keeps out of random placement.
                    if (j == 1 && (i == 0 || i == 3)) continue;
                }
                GameObject o = GetTile(i, j);
                Tile t = o.GetComponent<Tile>();
                if (t.walkable)
                {
                    list.Add(t);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Checks only the four orthogonal neighbours of from, inside the grid and not marked in
    /// blockedMap, and keeps the one with the smallest Point length to to. On a tie the first
    /// neighbour in loop order wins: (-1,0), (0,-1), (0,1), then (1,0).
    /// </summary>
    public Point FindFreeTileAround(Point from, Point to)
    {
        float bestDistance = float.MaxValue;
        Point ret = null;
        if (from == null || to == null) return null;

        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                if (i == 0 && j == 0) continue;
                // Discards diagonal offsets, leaving the four orthogonal steps.
                if (i != 0 && j != 0) continue;
                Point pt = from + new Point(i, j);
                if (pt.x < 0 || pt.y < 0 || pt.x >= size.x || pt.y >= size.y) continue;
                if (blockedMap[pt.x, pt.y]) continue;
                float toDist = (to - pt).length;
                if (toDist < bestDistance)
                {
                    bestDistance = toDist;
                    ret = pt;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Puts back every spawn tile recorded right after CreateMap, including tiles that immobile
    /// enemies still occupy.
    /// </summary>
    public void ResetSpawnTiles()
    {
        enemySpawnTiles.Clear();
        enemySpawnTiles.AddRange(originalEnemySpawnTiles);
    }

    /// <summary>
    /// Classifies every cell from the quest map and rolls blocked tiles, rocks, random specials and
    /// breakables. It then instantiates one tile prefab per cell and places props, and the
    /// resulting TileData goes into levelProperties.tiles. When loadLevel is set, the saved
    /// TileData replaces the rolled choices, but the quest map is still read for spawn points and
    /// triggers.
    /// </summary>
    private void CreateMap(EpicQuest quest, bool waypoint)
    {
        map = new GameObject[size.x, size.y];
        blockedMap = new bool[size.x, size.y];
        if (!loadLevel)
        {
            // Only a new level gets a fresh tile record; a loaded level keeps the saved one so it
            // can be read back below.
            levelProperties.tiles = new LevelProperties.TileData[size.x, size.y];
        }
        obstacles = new List<GameObject>();
        enemySpawnTiles = new List<GameObject>();
        bossSpawnTiles = new List<GameObject>();

        const int maxBlockedTiles = 2;

        List<Point> blocked = new List<Point>();
        List<Point> free = new List<Point>();
        List<Point> treasure = new List<Point>();
        List<Point> trigger = new List<Point>();
        List<Point> bomboxes = new List<Point>();
        List<Point> rockTiles = new List<Point>();
        List<Point> randomSpecialTiles = new List<Point>();
        List<Point> freeForRandom = new List<Point>();
        Dictionary<Point, int> forcedRockTiles = new Dictionary<Point, int>();

		enemySpawnPoints = new List<Point>();
		bossSpawnPoints = new List<Point>();
        Point flagLocation = null;

        int waypointX = 1;
        int waypointY = 1;

        if (quest != null)
        {
            quest.DeserializeMap();

            TileProperty[,] serializedTileData = quest.map;
            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    bool availableForRandom = true;
                    Point p = new Point(i, j);
                    // The quest map is read mirrored along x: with size.x 3, column i 0 reads
                    // quest column 2 and column i 2 reads quest column 0.
                    switch (serializedTileData[size.x - i - 1, j])
                    {
                        case TileProperty.AlwaysFree:
                            free.Add(p);
                            break;

                        case TileProperty.AlwaysBlocked:
                            blocked.Add(p);
                            break;

                        case TileProperty.EnemySpawn:
                            availableForRandom = false;
                            // An enemy spawn that falls on the waypoint cell is dropped so no
                            // enemy starts on the fireplace.
                            if (!waypoint || p.x != waypointX || p.y != waypointY)
                            {
                                enemySpawnPoints.Add(p);
                                if (quest.alwaysFreeEnemySpawns) free.Add(p);
                            }
                            break;

                        case TileProperty.TreasureSpawn:
                            availableForRandom = false;
                            treasure.Add(p);
                            break;

                        case TileProperty.Trigger:
                            availableForRandom = false;
                            free.Add(p);
                            trigger.Add(p);
                            break;

                        case TileProperty.FlagSpawn:
                            free.Add(p);
                            flagLocation = p;
                            break;

                        case TileProperty.BombBoxSpawn:
                            availableForRandom = false;
                            bomboxes.Add(p);
                            free.Add(p);
                            break;

                        case TileProperty.Rock:
                            rockTiles.Add(p);
                            free.Add(p);
                            // Forced rocks pin the tile number to 1 in the tile loop and mark the
                            // cell as a candidate for a rock prop.
                            forcedRockTiles.Add(p, 1);
                            hasRocks = true;
                            break;

                        // Unlike Rock, this cell is not added to free, so it may still be chosen
                        // as a blocked tile when no rock lands on it.
                        case TileProperty.RockOrBlocked:
                            availableForRandom = false;
                            rockTiles.Add(p);
                            forcedRockTiles.Add(p, 1);
                            break;

                        case TileProperty.BossSpawn:
                            availableForRandom = false;
                            bossSpawnPoints.Add(p);
                            free.Add(p);
                            break;

                        case TileProperty.RandomSpecial:
                            randomSpecialTiles.Add(p);
                            break;
                    }
                    if (availableForRandom)
                    {
                        freeForRandom.Add(p);
                    }
                }
            }
        }

        if (waypoint)
        {
            // The waypoint cell is kept free so it is never turned into a blocked tile.
            free.Add(new Point(waypointX, waypointY));
        }
        

        treasureLocation = null;

        if (treasure.Count > 0)
        {
            treasureLocation = treasure[UnityEngine.Random.Range(0, treasure.Count)];
        }

        if (treasureLocation != null)
        {
            free.Add(treasureLocation);
        }

        // Cells that are not forced free can become blocked, capped at maxBlockedTiles. Then 0 to
        // 2 are subtracted: with plenty of space the target is 2, 1 or 0, and a negative result
        // simply means no random blocks.
        int possibleBlockedTiles = (size.x * size.y) - free.Count;
        int placeBlockedTiles = possibleBlockedTiles < maxBlockedTiles ? possibleBlockedTiles : maxBlockedTiles;
        placeBlockedTiles -= UnityEngine.Random.Range(0, 3);

        if (quest.HasProperty(QuestProperty.NoBlockedTiles))
        {
            placeBlockedTiles = 0;
        }

        Point checkPoint = new Point(0, 1);
        int[,] rockMap = new int[size.x, size.y];
        if (!loadLevel)
        {
            int maxRocks = createdLevel.maxRocks;
            int placedRocks = 0;

            // Each rock gets a size of 1 to 3, and the loop stops once the summed sizes reach
            // maxRocks or the candidates run out. The total can therefore pass the limit: with
            // maxRocks 4, sizes 3 then 2 give 5.
            while (placedRocks < maxRocks && rockTiles.Count > 0)
            {
                int rockSize = UnityEngine.Random.Range(1, 4);
                checkPoint = rockTiles.PopRandomElement();
                rockMap[checkPoint.x, checkPoint.y] = rockSize;
                placedRocks += rockSize;
            }
        }

        List<Point> nonRockPoints = new List<Point>();

        for (int i = 0; i < size.x; i++)
            for (int j = 0; j < size.y; j++)
            {
                Point p = new Point(i, j);
                // Candidates for random blocking are cells that are neither forced free nor given
                // a rock.
                if (!free.Contains(p) && rockMap[p.x, p.y] == 0) nonRockPoints.Add(p);
            }

        // blocked already holds the AlwaysBlocked cells, so those count toward placeBlockedTiles
        // before any random block is added.
        while (blocked.Count < placeBlockedTiles && nonRockPoints.Count > 0 && blockedTileVariants > 0)
        {
            int index = UnityEngine.Random.Range(0, nonRockPoints.Count);
            blocked.Add(nonRockPoints[index]);
            freeForRandom.Remove(nonRockPoints[index]);
            nonRockPoints.RemoveAt(index);
        }

        // Remove random specials that are blocked:
        if (randomSpecialTiles.Count > 0)
        {
            List<Point> checkRandom = new List<Point>();
            // A fixed RandomSpecialCount wins; when it is zero, a count is drawn between the Min
            // and Max parameters and truncated to an int.
            int maxRandomSpecials = (int)quest.GetParameter("RandomSpecialCount");
            if (maxRandomSpecials == 0) 
            {
                maxRandomSpecials = (int)UnityEngine.Random.Range(quest.GetParameter("RandomSpecialMin"), quest.GetParameter("RandomSpecialMax"));
            }

            for (int i = 0; i < maxRandomSpecials; i++)
            {
                // Each pick is removed from the candidate list so it can't be drawn twice, and it
                // leaves freeForRandom whether or not it is blocked.
                Point p = randomSpecialTiles[UnityEngine.Random.Range(0, randomSpecialTiles.Count)];
                if (!blocked.Contains(p))
                {
                    checkRandom.Add(p);
                }
                freeForRandom.Remove(p);
                randomSpecialTiles.Remove(p);
            }
            // From here, randomSpecialTiles holds only the unblocked picks, and the tile loop
            // limits quest tiles to these cells.
            randomSpecialTiles = checkRandom;
        }

        if (!quest.HasProperty(QuestProperty.NoBreakables))
        {
            // Gives 1 to 3 breakables with the default maxBreakables of 3, since the integer
            // Random.Range excludes its upper bound.
            breakableCount = UnityEngine.Random.Range(1, maxBreakables + 1);
        }
        else
            breakableCount = 0;
        
        List<Point> breakableTiles = new List<Point>();

        Point entry = new Point(3, 1);

        // The entry cell is kept clear of breakables.
        freeForRandom.Remove(entry);

        Point spawn = new Point(waypointX, waypointY);

        if (quest.HasProperty (QuestProperty.Waypoint)) {
            freeForRandom.Remove(spawn);
        }

        for (int i = 0; i < rockMap.GetLength(0); i++)
            for (int j = 0; j < rockMap.GetLength(1); j++)
            {
                // Cells holding a rock can't also hold a breakable.
                if (rockMap[i, j] > 0) freeForRandom.Remove(new Point(i, j));
            }

        for (int i = 0; i < breakableCount; i++)
        {
            // The loop can end early, so fewer breakables than breakableCount may be placed when
            // candidates run out.
            if (freeForRandom.Count == 0) break;

            int index = UnityEngine.Random.Range(0, freeForRandom.Count);
            breakableTiles.Add(freeForRandom[index]);
            freeForRandom.RemoveAt(index);
        }

        if (!loadLevel)
        {
            levelProperties.levelType = tileset;
        }

        // Create map:

        int[] tileCounts = new int[normalTileProbabilities.Length + 1]; // Keeps track of how many tiles of each type there are

        // Prepare list for the blocked random tiles
        // There must be an element in the list for each possible variant
        List<int> blockedTilesVariations = new List<int>();
        // Numbers 1 to blockedTileVariants, each used once before any repeats.
        for (int i = 1; i <= blockedTileVariants; i++)
        {
            blockedTilesVariations.Add(i);
        }

        for (int i = 0; i < size.x; i++)
            for (int j = 0; j < size.y; j++)
            {
                LevelProperties.TileData tileData;
                if (!loadLevel)
                {
                    tileData = new LevelProperties.TileData();

                    bool isBlocked = blocked.Contains(new Point(i, j));
                    tileData.blocked = isBlocked;
                    int number = 0;
                    bool isQuestTile = false;
                    // A free cell never becomes the quest tile, and neither does a blocked one.
                    if (!isBlocked && !string.IsNullOrEmpty(quest.specialTile) && !free.Contains(new Point(i, j)))
                    {
                        // An empty randomSpecialTiles list lets every eligible cell become the
                        // quest tile; otherwise only the picked random specials do.
                        if (randomSpecialTiles.Count == 0 || randomSpecialTiles.Contains(new Point(i, j)))
                        {
                            tileData.special = "quest";
                            number = 0;
                            isQuestTile = true;
                        }
                    }
                    if (!isQuestTile)
                    {
                        if (!isBlocked)
                        {
                            if (forcedRockTiles.ContainsKey(new Point(i, j)))
                            {
                                number = forcedRockTiles[new Point(i, j)];
                            }
                            else
                            {
                                number = createdLevel.GetRandomTile(normalTileProbabilities);
                                // With SpawningEnemies, every cell that rolls a normal random tile
                                // also becomes an enemy spawn point.
                                if (quest.HasProperty(QuestProperty.SpawningEnemies)) {
                                    enemySpawnPoints.Add(new Point(i, j));
                                }
                                
                                // When this tile number has reached its tileMaxCounts limit the
                                // cell falls back to tile number 1, which is the variant the
                                // counts are meant to let repeat.
                                if (tileCounts[number] >= tileMaxCounts[number])
                                    number = 1;
                            }
                            tileCounts[number]++;
                        }
                        else
                        {
                            // Blocked
                            int index = UnityEngine.Random.Range(0, blockedTilesVariations.Count);
                            number = blockedTilesVariations [index];
                            // The chosen variant is removed while more than one remains. With 3
                            // variants, the first three blocked tiles all differ, and once a
                            // single variant is left it repeats.
                            if (blockedTilesVariations.Count > 1) {
                                blockedTilesVariations.RemoveAt (index);
                            }
                        }
                    }
                    tileData.number = number;
                }
                else
                {
                    tileData = levelProperties.tiles[i, j];
                }

                string tileName;
                // Quest tiles load the quest's own prefab name. All other tiles build a name such
                // as tile_<levelType>_block_2 or tile_<levelType>_normal_1.
                if (tileData.special == "quest")
                {
                    tileName = quest.specialTile;
                }
                else
                    tileName = "tile_" + levelProperties.levelType + "_" + (tileData.blocked ? "block" : "normal") + "_" + tileData.number;

                string tilesetRoot = "Prefabs/Tiles/tileset_" + levelProperties.levelType;
                GameObject tilePrefab = (GameObject)Resources.Load(tilesetRoot + "/" + tileName, typeof(GameObject));
                // A name missing from the tileset folder is looked up again in the Common folder.
                if (tilePrefab == null)
                {
                    tilesetRoot = "Prefabs/Tiles/Common";
                    tilePrefab = (GameObject)Resources.Load(tilesetRoot + "/" + tileName, typeof(GameObject));
                }

                GameObject go = (GameObject)Instantiate(tilePrefab, Vector3.zero, tilePrefab.transform.rotation);

                EpicTile tile = go.AddComponent<EpicTile>();
                tile.location = new Point(i, j);

                // A blocked tile is only an obstacle; among free tiles an enemy spawn point takes
                // precedence over a boss spawn point.
                if (tileData.blocked)
                {
                    obstacles.Add(go);
                }
                else if (enemySpawnPoints.Contains(tile.location))
                {
                    enemySpawnTiles.Add(go);
                }
                else if (bossSpawnPoints.Contains(tile.location))
                {
                    bossSpawnTiles.Add(go);
                }

                go.transform.parent = this.transform;
                // The tile's local position equals its grid coordinates, which GetPoint, GetPath
                // and CalculateBoundaries rely on.
                go.transform.localPosition = new Vector3(i, 0, j);

                if (waypoint && i == waypointX && j == waypointY)
                {
                    GameObject fire = (GameObject)Instantiate(Resources.Load("Prefabs/Objects/epic_fireplace"));
                    fire.transform.parent = go.transform;
                    fire.transform.localPosition = Vector3.zero;
                    // The fireplace makes the waypoint tile unwalkable, though blockedMap still
                    // shows it as open.
                    go.GetComponent<Tile>().walkable = false;
                }

                if (!loadLevel)
                {
                    // Chests are spawned on new levels and tagged in tileData so a reload can
                    // respawn them.
                    if (treasureLocation == tile.location || bomboxes.Contains(tile.location))
                    {
                        bool isBombChest = bomboxes.Contains(tile.location);
                        SpawnChest(GetChestPrefab(isBombChest, string.Empty), go.transform.position, true);
                        tileData.special = isBombChest ? "bombbox" : "treasure";
                    }
                    if (flagLocation == tile.location)
                    {
                        SpawnFlag(go.transform.position);
                        tileData.special = "flag";
                    }
                    if (breakableTiles.Contains(tile.location))
                    {
                        // The variant is saved even when no prefab with that name exists.
                        int breakableVariationIndex = UnityEngine.Random.Range(1, breakableVariations + 1);
                        string breakableName = "epic_breakables_" + tileset + "_" + breakableVariationIndex;
                        GameObject breakable = (GameObject)Resources.Load("Prefabs/Objects/" + breakableName);
                        if (breakable != null)
                        {
                            GameObject breakableObject = (GameObject)Instantiate(breakable);
                            breakableObject.transform.parent = tile.transform;
                            breakableObject.transform.localPosition = Vector3.zero;
                            Tile tileScript = tile.GetComponent<Tile>();
                            tileScript.walkable = false;
                            foreach (EpicPuzzleBox box in breakableObject.transform.FindComponents<EpicPuzzleBox>())
                            {
                                box.myTile = tileScript;
                            }
                        }
                        tileData.special = "breakable_" + breakableVariationIndex;
                    }
                }
                else
                {
                    // On reload only treasure, bomb box and flag specials are restored: treasure
                    // unless already opened, flags unless the quest is completed, and bomb boxes
                    // always.
                    if (!string.IsNullOrEmpty(tileData.special))
                    {
                        if (tileData.special == "treasure" && !levelProperties.treasureOpened)
                        {
                            SpawnChest(GetChestPrefab(false, string.Empty), go.transform.position, true);
                        }
                        if (tileData.special == "bombbox")
                        {
                            SpawnChest(GetChestPrefab(true, string.Empty), go.transform.position, true);
                        }
                        if (tileData.special == "flag" && !levelProperties.questCompleted)
                        {
                            SpawnFlag(go.transform.position);
                        }
                    }
                }

                if (trigger.Contains(tile.location))
                {
                    go.AddComponent<TriggerTile>();
                }

                // New levels store the rolled rock size; loaded levels keep the saved size, so the
                // rock below is recreated either way.
                if (!loadLevel)
                {
                    tileData.rock = rockMap[i, j];
                }

                if (tileData.rock > 0)
                {
                    GameObject rockPrefab = (GameObject)Resources.Load("Prefabs/Objects/epic_breakable_rock");
                    GameObject rockGo = (GameObject)Instantiate(rockPrefab);
                    rockGo.name = rockPrefab.name;
                    rockGo.transform.parent = transform; // core piece, not parented to swaptile
                    rockGo.transform.localPosition = go.transform.localPosition;
                    EpicRock rockScript = rockGo.GetComponent<EpicRock>();
                    // The rock gets the stored size (1 to 3) and a random quarter-turn yaw.
                    rockScript.SetSize(tileData.rock);
                    float rot = UnityEngine.Random.Range(0, 4) * 90;
                    rockGo.transform.rotation = Quaternion.Euler(0, rot, 0);
                }

                map[i, j] = go;
                blockedMap[i, j] = tileData.blocked;
                // Every cell's TileData is written back so that Save stores the full grid.
                levelProperties.tiles[i, j] = tileData;
            }
    }

    public GameObject SpawnFlag(Vector3 position)
    {
        GameObject flag = (GameObject)Instantiate(Resources.Load("Prefabs/Objects/Flag"));
        flag.transform.parent = this.transform;
        flag.transform.position = position;
        return flag;
    }

    /// <summary>
    /// When parent is true the chest is attached to the level and given a random yaw between -45
    /// and 45 degrees. A Chest component takes its amount, random type and item slot from
    /// levelProperties.
    /// </summary>
    public GameObject SpawnChest(GameObject chestPrefab, Vector3 position, bool parent = true)
    {
        GameObject chest = (GameObject)Instantiate(chestPrefab, position, chestPrefab.transform.rotation);
        
        if (parent)
        {
            chest.transform.parent = this.transform;
            float rotation = UnityEngine.Random.Range(-45f, 45f);
            chest.transform.localRotation = Quaternion.Euler(new Vector3(0, rotation, 0));
        }


        
        Chest chestScript = chest.GetComponent<Chest>();
        if (chestScript != null)
        {
            chestScript.amount = EpicData.epicInstance.GetTreasureAmount();
            chestScript.randomType = levelProperties.randomType;
            chestScript.itemSlot = levelProperties.chestItemSlot;
            DebugView.Set("Treasure", chestScript.amount.ToString());
        }

        return chest;
    }
    /// <summary>
    /// Order matters here. levelProperties and the quest must exist before CreateMap, and CreateMap
    /// must run before the spawn tile snapshot and CreateEnemies. loadLevel is cleared only after
    /// saving, so SpawnEnemy calls made later record enemies rather than load them.
    /// </summary>
    private void Start()
    {
        currentLevel = int.Parse(GameData.instance.Get("Current Level"));
        LevelStructure.EnemyGroup[] enemyGroup = null;
        DebugView.Set("Level Gold", "0");

        if (EpicDebugger.debug)
		{
            EpicDebugger.instance.LevelStarted();
        }

        EpicQuest quest;
        if (loadLevel)
        {
            levelProperties = LevelProperties.Load();
            // A loaded level overrides the stored current level number with the saved one.
            GameData.instance.Set("Current Level", levelProperties.levelNumber.ToString());
            ((GameUI)UIBase.instance).UpdateJourneyMeter(levelProperties.levelNumber);

            quest = LevelStructure.instance.GetQuest(levelProperties.questName);
            LevelStructure.instance.SetPreviousQuest(quest);
            CurrentGameData.instance.lastEnemyGroup = levelProperties.lastGroup;
            CurrentGameData.instance.currentAdventure = levelProperties.currentAdventure;

        }
        else
        {
            levelProperties = new LevelProperties();
            levelProperties.levelNumber = int.Parse(GameData.instance.Get("Current Level"));

            createdLevel = LevelStructure.instance.CreateLevel(CurrentGameData.instance.currentAdventure, levelProperties.levelNumber, tileset);
            levelProperties.questName = createdLevel.quest.name;

            quest = createdLevel.quest;

            // Only new levels have enemy groups; on the load path enemyGroup stays null, and
            // CreateEnemies then reads levelProperties.enemies instead.
            enemyGroup = createdLevel.enemyGroups.ToArray();
			string chest = EpicData.epicInstance.GetRandomChest(createdLevel.boss ? CurrentGameData.instance.currentAdventure.chestType : ChestType.Random);
            levelProperties.chestType = chest;
            levelProperties.randomType = Chest.GetRandomType(quest.CanSpawnEnemies());
            levelProperties.currentAdventure = CurrentGameData.instance.currentAdventure;
            
            if (enemyGroup.Length > 0)
            {
                levelProperties.enemyGroup = enemyGroup[0].name;
                levelProperties.lastGroup = enemyGroup[0].name;
            }
        }

        Transform endRoom = ExtensionMethods.FindByName(transform, "endroom");

        CurrentGameData.instance.enemiesKilledInPreviousLevel = false;


        // On the last level of a boss quest, the child named like the end room without "_endroom"
        // is hidden, the end room is shown and the exit is disabled.
        if (CurrentGameData.instance.IsLastLevel(levelProperties.levelNumber) && quest.HasProperty(QuestProperty.Boss) && endRoom != null)
        {
            string normalRoomName = endRoom.name.Replace("_endroom", string.Empty);
            transform.Find(normalRoomName).gameObject.SetActive(false);
            endRoom.gameObject.SetActive(true);
            Exit.Disable();
        }

        // Arriving at a waypoint past level 1 marks a non-boss quest as completed, which later
        // skips the enemies and opens the exit.
        if (CurrentGameData.instance.nextLocation == NextLocation.Waypoint && levelProperties.levelNumber > 1 && !(quest.HasProperty(QuestProperty.Boss)))
        {
            levelProperties.questCompleted = true;
        }

        Dictionary<string, string> logData = new Dictionary<string, string>();
        logData.Add("Quest", quest.name);
        if (levelProperties.enemyGroup != null)
        {
            logData.Add("Enemy Group", levelProperties.enemyGroup);
        }
        Analytics.LogEvent("Level Started", true, logData);

        CurrentGameData.instance.currentLevelProperties = levelProperties;

        DebugView.Set("Level", CurrentGameData.instance.currentLevelProperties.levelNumber.ToString());
        DebugView.Set("Quest", quest.name);
        ZenderixDebug.Log(quest.name);
        CreateMap(quest, levelProperties.currentAdventure.IsWaypointLevel(levelProperties.levelNumber));
        // Taken right after CreateMap, before any enemy removes a tile, so it holds every spawn
        // tile.
        originalEnemySpawnTiles = new List<GameObject>(enemySpawnTiles);
        ZenderixDebug.Log("Quest Completed: " + levelProperties.questCompleted);
        EpicData.epicInstance.SetCurrentQuest(quest, levelProperties.questCompleted);

        if (quest.HasProperty(QuestProperty.Boss))
        {
            ThroneRoomData.SaveWaypointLevel(levelProperties.levelNumber, levelProperties.levelType,
				CurrentGameData.instance.currentAdventure);
        }

        if (levelProperties.questCompleted)
        {
            Fireplace.Light();
        }
        // Initial enemies spawn only when the quest allows them, does not spawn them over time,
        // and is not already completed.
        if (!quest.HasProperty(QuestProperty.NoEnemies) && !quest.HasProperty(QuestProperty.SpawningEnemies) && !levelProperties.questCompleted)
        {
            CreateEnemies(enemyGroup, GameData.instance.groundHeight, quest.HasProperty(QuestProperty.Boss), false);
        }

		if (quest.HasProperty(QuestProperty.AlwaysOpen) || levelProperties.questCompleted)
		{
			Exit.Activate(true, quest.levelType);
			if(quest.levelType == EpicLevelType.Boss) {
				((GameUI)UIBase.instance).ShowDirectionArrow(true, -1); //Turn the direction arrow towards the gate.
			}
			gatesOpen = true;
		}
        if (!loadLevel)
        {
            // Only new levels are saved; a loaded level already matches its saved record.
            levelProperties.Save();
        }
        loadLevel = false;
        boss = quest.HasProperty(QuestProperty.Boss);

        King.Save(false);
        ((King)GameData.instance.GetPlayer()).UpdateGearLevels();

        GC.Collect();
    }

    /// <summary>
    /// Must be called before Start to make the level replay saved data.
    /// </summary>
    public void LoadLevel()
    {
        loadLevel = true;
    }

    /// <summary>
    /// Strips "(Clone)" so the name of an instantiated enemy can be used to load its prefab again,
    /// then spawns it as a normal enemy that may reuse freed spawn tiles.
    /// </summary>
    public void SpawnEnemy(string enemyName, float spawnHeight = 0.1f)
    {
        enemyName = enemyName.Replace("(Clone)", string.Empty);
        CreateEnemy(enemyName, spawnHeight, false, true);
    }

    public EpicEnemy[] GetLastSpawnedEnemies()
    {
        return lastSpawnedEnemies.ToArray();
    }

    /// <summary>
    /// Spawns the enemy at index from a single group and reports whether the wave is done. For a
    /// group of 3, index 0 and 1 return false, index 2 spawns and returns true, and index 3 returns
    /// true without spawning.
    /// </summary>
    public bool SpawnWaveEnemy(EpicQuest quest, float spawnHeight, int index)
    {
        if (lastSpawnedEnemies == null) lastSpawnedEnemies = new List<EpicEnemy>();
        else lastSpawnedEnemies.Clear();

        // Cleared before FindEnemyGroup is asked for a group.
        CurrentGameData.instance.lastEnemyGroup = null;

        LevelStructure.EnemyGroup group = LevelStructure.instance.FindEnemyGroup(levelProperties.currentAdventure, 1, quest,
            false, true);
        
        if(index >= group.enemies.Count) return true;
        
        CreateEnemies(new LevelStructure.EnemyGroup[] { group }, spawnHeight, false, true, index);

        if (index >= group.enemies.Count - 1) return true;
        return false;
    }

    /// <summary>
    /// A null groupName uses the level's own group, and a count of 0 becomes -1 for GetEnemyGroup.
    /// Returns how many enemies were actually placed.
    /// </summary>
    public int SpawnEnemies(float spawnHeight = 0.1f, string groupName = null, int count = 0)
    {
        if (lastSpawnedEnemies == null) lastSpawnedEnemies = new List<EpicEnemy>();
        else lastSpawnedEnemies.Clear();

        if(groupName == null) return CreateEnemies(LevelStructure.instance.GetEnemyGroup(levelProperties.enemyGroup, count == 0 ? -1 : count), spawnHeight);
        return CreateEnemies(LevelStructure.instance.GetEnemyGroup(groupName, count == 0 ? -1 : count), spawnHeight);
    }
    
    public override void Save()
    {
    }
    
    /// <summary>
    /// Starts music unless a boss exists, and computes the boundary rect. The entrance is closed
    /// unless Start already opened the gates, and the journey meter is shown only on non-boss
    /// levels.
    /// </summary>
    public void StartLevel()
    {
        if (!EpicBoss.exists)
        {
            PlayMusic();
        }

        CalculateBoundaries();
        if (!gatesOpen)
        {
            Exit.CloseEntrance();
        }

        if (!boss)
        {
            ((GameUI)UIBase.instance).SetJourneyMeterVisible(true);
        }

        if (!ThroneRoomData.RecordAchievementProgress("Tilesets", name))
        {
        }
    }

    /// <summary>
    /// Tiles sit at whole-number offsets from the level root, so each spans half a unit either way.
    /// A 3 x 4 grid at the origin gives a rect from (-0.5, -0.5) with width 3 and height 4.
    /// </summary>
    private void CalculateBoundaries()
    {
        float left = transform.position.x - 0.5f;
        float top = transform.position.z - 0.5f;
        float width = size.x;
        float height = size.y;

        _levelBoundaries = new Rect(left, top, width, height);
    }

    void Update()
    {
        EpicData.epicInstance.OnUpdate();
    }

    /// <summary>
    /// Rounds both characters' cached positions to grid points and maps the path to tile objects.
    /// If any path point falls outside the grid, the whole result is null.
    /// </summary>
    public GameObject[] GetPath(GameCharacter gameCharacter, GameCharacter target)
    {
        Point start = new Point(
            Mathf.RoundToInt(gameCharacter.cachedPosition.x),
            Mathf.RoundToInt(gameCharacter.cachedPosition.z));
        Point end = new Point(
            Mathf.RoundToInt(target.cachedPosition.x),
            Mathf.RoundToInt(target.cachedPosition.z));

        Point[] path = GetPath(start, end);
        
        if (path != null)
        {
            GameObject[] objectPath = new GameObject[path.Length];
            for (int i = 0; i < path.Length; i++)
            {
                if(path[i].x < 0 || path[i].y < 0 || path[i].x >= size.x || path[i].y >= size.y)
                {
                    Debug.LogWarning("Out of bounds: " + path[i]);
                    return null;
                }
                objectPath[i] = map[path[i].x, path[i].y];
            }
            return objectPath;
        }
        return null;
    }

    /// <summary>
    /// The PathFinder captures the Tile components on the first call, so CreateMap must have filled
    /// map before pathing is used.
    /// </summary>
    public Point[] GetPath(Point start, Point end)
    {
		if (finder == null) 
		{
			Tile[,] tiles = new Tile[size.x, size.y];
			for (int i = 0; i < size.x; i++) 
			{
				for (int j = 0; j < size.y; j++) 
				{
					tiles [i, j] = map[i, j].GetComponent<Tile> ();
				}
			}
			finder = new PathFinder (tiles);
		}
        return finder.FindPath(start, end);
    }

    /// <summary>
    /// With the debugger active and enemies queued, the next debug enemy is used in place of the
    /// named one unless ignoreDebug is set.
    /// </summary>
    public GameObject SpawnEnemy(string name, Vector3 position, bool ignoreDebug = false)
    {
        GameObject enemyGo;

        if (!ignoreDebug && EpicDebugger.debug && EpicDebugger.instance.nextLevelEnemies.Count > 0)
        {
            enemyGo = EpicDebugger.instance.GetNextDebugEnemy();
        }
        else
        {
            enemyGo = EpicCharacter.LoadCharacter(name).gameObject;
        }

        if (enemyGo.GetComponent<EpicEnemy>().underground)
        {
            // Underground enemies spawn at height 0 no matter what spawn height was asked for.
            position.y = 0;
        }


        GameObject instance = (GameObject)Instantiate(enemyGo.gameObject, position, Quaternion.identity);
        instance.transform.parent = transform;
        // position is applied again as a local position after parenting, so callers pass
        // level-local coordinates.
        instance.transform.localPosition = position;
        EpicEnemy enemy = instance.GetComponent<EpicEnemy>();
        if (enemy != null)
        {
            previouslySpawnedEnemy = enemy;
            if (lastSpawnedEnemies != null) lastSpawnedEnemies.Add(enemy);
            // While loading, the enemy reads its state from the saved level; otherwise it writes
            // its state into it.
            if (loadLevel)
            {
                enemy.LoadProperties(levelProperties);
            }
            else
            {
                enemy.SaveProperties(levelProperties);
            }
        }
        return instance;
    }

    public void FreeSpawnTile(GameCharacter character)
    {
        GameObject tile = GetCharacterTile(character);
        FreeSpawnTile(tile);
    }

    /// <summary>
    /// Makes a tile held by an immobile enemy available again to spawn-tile reuse.
    /// </summary>
    public void FreeSpawnTile(GameObject tile)
    {
        immobileSpawns.Remove(tile);
    }

    /// <summary>
    /// A tile is refused when an immobile enemy holds it or any living enemy stands within 1.5
    /// times its own size. A size of 1 blocks spawns within 1.5 units. Names containing "Blockold"
    /// skip the distance check.
    /// </summary>
    private bool IsFreeToSpawnTo(string enemyName, GameObject tile)
    {
        if (immobileSpawns.Contains(tile)) return false;

        if(enemyName.Contains("Blockold")) return true;

        Vector3 pos = tile.transform.position;

        foreach (GameCharacter c in EpicData.epicInstance.GetEnemies())
        {
            if (c == null) continue;

            if (Vector3.Distance(pos, c.cachedPosition) < c.size * 1.5f) return false;
        }
        return true;
    }

    /// <summary>
    /// Picks a random boss or enemy spawn tile, spawns the enemy spawnHeight above it and removes
    /// the tile from enemySpawnTiles. It returns the data to save, or null when no enemy tile is
    /// available.
    /// </summary>
    private LevelProperties.EnemyData CreateEnemy(string enemyName, float spawnHeight, bool boss, bool reuseSpawns)
    {
        DebugView.Set("Spawns left", enemySpawnTiles.Count + " / " + originalEnemySpawnTiles.Count);

        // When all spawn tiles are used, reuseSpawns refills the list with the original tiles that
        // are currently free; if none are free no enemy is spawned.
        if (!boss && enemySpawnTiles.Count == 0)
        {
            if (reuseSpawns)
            {
                foreach (var spawnTile in originalEnemySpawnTiles)
                {
                    if (IsFreeToSpawnTo(enemyName, spawnTile))
                    {
                        enemySpawnTiles.Add(spawnTile);
                    }
                }
            }
            if (enemySpawnTiles.Count == 0)
            {
                return null;
            }
        }
        GameObject go;
        if (boss)
        {
            // Boss spawns ignore enemySpawnTiles and are never removed, so the same boss tile can
            // be chosen again.
            go = bossSpawnTiles[UnityEngine.Random.Range(0, bossSpawnTiles.Count)];
        }
        else
        {
            go = enemySpawnTiles[UnityEngine.Random.Range(0, enemySpawnTiles.Count)];
        }
        Vector3 spawnPos = go.transform.localPosition + new Vector3(0, spawnHeight, 0);

        GameObject enemy = SpawnEnemy(enemyName, spawnPos);
        if (enemy.GetComponent<GameCharacter>().immobile)
        {
            // An immobile enemy keeps its tile out of reuse until FreeSpawnTile is called.
            immobileSpawns.Add(go);
        }

        LevelProperties.EnemyData enemyData = new LevelProperties.EnemyData();
        enemyData.name = enemyName;
        enemyData.hat = enemy.GetComponent<EpicEnemy>().myHat;
        enemyData.position = spawnPos;
        enemySpawnTiles.Remove(go);
        return enemyData;
    }

    /// <summary>
    /// For a new level, enemies from each group are created and levelProperties.enemies is replaced
    /// with just this batch. For a loaded level, each saved enemy is respawned at its saved
    /// position and the groups are ignored. enemyIndex -1 spawns a whole group; any other value
    /// spawns that one entry.
    /// </summary>
    private int CreateEnemies(LevelStructure.EnemyGroup[] groups, float spawnHeight = 0.1f, bool boss = false, bool reuseSpawns = true, int enemyIndex = -1)
    {
        int enemies = 0;
        if (immobileSpawns == null) immobileSpawns = new List<GameObject>();
        
        if (!loadLevel)
        {
            List<LevelProperties.EnemyData> enemyData = new List<LevelProperties.EnemyData>();
            if (groups == null)
            {
                Debug.LogWarning("No suitable enemy groups");
                return 0;
            }
            foreach (LevelStructure.EnemyGroup group in groups)
            {
                ZenderixDebug.Log("Spawning enemies: " + group.enemies.Count);
                int count = group.enemies.Count;

                if (EpicDebugger.debug)
				{
                    if (EpicDebugger.instance.overrideEnemyCount)
					{
						count = EpicDebugger.instance.enemyCount;
					}
				}
                if (enemyIndex == -1) 
				{
					for (int i = 0; i < count; i++) 
					{
						// When the debugger raises the count above the group size, the last entry
						// repeats: a group of 2 with count 4 spawns entries 0, 1, 1, 1.
						string next = group.enemies [i >= group.enemies.Count ? group.enemies.Count - 1 : i];
						LevelProperties.EnemyData addedMonster = CreateEnemy (next, spawnHeight, boss, reuseSpawns);
						if (addedMonster != null) {
							enemyData.Add (addedMonster);
							enemies++;
						} 
					}
				} 
				else 
				{
					LevelProperties.EnemyData addedMonster = CreateEnemy (group.enemies[enemyIndex], spawnHeight, boss, reuseSpawns);
					if (addedMonster != null) {
						enemyData.Add (addedMonster);
						enemies++;
					} 
				}
            }
            levelProperties.enemies = enemyData.ToArray();
        }
        else
        {
            foreach (LevelProperties.EnemyData data in levelProperties.enemies)
            {
                GameObject spawnTile = null;
                foreach (GameObject spawn in enemySpawnTiles)
                {
                    Vector3 checkPos = spawn.transform.localPosition;
                    // Saved positions are matched to spawn tiles horizontally within 0.2 units, so
                    // the matching tile is consumed and not handed out again.
                    checkPos.y = data.position.y;
                    if (Vector3.Distance(checkPos, data.position) < 0.2f)
                    {
                        spawnTile = spawn;
                        break;
                    }
                }
                if (spawnTile != null)
                {
                    enemySpawnTiles.Remove(spawnTile);
                }
                SpawnEnemy(data.name, data.position);
                // Relies on SpawnEnemy having just stored this enemy in previouslySpawnedEnemy.
                previouslySpawnedEnemy.myHat = data.hat;
                enemies++;
            }
        }

        return enemies;
    }

    /// <summary>
    /// Recursive fill toward +y, -y and +x from rockPosition over allowed positions, giving each a
    /// size 1 to 3 until rockCount reaches maxRocks. The check that a cell has no rock yet stops
    /// the up and down calls from revisiting each other forever.
    /// </summary>
    private void PlaceRock(Point rockPosition, List<Point> rockPositions, int[,] rockMap, ref int rockCount, int maxRocks)
    {
        if (rockPositions.Contains(rockPosition) && rockCount < maxRocks && rockMap[rockPosition.x, rockPosition.y] == 0)
        {
            int size = UnityEngine.Random.Range(1, 4);
            rockMap[rockPosition.x, rockPosition.y] = size;
            rockCount += size;
            PlaceRock(rockPosition + new Point(0, 1), rockPositions, rockMap, ref rockCount, maxRocks);
            PlaceRock(rockPosition + new Point(0, -1), rockPositions, rockMap, ref rockCount, maxRocks);
            PlaceRock(rockPosition + new Point(1, 0), rockPositions, rockMap, ref rockCount, maxRocks);
        }
    }

    /// <summary>
    /// Walks the level keys in dictionary order. An exact match for currentLevel is returned; the
    /// first larger key returns the previous key's level, and that is key 0 if no key came before.
    /// When no key matches or exceeds it, the level with the highest sorted key is returned. With
    /// keys 1, 5, 10 in that order and currentLevel 7, level 5 is returned.
    /// </summary>
    private LevelStructure.SingleLevel GetCurrentLevelData()
    {
        int previousKey = 0;
        
        List<int> keys = LevelStructure.instance.GetLevels().Keys.ToList();
        keys.Sort();

        foreach (int key in LevelStructure.instance.GetLevels().Keys)
        {
            if (key == currentLevel)
                return LevelStructure.instance.GetLevels()[key];
            
            if (key > currentLevel)
                return LevelStructure.instance.GetLevels()[previousKey];
            
            previousKey = key;
        }
        
        return LevelStructure.instance.GetLevels()[keys.Last()];
    }

    public Point GetTreasureLocation()
    {
        return treasureLocation;
    }

    public bool HasRocks()
    {
        return hasRocks;
    }
}
