/*
 * Keeps a group of text meshes centred as their text changes. Start records their combined width,
 * and Recenter shifts Holder by half of any growth since then.
 */
using UnityEngine;

public class CenteredText : MonoBehaviour
{
    public Transform Holder;
    public tk2dTextMesh[] TextFields;

    public float Width
    {
        get;
        set;
    }

    private float DefaultWidth
    {
        get;
        set;
    }

    private void Start()
    {
        DefaultWidth = CalculateWidth();
    }

    public void Recenter()
    {
        // If Recenter runs before Start has measured, or the first measurement was zero, the
        // current width becomes the baseline.
        if (DefaultWidth == 0.0)
        {
            DefaultWidth = CalculateWidth();
        }

        Width = CalculateWidth();
        // Half the change in width; e.g. baseline 100 and new width 140 set Holder's local x to
        // 20.
        float num = (Width - DefaultWidth) / 2f;
        if (Holder != null)
        {
            Holder.localPosition = new Vector3(num, Holder.localPosition.y, Holder.localPosition.z);
        }
    }

    private float CalculateWidth()
    {
        // The running bounds start at the origin, so the measured span always includes x 0, even
        // if every text lies on one side of it.
        Bounds bounds = default(Bounds);
        tk2dTextMesh[] textFields = TextFields;
        foreach (tk2dTextMesh textField in textFields)
        {
            Bounds estimatedMeshBoundsForString = textField.GetEstimatedMeshBoundsForString(textField.text);
            if (estimatedMeshBoundsForString.min.x < bounds.min.x)
            {
                bounds.min = new Vector3(estimatedMeshBoundsForString.min.x, 0f);
            }

            if (estimatedMeshBoundsForString.max.x > bounds.max.x)
            {
                bounds.max = new Vector3(estimatedMeshBoundsForString.max.x, 0f);
            }
        }

        return bounds.max.x - bounds.min.x;
    }
}
