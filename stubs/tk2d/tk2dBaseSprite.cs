// Replaces 2D Toolkit (tk2d): sprites. A sprite keeps its collection, sprite id and name, colour
// and scale; the sliced sprite its dimensions, the clipped sprite its clip rect. Its MeshRenderer's
// bounds are the sprite's.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour, IMeshBuilder
{
    [SerializeField] private tk2dSpriteCollectionData collection;
    [SerializeField] private int _spriteId;
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private Vector3 _scale = Vector3.one;
    // The name last asked for; kept even where the collection holds no sprite of that name, as
    // collections built without an atlas are empty.
    [SerializeField] private tk2dSpriteDefinition missing;
    [SerializeField] private int sortingOrder;

    public int SortingOrder
    {
        get { return sortingOrder; }
        set { sortingOrder = value; }
    }

    public tk2dSpriteCollectionData Collection
    {
        get { return collection; }
        set { collection = value; }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set
        {
            _spriteId = value;
            missing = null;
        }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; }
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            tk2dSpriteDefinition definition = collection == null || missing != null ? null : collection.GetDefinition(_spriteId);
            return definition ?? (missing ??= new tk2dSpriteDefinition());
        }
    }

    public int GetSpriteIdByName(string name)
    {
        return collection == null ? 0 : collection.GetSpriteIdByName(name);
    }

    public void SetSprite(int newSpriteId)
    {
        spriteId = newSpriteId;
    }

    public bool SetSprite(string spriteName)
    {
        int id = collection == null ? -1 : collection.GetSpriteIdByName(spriteName, -1);
        spriteId = id;
        if (id < 0)
        {
            missing = new tk2dSpriteDefinition { name = spriteName };
        }
        return id >= 0;
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        spriteId = newSpriteId;
    }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName)
    {
        collection = newCollection;
        return SetSprite(spriteName);
    }

    /// <summary>Rebuilds the sprite's mesh; nothing is drawn here, so there is none to build.</summary>
    public void Build()
    {
    }

    /// <summary>Local bounds of the sprite, scaled.</summary>
    public virtual Bounds GetBounds()
    {
        Bounds bounds = CurrentSprite.GetBounds();
        return new Bounds(Vector3.Scale(bounds.center, _scale), Vector3.Scale(bounds.size, _scale));
    }

    Bounds IMeshBuilder.MeshBounds
    {
        get { return GetBounds(); }
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] private Vector2 _dimensions = new Vector2(50f, 50f);

    /// <summary>Size in pixels of the collection's texture.</summary>
    public Vector2 dimensions
    {
        get { return _dimensions; }
        set { _dimensions = value; }
    }

    public override Bounds GetBounds()
    {
        Vector2 texel = CurrentSprite.texelSize;
        Vector3 size = Vector3.Scale(new Vector3(_dimensions.x * texel.x, _dimensions.y * texel.y, 0f), scale);
        return new Bounds(new Vector3(size.x * 0.5f, size.y * 0.5f, 0f), size);
    }
}

public class tk2dClippedSprite : tk2dBaseSprite
{
    [SerializeField] private Rect _clipRect = new Rect(0f, 0f, 1f, 1f);

    /// <summary>The visible part of the sprite, as fractions of its width and height.</summary>
    public Rect ClipRect
    {
        get { return _clipRect; }
        set { _clipRect = value; }
    }
}
