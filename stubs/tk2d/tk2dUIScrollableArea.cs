// Replaces 2D Toolkit (tk2d): the scrollable area. It keeps its content length, visible length
// and value (0 at the start, 1 at the end), places its content container by them and raises
// OnScroll (and its send-message target) when the value changes, and OnPageLanded with the
// page (a visible length each) that a set value comes to rest nearest.
using System;
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
    public enum Axes { XAxis, YAxis }

    public Axes scrollAxes = Axes.YAxis;
    public GameObject contentContainer;
    public tk2dUIItem backgroundUIItem;
    public bool allowSwipeScrolling = true;
    public GameObject sendMessageTarget;
    public string SendMessageOnScrollMethodName = "";
    [SerializeField] private float contentLength = 1f;
    [SerializeField] private float visibleAreaLength = 1f;
    [SerializeField] private float percent;

    public event Action<tk2dUIScrollableArea> OnScroll;
    public event Action<int> OnPageLanded;

    public float ContentLength
    {
        get { return contentLength; }
        set { Resize(value, visibleAreaLength); }
    }

    public float VisibleAreaLength
    {
        get { return visibleAreaLength; }
        set { Resize(contentLength, value); }
    }

    /// <summary>The length of one page: the visible area.</summary>
    public float PageSize
    {
        get { return visibleAreaLength; }
    }

    public float Value
    {
        get { return percent; }
        set
        {
            value = Mathf.Clamp01(value);
            if (value != percent)
            {
                percent = value;
                if (OnScroll != null)
                {
                    OnScroll(this);
                }
                if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName))
                {
                    sendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this);
                }
            }
            // The content is placed by the value set even when it is unchanged (the game may have
            // moved the content container itself).
            UpdateContentPosition();
            if (OnPageLanded != null && visibleAreaLength > 0f)
            {
                OnPageLanded(Mathf.RoundToInt(ScrolledDistance / visibleAreaLength));
            }
        }
    }

    /// <summary>
    /// The extent, along the scroll axis, of the sprites and text meshes shown in the content
    /// container, in its local space.
    /// </summary>
    public float MeasureContentLength()
    {
        if (contentContainer == null)
        {
            return 0f;
        }
        Matrix4x4 toContent = contentContainer.transform.worldToLocalMatrix;
        float min = float.MaxValue, max = float.MinValue;
        foreach (tk2dBaseSprite sprite in contentContainer.GetComponentsInChildren<tk2dBaseSprite>())
        {
            Measure(sprite.transform, sprite.GetBounds(), toContent, ref min, ref max);
        }
        foreach (tk2dTextMesh textMesh in contentContainer.GetComponentsInChildren<tk2dTextMesh>())
        {
            Measure(textMesh.transform, textMesh.GetEstimatedMeshBoundsForString(textMesh.text), toContent, ref min, ref max);
        }
        return max > min ? max - min : 0f;
    }

    private void Measure(Transform t, Bounds bounds, Matrix4x4 toContent, ref float min, ref float max)
    {
        int axis = scrollAxes == Axes.XAxis ? 0 : 1;
        foreach (Vector3 corner in new[] { bounds.min, bounds.max })
        {
            float v = toContent.MultiplyPoint(t.TransformPoint(corner))[axis];
            min = Mathf.Min(min, v);
            max = Mathf.Max(max, v);
        }
    }

    // How far the content is scrolled: Value times the hidden length.
    private float ScrolledDistance
    {
        get { return percent * Mathf.Max(0f, contentLength - visibleAreaLength); }
    }

    // A new length keeps the scrolled distance, so Value changes with it.
    private void Resize(float newContentLength, float newVisibleAreaLength)
    {
        float offset = ScrolledDistance;
        contentLength = Mathf.Max(0f, newContentLength);
        visibleAreaLength = Mathf.Max(0f, newVisibleAreaLength);
        float hidden = contentLength - visibleAreaLength;
        percent = hidden > 0f ? Mathf.Clamp01(offset / hidden) : 0f;
        UpdateContentPosition();
    }

    // Content scrolled to Value: moved left (x) or up (y) by Value times the hidden length.
    private void UpdateContentPosition()
    {
        if (contentContainer == null)
        {
            return;
        }
        float offset = ScrolledDistance;
        Vector3 position = contentContainer.transform.localPosition;
        if (scrollAxes == Axes.XAxis)
        {
            position.x = -offset;
        }
        else
        {
            position.y = offset;
        }
        contentContainer.transform.localPosition = position;
    }
}
