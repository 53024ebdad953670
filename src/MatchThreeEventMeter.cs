/*
 * Drives a match-three event meter: Init hides every fill segment, each FillNext shows one more,
 * and SetAmount writes the winnings text.
 */
using UnityEngine;
using System.Collections.Generic;

public class MatchThreeEventMeter : MonoBehaviour {
	public string assetName;
	public tk2dSprite title;
	public tk2dSprite meterBG;
	public List<GameObject> fill = new List<GameObject>();
	public tk2dTextMesh winnings;

	public void FillNext() {
		// Segments light up in list order; once all are active, the call does nothing.
		foreach (GameObject g in fill) {
			if (!g.activeSelf) {
				g.SetActive(true);
				break;
			}
		}
	}

	public void Init() {
		fill.ForEach(f=>f.SetActive(false));
	}

	public void SetAmount(string amount) {
		winnings.text = amount;
	}
}
