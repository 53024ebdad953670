using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A symbol of a generic machine, whose art is spread over several sprite collections: Sprite
/// shows the symbol's art from the collection that holds it.
/// </summary>
public class GenericSymbol : SimpleSymbol
{
    public tk2dSprite Sprite;
    public List<tk2dSpriteCollectionData> Collections = new List<tk2dSpriteCollectionData>();

    /// <summary>
    /// The first collection holding a sprite of that name, or null.
    /// </summary>
    public tk2dSpriteCollectionData GetCollectionWithSprite(string spriteName)
    {
        return Collections.Find(c => c != null && c.GetSpriteIdByName(spriteName, -1) >= 0);
    }

    /// <summary>
    /// Hides or shows the symbol's own art, e.g. while an effect stands in its place.
    /// </summary>
    public void SetOriginalSpriteSymbolVisibility(bool visible)
    {
        if (Sprite != null)
        {
            Sprite.gameObject.SetActive(visible);
        }
    }

    protected override void UpdateArt()
    {
        base.UpdateArt();
        if (Sprite != null && Symbol != null)
        {
            tk2dSpriteCollectionData collection = GetCollectionWithSprite(Symbol.ArtAsset);
            if (collection != null)
            {
                Sprite.SetSprite(collection, Symbol.ArtAsset);
            }
        }
    }
}
