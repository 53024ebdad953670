/*
 * Scrolls a repeating background strip left every frame, using the source object plus two runtime
 * clones laid end to end, and slides an optional far layer left until it reaches a limit.
 * InitSeamlessBackground measures the strip width, spawns the clones and lays them out. Update
 * then shifts each of the three by a fixed step and wraps any that pass the left limit to the
 * right of another. ResetScrollingBackgroundView restores the starting layout. Distances are
 * applied per Update call and are not scaled by frame time.
 */
using UnityEngine;
using Holoville.HOTween;

public class ScrollingBackgroundView : MonoBehaviour {

	public GameObject BackgroundSource;
	public GameObject FarBackground;
	public float BackgroundMoveDistanceOnUpdate;
	public float BackgroundOffsetSpeedBasedOnDynamicContentDirection;
	public float FarBackgroundMoveDistanceOnUpdate;
	public float FarBackgroundRightLimitX;

	public bool IsEnabledScrolling { get; set; }
	public bool IsScrollingBackwards { get; set; }

	/// <summary>
	/// This counts the source and the two clones, and it also appears in the width and limit
	/// formulas.
	/// </summary>
	const float NUMBER_OF_SCROLLING_BACKGROUND_INSTANCES = 3f;

	// Left boundary where a background instance jumps back to the right
	float BackgroundLeftXLimitBeforeJumpToRight { get; set; }

	// Far background start x in the prefab
	float FarBackgroundStartX { get; set; }

	/// <summary>
	/// One strip width right of the source's starting x; the left wrap limit is derived from it.
	/// </summary>
	float SeamlessBackgroundSpawnX { get; set; }

	/// <summary>
	/// The width of one strip in local units, trimmed by three per-frame steps; it is the spacing
	/// between neighbouring instances.
	/// </summary>
	float BackgroundSourcePixelWidth { get; set; }

	GameObject SecondaryBackground { get; set; }

	GameObject ThirdBackground { get; set; }

	Vector3 BackgroundOriginalPosition { get; set; }

	void Start() {
		if(BackgroundSource != null) {
			if(FarBackground != null) {
				FarBackgroundStartX = FarBackground.transform.localPosition.x;
			}
			// Kept so that layout resets and wrap jumps put every instance back at the original y
			// and z.
			BackgroundOriginalPosition = new Vector3(BackgroundSource.transform.localPosition.x,
				BackgroundSource.transform.localPosition.y, BackgroundSource.transform.localPosition.z);
		} else {
			Debug.LogWarning("No BackgroundSource in ScrollingBackgroundView script.");
		}
	}

	/// <summary>
	/// Start must have run with BackgroundSource set and carrying a Renderer. The clones are made
	/// only on the first call; later calls only re-enable scrolling.
	/// </summary>
	public void InitSeamlessBackground(Transform featureViewTransform) {
		IsEnabledScrolling = true;
		if(SecondaryBackground == null && ThirdBackground == null) {
			// For example, a world width of 1200 at lossy scale 2 gives 600 local units; with a
			// step of 5, the result is 600 - 15 = 585.
			BackgroundSourcePixelWidth = BackgroundSource.GetComponent<Renderer>().bounds.size.x * (1f/BackgroundSource.transform.lossyScale.x) -
				(BackgroundMoveDistanceOnUpdate * NUMBER_OF_SCROLLING_BACKGROUND_INSTANCES);
			SeamlessBackgroundSpawnX = BackgroundSource.transform.localPosition.x + BackgroundSourcePixelWidth;
			// Three widths left of the spawn point, which is two widths left of the start: with a
			// start of 0 and a width of 585, the spawn point is 585 and the limit is -1170.
			BackgroundLeftXLimitBeforeJumpToRight = SeamlessBackgroundSpawnX - (BackgroundSourcePixelWidth * NUMBER_OF_SCROLLING_BACKGROUND_INSTANCES);
			SecondaryBackground = Util.InstantiateOnParent(BackgroundSource, featureViewTransform);
			SecondaryBackground.transform.localScale = BackgroundSource.transform.localScale;
			ThirdBackground = Util.InstantiateOnParent(BackgroundSource, featureViewTransform);
			ThirdBackground.transform.localScale = BackgroundSource.transform.localScale;
			InitBackgroundPositions();
		}
	}

	/// <summary>
	/// The clones from InitSeamlessBackground must already exist, because InitBackgroundPositions
	/// moves them. The far layer tweens back to its starting x linearly over one second.
	/// </summary>
	public void ResetScrollingBackgroundView() {
		if(FarBackground != null) {
			HOTween.To(FarBackground.transform, 1f, new TweenParms().Prop("localPosition", new Vector3(FarBackgroundStartX,
				FarBackground.transform.localPosition.y, FarBackground.transform.localPosition.z)).Ease(EaseType.Linear));
		}
		InitBackgroundPositions();
	}

