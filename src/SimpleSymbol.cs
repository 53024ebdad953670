using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// One tile of a SimpleReelView strip: shows the weighted symbol the reel puts on it, drawn from
/// the reel's art set. Its sprite is the symbol's ArtAsset, "_&lt;piece&gt;" added for a piece of a
/// tall symbol, then the current suffix (e.g. a blurred art while spinning) when the art set has it.
/// </summary>
public class SimpleSymbol : MonoBehaviour
{
    public tk2dSprite SymbolSprite;

    private WeightedSymbol weightedSymbol;

    private string spriteSuffix = string.Empty;

    private readonly List<object> symbolComponents = new List<object>();

    public int ReelIndex { get; set; }

    /// <summary>
    /// The row the tile stands on, 0 at the top of the visible rows, -1 for the buffer tile above.
    /// </summary>
    public int VisibleIndex { get; set; }

    public tk2dSpriteCollectionData ArtSet { get; set; }

    public float SymbolWidth { get; set; }

    public float SymbolHeight { get; set; }

    /// <summary>
    /// Where a shift of the reel started from.
    /// </summary>
    public float ShiftingY { get; set; }

    /// <summary>
    /// The tiles above and below on the reel's looped strip.
    /// </summary>
    public SimpleSymbol Previous { get; set; }

    public SimpleSymbol Next { get; set; }

    /// <summary>
    /// The watermark shown over the symbol during a watermark feature.
    /// </summary>
    public GameObject Watermark { get; set; }

    public WeightedSymbol WeightedSymbol
    {
        get { return weightedSymbol; }
        set
        {
            weightedSymbol = value;
            UpdateArt();
        }
    }

    public Symbol Symbol
    {
        get { return weightedSymbol != null ? weightedSymbol.Symbol : null; }
    }

    public string SymbolName
    {
        get { return Symbol != null ? Symbol.Name : null; }
    }

    /// <summary>
    /// Objects that change how this tile shows its symbol, e.g. the piece of a super symbol.
    /// </summary>
    public List<object> SymbolComponents
    {
        get { return symbolComponents; }
    }

    public void AddSymbolComponent(object component)
    {
        symbolComponents.Add(component);
    }

    public void RemoveSymbolComponentsOfType<T>()
    {
        symbolComponents.RemoveAll(c => c is T);
    }

    public void SetSpriteSuffix(string suffix)
    {
        spriteSuffix = suffix ?? string.Empty;
        UpdateArt();
    }

    /// <summary>
    /// Shows or hides the symbol's art, e.g. while an animated copy plays in its place.
    /// </summary>
    public void SetSymbolActive(bool active)
    {
        if (SymbolSprite != null)
        {
            SymbolSprite.gameObject.SetActive(active);
        }
    }

    public void SetTint(Color color)
    {
        if (SymbolSprite != null)
        {
            SymbolSprite.color = color;
        }
    }

    public Tweener SetTintOverTime(Color color, float seconds)
    {
        return SymbolSprite != null ? HOTween.To(SymbolSprite, seconds, new TweenParms().Prop("color", color)) : null;
    }

    public void UpdateSortLayer(int sortingOrder)
    {
        if (SymbolSprite != null)
        {
            SymbolSprite.SortingOrder = sortingOrder;
        }
    }

    /// <summary>
    /// How far the centre of the whole tall symbol lies above this piece's centre: piece 1 of 3
    /// (the top) gives one symbol height down, piece 3 one up; a one-piece symbol gives 0.
    /// </summary>
    public float CalculateSymbolOffset(int totalPieces, int subPiecePosition)
    {
        if (totalPieces <= 1)
        {
            return 0f;
        }
        return (subPiecePosition - (totalPieces + 1) / 2f) * SymbolHeight;
    }

    protected virtual void UpdateArt()
    {
        if (SymbolSprite == null || Symbol == null)
        {
            return;
        }
        string spriteName = Symbol.ArtAsset;
        if (weightedSymbol.TotalPieces > 1)
        {
            spriteName += "_" + weightedSymbol.SubPiecePosition;
        }
        tk2dSpriteCollectionData collection = ArtSet != null ? ArtSet : SymbolSprite.Collection;
        if (spriteSuffix.Length == 0 || !SymbolSprite.SetSprite(collection, spriteName + spriteSuffix))
        {
            SymbolSprite.SetSprite(collection, spriteName);
        }
    }
}
