/*
 * Resizes sliced sprites to span the distance between an anchor and a target transform, and
 * centres other objects between the two on X. It runs in LateUpdate, also in edit mode, and only
 * redoes the work when the target has moved since the last pass. After each resize it calls
 * OnExpanded so listeners can react to the new size.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class ExpandToArea : MonoBehaviour
{
	[Serializable]
	public class Entry
	{
		public tk2dSlicedSprite Slice;
		public Vector2 InsetPixels;
	}

    public Entry[] SlicesToExpand;

    public Transform AnchorPosition;
    public Transform TargetPosition;

    public bool ExpandX;
	public bool ExpandY;

    public Transform[] ObjectsToCenter;

    public System.Action OnExpanded { get; set; }

    private Vector3 CurrentPosition { get; set; }

    void Start()
    {
    }

    void LateUpdate()
    {
        if (TargetPosition == null)
        {
            return;
        }

        // CurrentPosition is saved at the end of each pass, so a target that has not moved costs
        // nothing.
        if(CurrentPosition == TargetPosition.position)
        {
            return;
        }

        Vector3 diff = TargetPosition.position - AnchorPosition.position;
        Vector2 diffOrtho = new Vector2(Mathf.Abs(diff.x), Mathf.Abs(diff.y));
        float pixelsPerUnit = 36f;

        for (int i = 0; i < SlicesToExpand.Length; ++i)
		{
            tk2dSlicedSprite slice = SlicesToExpand[i].Slice;
			if (slice == null)
			{
				continue;
			}

			Vector2 dimension = slice.dimensions;

			if (ExpandX)
			{
				// World distance is turned into sprite pixels at a fixed 36 per unit, divided by
				// the sprite's scale, minus the inset on both sides. For example, 5 units at scale
				// 2 with an inset of 4 gives 5 × 36 / 2 − 8 = 82.
				dimension.x = diffOrtho.x * pixelsPerUnit * (1 / slice.scale.x);
                dimension.x -= SlicesToExpand[i].InsetPixels.x * 2;
			}

			if (ExpandY)
			{
				dimension.y = diffOrtho.y * pixelsPerUnit * (1 / slice.scale.y);
                dimension.y -= SlicesToExpand[i].InsetPixels.y * 2;
			}

			slice.dimensions = dimension;
		}

        for(int i = 0; i < ObjectsToCenter.Length; ++i)
        {
            Vector3 center = ObjectsToCenter[i].transform.position;
            if(ExpandX)
            {
                // Only the X position is centred; Y and Z keep their values.
                center.x = AnchorPosition.position.x + (diff.x / 2);
            }

            ObjectsToCenter[i].transform.position = center;
        }

        if (OnExpanded != null)
        {
            OnExpanded();
        }

        CurrentPosition = TargetPosition.position;
    }

	private float PixelsPerUnit
	{
		get
		{
			tk2dCamera camera = Camera.main.GetComponent<tk2dCamera>();
			return camera.TargetResolution.y / camera.CameraSettings.orthographicSize;
		}
	}
}
