using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

/// <summary>
/// A reel of the classic machine view. ReelPosition is the strip index shown in the top visible
/// row; while the reel spins it falls by SpinSpeed symbols a second, so the symbols move down.
/// The tiles (VisibleSymbols plus one above and one below) are SymbolViews laid out over Size.
/// A stop asked for while spinning finishes in later frames, after the landing symbols have
/// scrolled in, and then raises OnSpinCompleted.
/// </summary>
public class ReelView : MonoBehaviour, IReelView
{
    /// <summary>
    /// Seconds the reel backs up before it spins down, when a spin starts with its wind-up.
    /// </summary>
    public float WindUpTime = 0.15f;
    public SymbolView SymbolViewPrefab;

    private List<WeightedSymbol> symbols;
    private float reelPosition;
    private int visibleSymbols = 3;
    private Vector2 size = new Vector2(1f, 3f);
    private List<SymbolView> tiles = new List<SymbolView>();
    private Dictionary<string, float> effects = new Dictionary<string, float>();
    private float windUpLeft;
    private bool stopping;
    private float stopDistance;
    private int stopPosition;
    private List<int> landingAnticipation;
    private bool showSpinningSymbols = true;

    public tk2dSpriteCollectionData ArtSet { get; set; }
    public int ReelIndex { get; set; }
    public SlotConfig SlotConfig { get; set; }
    public string SymbolBG { get; set; }
    public string MachineName { get; set; }
    public float SpinSpeed { get; set; }
    public bool IsSpinning { get; private set; }

    /// <summary>
    /// Per strip index, the resource a grant symbol shows there (null: none), for the coming stop.
    /// </summary>
    public List<Resource> ResourceGrantSymbols { get; set; }

    /// <summary>
    /// Symbols shown in place of others (a super symbol over the symbol it replaces).
    /// </summary>
    public Dictionary<Symbol, Symbol> SwapSymbols { get; set; }

    public event EventHandler OnSpinStarted;
    public event EventHandler OnSpinCompleted;
    public event EventHandler OnReelTouched;

    public Vector2 Size
    {
        get { return size; }
        set
        {
            size = value;
            Layout();
        }
    }

    public int VisibleSymbols
    {
        get { return visibleSymbols; }
        set
        {
            visibleSymbols = value;
            Layout();
        }
    }

    /// <summary>
    /// Setting the strip restarts the reel at its top.
    /// </summary>
    public List<WeightedSymbol> Symbols
    {
        get { return symbols; }
        set
        {
            symbols = value;
            reelPosition = 0;
            Layout();
        }
    }

    public float ReelPosition
    {
        get { return reelPosition; }
        set
        {
            reelPosition = Wrap(value);
            Layout();
        }
    }

    public void StartSpin(float speed)
    {
        StartSpin(speed, true);
    }

