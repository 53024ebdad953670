/*
 * Places multiplier overlay prefabs on the visible wild symbols of a spin and removes them later.
 * Start hooks the machine's spin start, so overlays left over from a spin are destroyed when the
 * next spin begins. Activate(spin) looks up each wild's multiplier and spawns every prefab of that
 * type. Deactivate waits, then destroys the overlays.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class RandomWildSymbolMultiplierFeatureView : RandomWildMultiplierFeatureView {
	public SimpleMachineView AttachedMachine;
	public List<MultiplierWildSymbol> MultiplierWildSymbols;
	public List<RandomWildSymbolMultiplierDisplayMechanic> DisplayMechanics;

	private const float SkippedTextDelay = 2f;

	/// <summary>
	/// Every overlay spawned by Activate(spin), held until the next spin start or the end of
	/// Deactivate's wait.
	/// </summary>
	private List<GameObject> MultiplierPrefabsSpawned;

	public void Start() {
		MultiplierPrefabsSpawned = new List<GameObject>();
		AttachedMachine.OnSpinStartReceiver += this.OnSpinStart;
	}

	public void OnSpinStart(Spin spin) {
		DestroyMultiplierPrefabs();
	}

	public void DestroyMultiplierPrefabs() {
		foreach (GameObject prefab in MultiplierPrefabsSpawned) {
			Destroy(prefab);
		}
	}

	public override void Activate() {
	}

	public void Activate(Spin spin) {
		for (int i = 0; i < AttachedMachine.Reels.Count; i++) {
			// Reels are indexed by column i and visible row j, and the spin result is read at the
			// same [i][j] cell.
			for (int j = 0; j < AttachedMachine.Reels[i].VisibleSymbolHeight; j++) {
				Symbol s = spin.Result.MachineSymbols[i][j];
				if (s.IsWild()) {
					GameObject wildSymbol = AttachedMachine.Reels[i].GetSymbolAtIndex(j).gameObject;
					// A wild with no matching display mechanic gets 1; for example, a wild at (2,
					// 1) with no entry shows the prefab whose MultiplierType is 1, if one exists.
					var wildMultiplier = GetWildMultiplier(i, j);
					foreach (MultiplierWildSymbol multiplierWild in MultiplierWildSymbols) {
						// Each matching entry spawns its own overlay, so repeated types stack on
						// one wild.
						if (multiplierWild.MultiplierType == wildMultiplier) {
							var prefabSpawned = Util.InstantiateOnParent(multiplierWild.SymbolPrefab, AttachedMachine.Reels[i].SymbolHolder.transform);
							// Only the wild's y is copied; x is 0 within the reel column and z is
							// -1.
							prefabSpawned.transform.localPosition = new Vector3(0, wildSymbol.transform.localPosition.y, -1);
							MultiplierPrefabsSpawned.Add(prefabSpawned);
						}
					}
				}
			}
		}
	}

	public int GetWildMultiplier(int x, int y) {
		foreach (var displayMech in DisplayMechanics) {
			if (displayMech.WildSymbol.x == x && displayMech.WildSymbol.y == y) return displayMech.Multiplier;
		}
		return 1;
	}

	// caller to this method is responsible for calling Activate to show 
	// for more 'natural' flow of presentation dependent on the feature 
	public void StartDeactivate(bool isSkipped, Spin spin) {
		StartCoroutine(Deactivate(isSkipped, spin));
	}

	public IEnumerator Deactivate(bool isSkipped, Spin spin) {

		Activate();
	
		// EndDelay comes from the base class, and a skipped presentation uses the fixed 2 second
		// delay instead.
		var textDelay = EndDelay;
		if (isSkipped) {
			textDelay = SkippedTextDelay;
		}
		yield return new WaitForSeconds(textDelay);

		DestroyMultiplierPrefabs();

	}

}
