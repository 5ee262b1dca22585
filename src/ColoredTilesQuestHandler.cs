/*
 * Runs the colored-tiles quest: it picks TileVariations distinct symbols, deals each registering
 * tile a starting index, and rewards the player when every tile shows the same symbol. OnStart
 * must run before tiles register, since it creates the tile list and the dealt sequence. The
 * matched symbol decides the outcome: x triggers an ambush, e completes the quest and spawns
 * health, and o completes it and spawns 30 items from a gold rain. All tiles are then disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColoredTilesQuestHandler : EpicQuestHandler
{
    const int ENEMIES = 0;
    const int GOLD = 1;
    const int HEALTH = 2;

    private string[] currentSymbols;
    public string[] availableSymbols = new string[3] { "x", "o", "e" };

    private int[] shuffledSymbols = new int[10];

    private List<ColoredTile> coloredTiles;

    private int[] symbolTypes;

    private int nextSymbol = 0;

    protected override void OnStart()
    {
        // TileVariations must not exceed the length of availableSymbols, because each pick removes
        // a symbol from the pool.
        currentSymbols = new string[(int)myQuest.GetParameter("TileVariations")];

        symbolTypes = new int[currentSymbols.Length];

        List<string> symbols = new List<string>(availableSymbols);

        for (int i = 0; i < currentSymbols.Length; i++)
        {
            int index = Random.Range(0, symbols.Count);

            currentSymbols[i] = symbols[index];

            // The stored index refers to the shrinking pool, not to availableSymbols.
            symbolTypes[i] = index;

            symbols.RemoveAt(index);
        }

        coloredTiles = new List<ColoredTile>();

        questActive = true;

        List<int> shuffledIndexes = new List<int>();

        for (int i = 0; i < currentSymbols.Length; i++)
        {
            shuffledIndexes.Add(i);
        }

        // Deals 10 starting indexes so that neighbors never repeat: the index just drawn is held
        // out for one draw, then returned. With indexes 0, 1, 2, drawing 1 leaves 0 and 2 for the
        // next draw, after which 1 goes back.
        int last = -1;

        for (int i = 0; i < shuffledSymbols.Length; i++)
        {
            int r = shuffledIndexes.PopRandomElement();
            shuffledSymbols[i] = r;

            if (last != -1)
            {
                shuffledIndexes.Add(last);
            }

            last = r;
        }
    }

    public int RegisterTileAndGetSymbolIndex(ColoredTile tile)
    {
        coloredTiles.Add(tile);

        // Each tile takes the next dealt index, so at most ten tiles, the length of
        // shuffledSymbols, can register.
        return shuffledSymbols[nextSymbol++];
    }

    public string[] GetSymbols()
    {
        return currentSymbols;
    }

    public void CheckTileSymbols()
    {
        // index takes the first tile's symbol, and any tile that differs ends the check; at least
        // one tile must be registered.
        int index = -1;
        bool equal = true;

        foreach(ColoredTile tile in coloredTiles)
        {
            if (index == -1)
            {
                index = tile.GetCurrentColorIndex();
            }
            else if (index != tile.GetCurrentColorIndex())
            {
                equal = false;
                break;
            }
        }

        if (equal)
        {
            // The reward spawns from a gold rain prefab placed above tile (2,1), at the quest's
            // Gold Rain Height.
            GameObject goldRain = Instantiate(Resources.Load("Prefabs/Objects/epic_gold_rain"), RandomTilemap.instance.GetTile(2,1).transform.position + new Vector3(-0.5f, myQuest.GetParameter("Gold Rain Height"), 0f), Quaternion.identity) as GameObject;
            ExplodeItems explodeItems = goldRain.GetComponent<ExplodeItems>();

            switch (currentSymbols[index])
            {
                case "x":
                    EpicData.epicInstance.Ambush();    
                    break;

                case "e":
                    EpicData.epicInstance.QuestCompleted(null);
                    explodeItems.SpawnCustomItems(EpicData.epicInstance.GetChestHealthAmount(), "Prefabs/Collectibles/collectible_hp_small");
                    break;

                case "o":
                    EpicData.epicInstance.QuestCompleted(null);
                    explodeItems.Explode(30);
                    break;
            }

            foreach(ColoredTile tile in coloredTiles)
            {
                tile.Disable();
            }
        }
    }

    protected override void OnQuestCompleted()
    {
    }

    public override void OnUpdate()
    {
    
    }
}
