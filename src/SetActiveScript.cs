/*
 * Once, at start, waits WaitSeconds and then sets Target's active state to IsActive. A null Target
 * is skipped.
 */
using UnityEngine;
using System.Collections;

public class SetActiveScript : MonoBehaviour {
	public bool IsActive;
	public GameObject Target;
    public float WaitSeconds;
	
	IEnumerator Start () {
        yield return new WaitForSeconds(WaitSeconds);
        if (Target != null)
        {
            Target.SetActive(IsActive);
        }
	}
}
