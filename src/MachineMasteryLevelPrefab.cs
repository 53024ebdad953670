/*
 * Holds the two objects shown for one mastery level, achieved or unachieved.
 */
using UnityEngine;

public class MachineMasteryLevelPrefab : MonoBehaviour {
	public GameObject StateAchieved;
	public GameObject StateUnachieved;
}