    /// <summary>
    /// Starts spinning at speed; with windUp the reel first backs up for WindUpTime.
    /// </summary>
    public void StartSpin(float speed = 20f, bool windUp = false)
    {
        SpinSpeed = speed;
        IsSpinning = true;
        stopping = false;
        windUpLeft = windUp ? WindUpTime : 0f;
        if (OnSpinStarted != null)
        {
            OnSpinStarted(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Skips what is left of the wind-up.
    /// </summary>
    public void CancelSpinAnimation()
    {
        windUpLeft = 0f;
    }

    public void ChangeReelSpeeds(float speed)
    {
        SpinSpeed = speed;
    }

    /// <summary>
    /// While false, the spinning tiles show their plain symbols instead of the "Blur" effect.
    /// </summary>
    public void ShowSpinningSymbols(bool show)
    {
        showSpinningSymbols = show;
        foreach (SymbolView tile in tiles)
        {
            if (show && IsSpinning)
            {
                tile.DisplaySymbolEffect("Blur", 0f);
            }
            else
            {
                tile.StopSymbolEffect("Blur");
            }
        }
    }

    public void CompleteSpinAt(int position, bool immediate = false)
    {
        CompleteSpinAt(position, immediate, null);
    }

    /// <summary>
    /// Lands the reel with position in the top row; anticipationSymbols are rows whose symbols
    /// show their "Anticipation" effect once landed.
    /// </summary>
    public void CompleteSpinAt(int position, bool immediate, List<int> anticipationSymbols)
    {
        stopPosition = (int)Wrap(position);
        landingAnticipation = anticipationSymbols;
        if (immediate || !IsSpinning)
        {
            Land();
            return;
        }

        // The landing symbols come in from the top, so at least a reel's height of strip scrolls
        // past first.
        stopDistance = Wrap(reelPosition - stopPosition);
        while (Count > 0 && stopDistance < visibleSymbols + 1)
        {
            stopDistance += Count;
        }
        stopping = true;
    }

    public void DisplayReelEffect(string effect, float duration)
    {
        effects[effect] = duration;
        Transform child = transform.Find(effect);
        if (child != null)
        {
            child.gameObject.SetActive(true);
        }
    }

    public void StopReelEffect(string effect)
    {
        effects.Remove(effect);
        Transform child = transform.Find(effect);
        if (child != null)
        {
            child.gameObject.SetActive(false);
        }
    }

    public SymbolView GetSymbolAtRelative(int i)
    {
        // Tile 0 is the buffer above the top row.
        int tile = i + 1;
        return tile >= 0 && tile < tiles.Count ? tiles[tile] : null;
    }

    public void DimEverything()
    {
        foreach (SymbolView tile in tiles)
        {
            tile.ShaderAmount = 0.3f;
        }
    }

    public void StopAllSymbolAnimations()
    {
        foreach (SymbolView tile in tiles)
        {
            tile.StopAllSymbolEffects();
            tile.ShaderAmount = 1f;
        }
    }

    /// <summary>
    /// Puts to on this reel wherever from stands, in the reel's own copy of its strip.
    /// </summary>
    public void ReplaceSymbols(Symbol from, Symbol to)
    {
        var replaced = new List<WeightedSymbol>();
        foreach (WeightedSymbol stop in symbols)
        {
            replaced.Add(stop.Symbol == from
                ? new WeightedSymbol { Symbol = to, Weight = stop.Weight, TotalPieces = stop.TotalPieces, SubPiecePosition = stop.SubPiecePosition }
                : stop);
        }
        symbols = replaced;
        Layout();
    }

    void OnMouseDown()
    {
        if (OnReelTouched != null)
        {
            OnReelTouched(this, EventArgs.Empty);
        }
    }

    void Update()
    {
        UpdateEffects();
        if (!IsSpinning)
        {
            return;
        }

        float step = SpinSpeed * Time.deltaTime;
        if (windUpLeft > 0f)
        {
            windUpLeft -= Time.deltaTime;
            reelPosition = Wrap(reelPosition + step * 0.25f);
            Layout();
            return;
        }

        if (stopping && step >= stopDistance)
        {
            Land();
            return;
        }
        if (stopping)
        {
            stopDistance -= step;
        }
        reelPosition = Wrap(reelPosition - step);
        Layout();
    }

    private void Land()
    {
        bool wasSpinning = IsSpinning;
        IsSpinning = false;
        stopping = false;
        windUpLeft = 0f;
        reelPosition = stopPosition;
        Layout();
        foreach (SymbolView tile in tiles)
        {
            tile.StopSymbolEffect("Blur");
        }
        if (landingAnticipation != null)
        {
            foreach (int row in landingAnticipation)
            {
                SymbolView tile = GetSymbolAtRelative(row);
                if (tile != null)
                {
                    tile.DisplaySymbolEffect("Anticipation", 1f);
                }
            }
        }
        if (wasSpinning && OnSpinCompleted != null)
        {
            OnSpinCompleted(this, EventArgs.Empty);
        }
    }

    private void UpdateEffects()
    {
        if (effects.Count == 0)
        {
            return;
        }
        // A duration of 0 or less lasts until stopped.
        foreach (string effect in new List<string>(effects.Keys))
        {
            if (effects[effect] > 0)
            {
                effects[effect] -= Time.deltaTime;
                if (effects[effect] <= 0)
                {
                    StopReelEffect(effect);
                }
            }
        }
    }

    private int Count
    {
        get { return symbols == null ? 0 : symbols.Count; }
    }

    private float Wrap(float position)
    {
        if (Count == 0)
        {
            return position;
        }
        position %= Count;
        return position < 0 ? position + Count : position;
    }

    /// <summary>
    /// Makes the tiles the reel needs and places each on its strip index: tile k shows index
    /// floor(ReelPosition) + k - 1 (k = 0 is the buffer above the top row).
    /// </summary>
    private void Layout()
    {
        if (Count == 0)
        {
            return;
        }

        while (tiles.Count < visibleSymbols + 2)
        {
            SymbolView tile = SymbolViewPrefab != null
                ? SymbolViewPool.Instance.GetSymbolView(SymbolViewPrefab)
                : new GameObject("Symbol").AddComponent<SymbolView>();
            tile.transform.parent = transform;
            tile.transform.localScale = Vector3.one;
            tiles.Add(tile);
        }
        while (tiles.Count > visibleSymbols + 2)
        {
            SymbolViewPool.Instance.ReleaseSymbolView(tiles[tiles.Count - 1]);
            tiles.RemoveAt(tiles.Count - 1);
        }

        int top = Mathf.FloorToInt(reelPosition);
        float offset = reelPosition - top;
        float height = size.y / visibleSymbols;
        for (int k = 0; k < tiles.Count; k++)
        {
            int index = (int)Wrap(top + k - 1);
            WeightedSymbol stop = symbols[index];
            SymbolView tile = tiles[k];
            tile.CurrentReelIndex = ReelIndex;
            tile.ArtSet = ArtSet;
            tile.SymbolBGName = SymbolBG;
            tile.SetParts(stop.SubPiecePosition, stop.TotalPieces, stop.TotalPieces);
            Resource grant = ResourceGrantSymbols != null && index < ResourceGrantSymbols.Count ? ResourceGrantSymbols[index] : null;
            Symbol swap = null;
            if (grant != null)
            {
                swap = new Symbol { Name = grant.Name };
            }
            else if (SwapSymbols != null && stop.Symbol != null)
            {
                SwapSymbols.TryGetValue(stop.Symbol, out swap);
            }
            tile.SwappedSymbol = swap;
            tile.Symbol = stop.Symbol;
            if (IsSpinning && showSpinningSymbols && !tile.HasEffect("Blur"))
            {
                tile.DisplaySymbolEffect("Blur", 0f);
            }
            tile.transform.localPosition = new Vector3(0f, size.y / 2f - (k - 1 - offset + 0.5f) * height, 0f);
        }
    }
}
