using UnityEngine;

/// <summary>
/// A remote image; Texture stays null when none could be had.
/// </summary>
public class RemoteTexture : RemoteAsset
{
    public Texture2D Texture { get; private set; }

    protected override void Parse(byte[] bytes)
    {
        var texture = new Texture2D(2, 2);
        if (texture.LoadImage(bytes))
        {
            Texture = texture;
        }
    }
}
