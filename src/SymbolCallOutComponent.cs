/*
 * Plays a call-out sound and places one effect instance on each given symbol. The instances are
 * kept, so the next spawn or DestroyVFXs removes them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SymbolCallOutComponent : MonoBehaviour {

	public AudioClip SFX;
	public AudioMixerGroup MixerGroup;
	public GameObject VFX;
	private List<GameObject> VFXs;

	public void TrySpawnVFX(SimpleMachineView view, List<SimpleSymbol> symbols) {
		if (VFXs != null) {
			DestroyVFXs();
		}

		if(VFX != null) {
			VFXs = new List<GameObject>();
			foreach (SimpleSymbol symbol in symbols) {
				// The reel's current symbol at the visible row supplies the position; z keeps the
				// effect prefab's own depth.
				var symbolTransform = view.Reels[symbol.ReelIndex].GetSymbolAtIndex(symbol.VisibleIndex).gameObject.transform;
				var SymbolCallOutVFX = Util.InstantiateOnParent(VFX, view.Reels[symbol.ReelIndex].SymbolHolder.transform);
				SymbolCallOutVFX.transform.localPosition = new Vector3(symbolTransform.localPosition.x, symbolTransform.localPosition.y,
					SymbolCallOutVFX.transform.localPosition.z);
				VFXs.Add(SymbolCallOutVFX);
			}
		}
	}

	public void PlaySymbolCallOutAudio() {
		if (SFX != null) {
			// The mixer group is applied only when one is set; otherwise the returned source keeps
			// its output.
			var audioSource = SlotsAudioManager.Instance.PlayUnique(SFX);
			if (MixerGroup != null) {
				audioSource.outputAudioMixerGroup = MixerGroup;
			}
		}
	}

	public void DestroyVFXs() {
		if (VFXs != null) {
			foreach (var symbolCallOutVFX in VFXs) {
				Destroy(symbolCallOutVFX);
			}
			VFXs.Clear();
		}
	}
}
