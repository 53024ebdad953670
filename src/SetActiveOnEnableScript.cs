/*
 * Each time the object is enabled, waits WaitSeconds and then sets Target's active state to
 * IsActive.
 */
using UnityEngine;
using System.Collections;

public class SetActiveOnEnableScript : MonoBehaviour {
	public bool IsActive;
	public GameObject Target;
    public float WaitSeconds;
	
	void OnEnable () {
        StartCoroutine(DoSetActive());

	}

    IEnumerator DoSetActive()
    {
        yield return new WaitForSeconds(WaitSeconds);
        if (Target != null)
        {
            // An already active target is turned off first so that activating it runs its disable
            // and enable again.
            if (IsActive && Target.activeSelf)
            {
                Target.SetActive(false);
            }
            Target.SetActive(IsActive);
        }
    }
}
