/*
 * Groups a named, ordered list of level objects on one MonoBehaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class MachineMasterySet : MonoBehaviour {
	public string MasterySetName;
	public List<MachineMasteryLevelPrefab> Levels;
}
