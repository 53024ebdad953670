/*
 * Scales the object, and the tk2d sprites of its children, by the screen's width-to-height ratio
 * relative to 4:3, in the editor as well as in play. Rescale runs on Awake, Start and every
 * Update, but does work only when the ratio differs from the last one applied.
 */
using UnityEngine;

#region Note
/// This script scales an object depending on the screen res.
/// It will make it the proper width without changing the height.
#endregion
[ExecuteInEditMode]
public class ScaleToScreenWidth : MonoBehaviour
{
    public bool useSpriteScale = true;

    public Vector3 startingScale;

    public Vector3[] ChildrenPos;

    public bool ScaleWidthOnly;

    /// <summary>
    /// Starting at -1, which no real width-to-height ratio equals, makes the first Rescale apply.
    /// </summary>
    private float curRatio = -1;

    void Awake()
    {
        Rescale();

    }

    void Start()
    {
        Rescale();

    }

    void Update()
    {
        Rescale();
    }

    void Rescale()
    {
        var curRatio = (float)Screen.width / (float)Screen.height;
        if (curRatio != this.curRatio)
        {
            this.curRatio = curRatio;

            // PC resolution
            const float defaultRatio = 4 / 3f;

            // At 16:9 the factor is 1.778 / 1.333 = 1.333, so a startingScale of (1, 1, 1) becomes
            // (1.333, 1.333, 1), or (1.333, 1, 1) with ScaleWidthOnly.
            Vector3 newScale = new Vector3(startingScale.x * curRatio / defaultRatio, startingScale.y * curRatio / defaultRatio, startingScale.z);

            if (ScaleWidthOnly)
            {
                newScale = new Vector3(startingScale.x * curRatio / defaultRatio, startingScale.y, startingScale.z);
            }

            // With useSpriteScale, the scale goes to a tk2dSprite on this object if one exists,
            // and the transform is left alone.
            if (useSpriteScale)
            {
                if (GetComponent<tk2dSprite>())
                {
                    GetComponent<tk2dSprite>().scale = newScale;
                }
            }
            else
            {
                this.transform.localScale = newScale;
            }


            if (ChildrenPos != null)
            {
                // Only the first ChildrenPos.Length children are moved. Each gets its stored local
                // position times the same factor and the same sprite scale, so each such child
                // needs a tk2dSprite.
                for (int x = 0; x < transform.childCount; x++)
                {
                    if (ChildrenPos.Length > x)
                    {
                        Transform tempchild = this.transform.GetChild(x);
                        tempchild.transform.position = Vector3.zero;
                        tempchild.localPosition = ChildrenPos[x] * (curRatio / defaultRatio);
                        tempchild.GetComponent<tk2dSprite>().scale = newScale;
                    }
                }
            }
        }
    }
}
