/*
 * Scales the object up from zero to its authored scale with an eased, delayed tween. Awake records
 * that scale, and OnDisable kills the tween and collapses the object again so that the next enable
 * replays the zoom.
 */
using UnityEngine;
using Holoville.HOTween;

public class VFX_ZoomIn : MonoBehaviour {
	public float Duration = 1f;
	public float Delay = 0;
	public bool ReplayOnActivate = true;
	private Vector3 OriginalScale;
	private Tweener myTween;
	public EaseType EaseType = EaseType.EaseOutCubic;
	// Use this for initialization
	void Awake () {
		// Recorded before zeroing, so the tween target is the scale set in the scene.
		OriginalScale = this.transform.localScale;
		this.transform.localScale = Vector3.zero;
	}
	
	void Start()
	{
		DoZoom();
	}
	
	void OnEnable()
	{
		if (ReplayOnActivate)
		{
			DoZoom();
		}
	}

	void OnDisable()
	{
		if (myTween != null)
		{
			myTween.Kill();
		}
		if (ReplayOnActivate) { this.transform.localScale = new Vector3(0, 0, 0); }

	}

	void DoZoom()
	{
		myTween = HOTween.To(
			this.transform,
			Duration,
			new TweenParms()
			.Prop("localScale", OriginalScale)
			.Delay(Delay)
			.Ease(EaseType)
			);
	}
}
