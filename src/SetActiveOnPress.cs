using UnityEngine;

public class SetActiveOnPress : MonoBehaviour {
	public GameObject[] TargetsOn;
	public GameObject[] TargetsOff;

    [HideInInspector]
    public SimpleTransition.TransitionStepOperation SimpleTransition;
	
	public void Activate ()
	{
		// Targets are turned off before others are turned on, so an object in both lists ends up
		// active.
		foreach(GameObject go in TargetsOff)
		{
			if (go != null)
				go.SetActive(false);
		}
		
		
		foreach (GameObject go in TargetsOn) {
			if (go != null)
			{
				// Deactivating first re-runs OnEnable on targets that are already active.
				if (go.active)
				{
					go.SetActive(false);
				}

				go.SetActive(true);
			
				// For some reason, putting this line after secondary machines caused the elements to disapear, but putting it in the case of prime put 
				// the animation above the completion pop up!  Needs to be after, though, since the wait showed the base machine + result on screen
				go.transform.parent.gameObject.SetActive(true);
			}
		}
        // SimpleTransition is hidden in the inspector and must be assigned before Activate is
        // called.
        this.SimpleTransition.Skip();
	}
}
