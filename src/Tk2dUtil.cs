using UnityEngine;

/// <summary>
/// Helpers for 2D Toolkit sprites.
/// </summary>
public static class Tk2dUtil
{
    /// <summary>
    /// Shows the whole texture on the sprite, at the width the sprite had, so a downloaded image
    /// takes the place of the one it replaces.
    /// </summary>
    public static void SwitchToTexture(this tk2dBaseSprite sprite, Texture texture)
    {
        if (sprite == null || texture == null)
        {
            return;
        }
        float width = sprite.CurrentSprite.boundsSize.x;
        float pixelsPerMeter = width > 0f ? texture.width / width : 100f;
        tk2dSpriteCollectionData collection = tk2dSpriteCollectionData.CreateFromTexture(texture, tk2dSpriteCollectionSize.PixelsPerMeter(pixelsPerMeter),
            new string[] { "Image" }, new Rect[] { new Rect(0, 0, texture.width, texture.height) }, new Vector2[] { new Vector2(texture.width / 2f, texture.height / 2f) });
        sprite.SetSprite(collection, "Image");
    }
}
