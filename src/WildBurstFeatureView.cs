/*
 * Tracks wild burst effect instances alongside their grid points, dims them all and re-lights the
 * ones that match a winning symbol. AddVFX keeps the two lists aligned by index. FadeAllVFX greys
 * every instance, HighlightVFX finds the matching instances, and HighlightVFXAt restores full
 * colour and the win overlay. CleanUp, which also runs on destroy, removes everything.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

public class WildBurstFeatureView : MonoBehaviour {
	public SimpleTransition BurstTransition;
	public float SpawnInterval;

	/// <summary>
	/// Parallel to WildBurstVFXPoints, so entry i is the effect placed at point i.
	/// </summary>
	public List<GameObject> WildBurstVFXInstances { get; set; }
	public List<Point> WildBurstVFXPoints { get; set; }

	void Start () {
		WildBurstVFXInstances = new List<GameObject>();
		WildBurstVFXPoints = new List<Point>();
	}

	public void AddVFX(GameObject vfx, Point point) {
		WildBurstVFXInstances.Add(vfx);
		WildBurstVFXPoints.Add(point);
	}

	public void FadeAllVFX() {
		foreach (var vfx in WildBurstVFXInstances) {
			var symbolAnim = vfx.GetComponent<SymbolAnimation>();
			if (symbolAnim != null) {
				symbolAnim.MakeStatic(false, false);
				// Animations restart only when the ForceStaticSymbols experiment value is 0.
				if (UserManager.Instance.GetExperiment("ForceStaticSymbols") == 0) {
					symbolAnim.Rewind();
					symbolAnim.Play(new SymbolAnimation.PaylineAnimationState());
				}
				if (symbolAnim._featureWinOverlay != null) symbolAnim._featureWinOverlay.SetActive(false);
			}

			foreach (var sprite in vfx.GetComponentsInChildren<tk2dSprite>()) {
				// Grey at 0.3 marks effects that did not win, and HighlightVFXAt sets them back to
				// white.
				sprite.color = new Color(0.3f, 0.3f, 0.3f, 1f);
			}
		}
	}

	public void HighlightVFX(SimpleSymbol simpleSymbol, Transform transform, WildBurstDisplayMechanic displayMech) {
		if (displayMech != null) {
			// Wider shapes match a stored point exactly; otherwise each display point covers
			// Shape.Height rows starting at its Y.
			if (displayMech.Shape.Width > 1) {
				for (int i = 0; i < WildBurstVFXPoints.Count; i++) {
					if (WildBurstVFXPoints[i].X == simpleSymbol.ReelIndex) {
						if (WildBurstVFXPoints[i].Y == simpleSymbol.VisibleIndex) {
							HighlightVFXAt(i);
						}
					}
				}
			}
			else {
				// Point index i is used as the effect index, so display points must be in the same
				// order the effects were added.
				for (int i = 0; i < displayMech.Points.Count; i++) {
					if (displayMech.Points[i].X == simpleSymbol.ReelIndex) {
						// For example, Y 1 with Height 3 matches rows 1 to 3, and row 4 fails
						// because 1 + 3 > 4 is false.
						if (simpleSymbol.VisibleIndex >= displayMech.Points[i].Y) {
							if (displayMech.Points[i].Y + displayMech.Shape.Height > simpleSymbol.VisibleIndex) {
								HighlightVFXAt(i);
							}
						}
					}
				}
			}
		}
	}

	private void HighlightVFXAt(int index) {
		// Indexes beyond the instance list are ignored.
		if (WildBurstVFXInstances != null && WildBurstVFXInstances.Count > index) {
			var vfxSprite = WildBurstVFXInstances[index];
			foreach (var sprite in vfxSprite.GetComponentsInChildren<tk2dSprite>()) {
				sprite.color = new Color(1f, 1f, 1f, 1f);
			}
			var symbolAnim = vfxSprite.GetComponent<SymbolAnimation>();
			if (symbolAnim != null && symbolAnim._featureWinOverlay != null) symbolAnim._featureWinOverlay.SetActive(true);
			// A positive experiment value shows the static frame; otherwise the animation is shown
			// and the static frame hidden.
			if (UserManager.Instance.GetExperiment("ForceStaticSymbols") > 0) {
				if (symbolAnim != null) symbolAnim.MakeStatic(true, true);
			}
			else {
				if (symbolAnim != null) symbolAnim.ShowAnimAndHideStatic();
			}
		}
	}

	public void CleanUp() {
		if (WildBurstVFXInstances != null) {
			foreach (var vfx in WildBurstVFXInstances) {
				Destroy(vfx);
			}
			WildBurstVFXInstances.Clear();
		}
		if (WildBurstVFXPoints != null) {
			WildBurstVFXPoints.Clear();
		}
	}

	void OnDestroy() {
		CleanUp();
	}
}
