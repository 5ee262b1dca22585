/*
 * A pressable tile that shows one symbol from the colored-tiles quest. Each press cycles it to the
 * next symbol and asks the handler to check whether all tiles match. When no such quest is active,
 * it shows the x symbol, hides the other symbols and disables itself.
 */
using UnityEngine;

public class ColoredTile : ButtonTile
{
    private string[] mySymbols;

    private int currentColorIndex = 0;

    private ColoredTilesQuestHandler handler;

    void Start()
    {
        handler = EpicData.epicInstance.GetQuestHandler() as ColoredTilesQuestHandler;

        if (handler != null)
        {
            mySymbols = handler.GetSymbols();
            // mySymbols is the handler's own array, so the handler must already have filled its
            // symbols before this tile registers.
            currentColorIndex = handler.RegisterTileAndGetSymbolIndex(this);
            SetSymbol();
        }
        else
        {
            string symbol = "epic_coloredtile_x";
            _activeChild = transform.FindChild(symbol);

            foreach (Transform child in transform)
            {
                if (child != activeChild && !child.name.Contains("base"))
                {
                    child.gameObject.SetActive(false);
                }
            }

            Disable();
        }
    }

    protected override Transform activeChild
    {
        get
        {
            return _activeChild;
        }
    }

    private Transform _activeChild;

    public int GetCurrentColorIndex()
    {
        return currentColorIndex;
    }

    private void SetRandomSymbol()
    {
        currentColorIndex = Random.Range(0, mySymbols.Length);
        SetSymbol();
    }

    private void SetSymbol()
    {
        // Child names follow epic_coloredtile_ plus the symbol; children whose names contain base
        // stay visible.
        string symbol = "epic_coloredtile_" + mySymbols[currentColorIndex];

        _activeChild = transform.FindChild(symbol);

        // Disable other symbols.
        foreach (Transform child in transform)
        {
            if (child != activeChild && !child.name.Contains("base"))
            {
                child.renderer.enabled = false;
            }
        }

        // Enable the correct symbol.
        _activeChild.renderer.enabled = true;
    }

    private void CycleColor()
    {
        // Wraps to 0 after the last symbol; with 3 symbols, index 2 goes to 0.
        currentColorIndex++;

        if (currentColorIndex == mySymbols.Length)
        {
            currentColorIndex = 0;
        }

        // Copies the old symbol's current local position onto the new one, so the tile's offset
        // carries over.
        Vector3 pos = activeChild.localPosition;
        SetSymbol();
        activeChild.localPosition = pos;
    }

    protected override void OnTileDown()
    {
        CycleColor();

        handler.CheckTileSymbols();
    }
}
