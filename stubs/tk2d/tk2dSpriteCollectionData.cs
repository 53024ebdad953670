// Replaces 2D Toolkit (tk2d): a sprite collection (the named sprites of an atlas), its sprite
// definitions and the size setting used to build one from a texture.
using System;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
    public Material material;
    public string spriteCollectionName = "";

    /// <summary>The number of sprites.</summary>
    public int Count
    {
        get { return spriteDefinitions.Length; }
    }

    public int GetSpriteIdByName(string name)
    {
        return GetSpriteIdByName(name, 0);
    }

    public int GetSpriteIdByName(string name, int defaultValue)
    {
        for (int i = 0; i < spriteDefinitions.Length; i++)
        {
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
            {
                return i;
            }
        }
        return defaultValue;
    }

    internal tk2dSpriteDefinition GetDefinition(int id)
    {
        return id >= 0 && id < spriteDefinitions.Length ? spriteDefinitions[id] : null;
    }

    /// <summary>
    /// Builds a collection on a new GameObject: one sprite per region of the texture, each
    /// centred on its anchor (in pixels), sized by the collection's pixels per meter.
    /// </summary>
    public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
    {
        var data = new GameObject("SpriteFromTexture").AddComponent<tk2dSpriteCollectionData>();
        data.material = new Material(Shader.Find("tk2d/BlendVertexColor"));
        data.material.mainTexture = texture;
        data.spriteDefinitions = new tk2dSpriteDefinition[names.Length];
        float texel = 1f / size.pixelsPerMeter;
        for (int i = 0; i < names.Length; i++)
        {
            Vector2 pixels = new Vector2(regions[i].width, regions[i].height);
            Vector2 centre = pixels * 0.5f - anchors[i];
            data.spriteDefinitions[i] = new tk2dSpriteDefinition
            {
                name = names[i],
                texelSize = new Vector2(texel, texel),
                boundsCenter = new Vector3(centre.x * texel, -centre.y * texel, 0f),
                boundsSize = new Vector3(pixels.x * texel, pixels.y * texel, 0f)
            };
        }
        return data;
    }
}

[Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
    public Vector2 texelSize = Vector2.one;
    public Vector3 boundsCenter;
    public Vector3 boundsSize;

    public Bounds GetBounds()
    {
        return new Bounds(boundsCenter, boundsSize);
    }

    public Bounds GetUntrimmedBounds()
    {
        return GetBounds();
    }
}

public class tk2dSpriteCollectionSize
{
    public float pixelsPerMeter = 100f;

    public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
    {
        return new tk2dSpriteCollectionSize { pixelsPerMeter = pixelsPerMeter };
    }
}
