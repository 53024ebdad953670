// Replaces 2D Toolkit (tk2d): UI layouts. A layout keeps its bounds; a container lays out its
// items whenever its bounds are set.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
    public Vector3 bMin = new Vector3(0f, -1f, 0f);
    public Vector3 bMax = new Vector3(1f, 0f, 0f);

    /// <summary>Sets the bounds from world-space corners, then lays out the children.</summary>
    public void SetBounds(Vector3 pMin, Vector3 pMax)
    {
        Matrix4x4 toLocal = transform.worldToLocalMatrix;
        bMin = toLocal.MultiplyPoint(pMin);
        bMax = toLocal.MultiplyPoint(pMax);
        DoChildLayout();
    }

    protected virtual void DoChildLayout()
    {
    }
}

public class tk2dUILayoutContainer : tk2dUILayout
{
    public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();
    public Vector2 innerSize = Vector2.zero;
}

[Serializable]
public class tk2dUILayoutItem
{
    public tk2dUILayout layout;
    public GameObject gameObj;
    public bool fixedSize;
    public float fillPercentage;
    public float sizeProportion = 1f;
}
