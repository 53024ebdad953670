/*
 * Serializable pairing of a prefab with an integer multiplier type.
 */
using System;
using UnityEngine;

[Serializable]
public class MultiplierWildSymbol {
	public GameObject SymbolPrefab;
	public int MultiplierType;
}
