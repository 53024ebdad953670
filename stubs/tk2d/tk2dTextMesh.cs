// Replaces 2D Toolkit (tk2d): the text mesh and its fonts. A text mesh keeps its text, colours,
// scale, anchor, spacing and max chars; Commit() (or the end of the frame) applies them to the
// shown text, whose estimated bounds its MeshRenderer has.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour, IMeshBuilder
{
    [SerializeField] private string _text = "";
    [SerializeField] private Color _color = Color.white;
    [SerializeField] private Color _color2 = Color.white;
    [SerializeField] private bool _useGradient;
    [SerializeField] private Vector3 _scale = Vector3.one;
    [SerializeField] private TextAnchor _anchor;
    [SerializeField] private int _maxChars;
    [SerializeField] private tk2dFontData _font;
    [SerializeField] private float _lineSpacing;
    [SerializeField] private float _spacing;
    [SerializeField] private int _wordWrapWidth;
    [SerializeField] private string formattedText = "";
    private bool dirty;

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; dirty = true; }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; dirty = true; }
    }

    public Color color2
    {
        get { return _color2; }
        set { _color2 = value; dirty = true; }
    }

    public bool useGradient
    {
        get { return _useGradient; }
        set { _useGradient = value; dirty = true; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; dirty = true; }
    }

    public TextAnchor anchor
    {
        get { return _anchor; }
        set { _anchor = value; dirty = true; }
    }

    /// <summary>The most characters shown; 0 shows all.</summary>
    public int maxChars
    {
        get { return _maxChars; }
        set { _maxChars = value; dirty = true; }
    }

    public tk2dFontData font
    {
        get { return _font; }
        set { _font = value; dirty = true; }
    }

    public float LineSpacing
    {
        get { return _lineSpacing; }
        set { _lineSpacing = value; dirty = true; }
    }

    public float Spacing
    {
        get { return _spacing; }
        set { _spacing = value; dirty = true; }
    }

    public int wordWrapWidth
    {
        get { return _wordWrapWidth; }
        set { _wordWrapWidth = value; dirty = true; }
    }

    /// <summary>The text as shown since the last commit.</summary>
    public string FormattedText
    {
        get { return formattedText; }
    }

    public void Commit()
    {
        formattedText = Format();
        dirty = false;
    }

    /// <summary>The characters the text shows, line breaks not counted.</summary>
    public int NumDrawnCharacters()
    {
        return Format().Replace("\n", "").Length;
    }

    private string Format()
    {
        return _maxChars > 0 && _text.Length > _maxChars ? _text.Substring(0, _maxChars) : _text;
    }

    private void LateUpdate()
    {
        if (dirty)
        {
            Commit();
        }
    }

    /// <summary>
    /// Local bounds the string would take: each character advances half the font's line height
    /// plus Spacing, each line the line height plus LineSpacing, placed by the anchor.
    /// </summary>
    public Bounds GetEstimatedMeshBoundsForString(string str)
    {
        float lineHeight = _font != null ? _font.lineHeight : 1f;
        string[] lines = (str ?? "").Split('\n');
        int longest = 0;
        foreach (string line in lines)
        {
            longest = Mathf.Max(longest, line.Length);
        }
        float width = longest * (lineHeight * 0.5f + _spacing) * _scale.x;
        float height = lines.Length * (lineHeight + _lineSpacing) * _scale.y;
        string name = _anchor.ToString();
        float x = name.EndsWith("Left") ? width * 0.5f : name.EndsWith("Right") ? -width * 0.5f : 0f;
        float y = name.StartsWith("Upper") ? -height * 0.5f : name.StartsWith("Lower") ? height * 0.5f : 0f;
        return new Bounds(new Vector3(x, y, 0f), new Vector3(width, height, 0f));
    }

    Bounds IMeshBuilder.MeshBounds
    {
        get { return GetEstimatedMeshBoundsForString(formattedText); }
    }
}

public class tk2dFontData : MonoBehaviour
{
    public float lineHeight = 1f;
}

public class tk2dFont : MonoBehaviour
{
    public tk2dFontData data;
}
