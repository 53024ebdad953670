using System.Collections.Generic;
using UnityEngine;
using Engine;

/// <summary>
/// One symbol tile of a ReelView: draws its symbol's art (and background) from the reel's sprite
/// collection. A tall symbol is drawn in parts, one part per tile. Effects are timed: each one is
/// shown until its duration runs out or it is stopped.
/// </summary>
public class SymbolView : MonoBehaviour, ISymbolView
{
    public tk2dSprite Sprite;
    public tk2dSprite Background;

    private Symbol symbol;
    private float shaderAmount = 1f;
    private Dictionary<string, float> effects = new Dictionary<string, float>();

    public tk2dSpriteCollectionData ArtSet { get; set; }
    public int CurrentReelIndex { get; set; }
    public int CurrentStickyPos { get; set; }
    public Symbol SwappedSymbol { get; set; }
    public string SymbolBGName { get; set; }
    public int Part { get; private set; }
    public int PartCount { get; private set; }
    public int PartHeight { get; private set; }
    public int SwappedPart { get; private set; }
    public int SwappedPartCount { get; private set; }
    public int SwappedPartHeight { get; private set; }

    public Symbol Symbol
    {
        get { return symbol; }
        set
        {
            symbol = value;
            UpdateArt();
        }
    }

    /// <summary>
    /// Brightness of the symbol: 1 is full, lower values dim it.
    /// </summary>
    public float ShaderAmount
    {
        get { return shaderAmount; }
        set
        {
            shaderAmount = value;
            if (Sprite != null)
            {
                Sprite.color = new Color(value, value, value, 1f);
            }
        }
    }

    /// <summary>
    /// The part of a tall symbol this tile shows (1-based; 0 for a whole symbol), of how many, and
    /// the rows the symbol spans.
    /// </summary>
    public void SetParts(int part, int partCount, int height)
    {
        Part = part;
        PartCount = partCount;
        PartHeight = height;
        UpdateArt();
    }

    /// <summary>
    /// The parts of SwappedSymbol, the symbol shown in place of this one while it is swapped.
    /// </summary>
    public void SetSwappedParts(int part, int partCount, int height)
    {
        SwappedPart = part;
        SwappedPartCount = partCount;
        SwappedPartHeight = height;
        UpdateArt();
    }

    public bool HasEffect(string effect)
    {
        return effects.ContainsKey(effect);
    }

    public void DisplaySymbolEffect(string effect, float duration)
    {
        effects[effect] = duration;
        Transform child = transform.Find(effect);
        if (child != null)
        {
            child.gameObject.SetActive(true);
        }
    }

    public void StopSymbolEffect(string effect)
    {
        effects.Remove(effect);
        Transform child = transform.Find(effect);
        if (child != null)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void StopAllSymbolEffects()
    {
        foreach (string effect in new List<string>(effects.Keys))
        {
            StopSymbolEffect(effect);
        }
    }

    void Update()
    {
        if (effects.Count == 0)
        {
            return;
        }
        // A duration of 0 or less lasts until stopped.
        foreach (string effect in new List<string>(effects.Keys))
        {
            float left = effects[effect];
            if (left > 0)
            {
                left -= Time.deltaTime;
                if (left <= 0)
                {
                    StopSymbolEffect(effect);
                    continue;
                }
                effects[effect] = left;
            }
        }
    }

    /// <summary>
    /// Sprite names are the symbol's ArtAsset, with "_part" added for the parts of a tall symbol.
    /// </summary>
    private void UpdateArt()
    {
        Symbol shown = SwappedSymbol ?? symbol;
        int part = SwappedSymbol != null ? SwappedPart : Part;
        int partCount = SwappedSymbol != null ? SwappedPartCount : PartCount;
        if (Sprite != null && shown != null)
        {
            string spriteName = partCount > 1 ? shown.ArtAsset + "_" + part : shown.ArtAsset;
            if (ArtSet != null)
            {
                Sprite.SetSprite(ArtSet, spriteName);
            }
            else
            {
                Sprite.SetSprite(spriteName);
            }
        }
        if (Background != null && !string.IsNullOrEmpty(SymbolBGName))
        {
            Background.SetSprite(SymbolBGName);
        }
    }
}