	public void UpdateBackgroundViewImmediate() {
		if(BackgroundSource != null && SecondaryBackground != null && ThirdBackground != null && IsEnabledScrolling) {
			float parentalScrollOffset = 0f;
			float seamlessJump = 0f;

			// Backwards scrolling adds an extra amount to each step and pulls wrap targets left by
			// that same amount.
			if(IsScrollingBackwards) {
				parentalScrollOffset = BackgroundOffsetSpeedBasedOnDynamicContentDirection;
			}

			// The order is fixed. The source wraps to the right of the third instance, the
			// secondary to the right of the source that just moved, and the third to the right of
			// the secondary that just moved, so each wrap lands one width past its neighbour.
			if(BackgroundSource.transform.localPosition.x <= BackgroundLeftXLimitBeforeJumpToRight) {
				seamlessJump = ThirdBackground.transform.localPosition.x + BackgroundSourcePixelWidth - parentalScrollOffset;
				BackgroundSource.transform.localPosition = new Vector3(seamlessJump, BackgroundOriginalPosition.y, BackgroundOriginalPosition.z);
			} else {
				BackgroundSource.transform.localPosition = new Vector3(BackgroundSource.transform.localPosition.x -
					(BackgroundMoveDistanceOnUpdate + parentalScrollOffset), BackgroundSource.transform.localPosition.y,
					BackgroundSource.transform.localPosition.z);
			}

			if(SecondaryBackground.transform.localPosition.x <= BackgroundLeftXLimitBeforeJumpToRight) {
				seamlessJump = BackgroundSource.transform.localPosition.x + BackgroundSourcePixelWidth - parentalScrollOffset;
				SecondaryBackground.transform.localPosition = new Vector3(seamlessJump, BackgroundOriginalPosition.y,
					BackgroundOriginalPosition.z);
			} else {
				SecondaryBackground.transform.localPosition = new Vector3(SecondaryBackground.transform.localPosition.x -
					(BackgroundMoveDistanceOnUpdate + parentalScrollOffset), SecondaryBackground.transform.localPosition.y,
					SecondaryBackground.transform.localPosition.z);
			}

			if(ThirdBackground.transform.localPosition.x <= BackgroundLeftXLimitBeforeJumpToRight) {
				seamlessJump = SecondaryBackground.transform.localPosition.x + BackgroundSourcePixelWidth - parentalScrollOffset;
				ThirdBackground.transform.localPosition = new Vector3(seamlessJump, BackgroundOriginalPosition.y,
					BackgroundOriginalPosition.z);
			} else {
				ThirdBackground.transform.localPosition = new Vector3(ThirdBackground.transform.localPosition.x -
					(BackgroundMoveDistanceOnUpdate + parentalScrollOffset), ThirdBackground.transform.localPosition.y,
					ThirdBackground.transform.localPosition.z);
			}
		}
	}

	/// <summary>
	/// Places the three instances end to end from the original position, each one width right of
	/// the one before.
	/// </summary>
	void InitBackgroundPositions() {
		BackgroundSource.transform.localPosition = BackgroundOriginalPosition;

		SecondaryBackground.transform.localPosition = new Vector3(BackgroundSource.transform.localPosition.x + BackgroundSourcePixelWidth,
			BackgroundOriginalPosition.y, BackgroundOriginalPosition.z);

		ThirdBackground.transform.localPosition = new Vector3(SecondaryBackground.transform.localPosition.x + BackgroundSourcePixelWidth,
			BackgroundOriginalPosition.y, BackgroundOriginalPosition.z);
	}

	void UpdateFarBackGroundViewImmediate() {
		if(FarBackground != null) {
			// The far layer moves left only while it is at or right of FarBackgroundRightLimitX,
			// so it stops once it first passes the limit.
			if(FarBackground.transform.localPosition.x >= FarBackgroundRightLimitX) {
				FarBackground.transform.localPosition = new Vector3(FarBackground.transform.localPosition.x - FarBackgroundMoveDistanceOnUpdate,
					FarBackground.transform.localPosition.y, FarBackground.transform.localPosition.z);
			}
		}
	}

	/// <summary>
	/// Both steps run every frame; the near strip moves only when scrolling is enabled and the
	/// clones exist.
	/// </summary>
	void Update () {
		UpdateBackgroundViewImmediate();
		UpdateFarBackGroundViewImmediate();
	}
}
