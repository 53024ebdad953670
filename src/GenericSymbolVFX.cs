using UnityEngine;

/// <summary>
/// A win effect of a generic machine that shows the symbol it plays on.
/// </summary>
public class GenericSymbolVFX : MonoBehaviour
{
    public tk2dSprite SymbolSprite;

    public void SetSymbolSprite(tk2dSpriteCollectionData collection, string spriteName)
    {
        if (SymbolSprite != null)
        {
            SymbolSprite.SetSprite(collection, spriteName);
        }
    }
}
