/*
 * Shows each of four one-time tutorial overlays at most once, pausing a waiting operation until
 * the player dismisses the overlay. Start loads the shown state from the user's resources.
 * SetTutorial marks a tutorial as triggered in memory only. TutorialDone releases the paused
 * operation and saves the tutorial as seen. If the app stops between the two calls, that tutorial
 * shows again on the next run.
 */
using UnityEngine;

public class PersistentStateMachineTutorial: MonoBehaviour {
    public bool TutorialOneTriggered;
    public bool TutorialTwoTriggered;
    public bool TutorialThreeTriggered;
    public bool TutorialFourTriggered;
    public bool TutorialComplete;

    public GameObject TutorialOne;
    public GameObject TutorialTwo;
    public GameObject TutorialThree;
    public GameObject TutorialFour;
    public SimpleMachineView MainView;
    public SimpleMachineView BonusView;

    public GameObject TutorialButtonCheck;
    
    private WaitForActionOperation PauseGameForTutorial;

	// Use this for initialization
	void Start () {
        // A resource with a nonzero count reads as already seen; ResetTutorial's value of 0 reads
        // as unseen.
        TutorialOneTriggered    = UserManager.Instance.User.GetResource("PersistentTutorial1").Count == 0 ? false : true;
        TutorialTwoTriggered    = UserManager.Instance.User.GetResource("PersistentTutorial2").Count == 0 ? false : true;
        TutorialThreeTriggered  = UserManager.Instance.User.GetResource("PersistentTutorial3").Count == 0 ? false : true;
        TutorialFourTriggered   = UserManager.Instance.User.GetResource("PersistentTutorial4").Count == 0 ? false : true;
	}

    /// <summary>
    /// Returns true only when it activates an overlay and keeps op to release later. A number
    /// outside 1–4, or a tutorial already triggered, completes op at once so the caller does not
    /// wait.
    /// </summary>
    public bool SetTutorial(WaitForActionOperation op, int TutorialNumber)
    {
        GameObject tutorialObj = null;

        switch (TutorialNumber)
        {
            case 1:
                if (!TutorialOneTriggered)
                {
                    tutorialObj = TutorialOne;
                    TutorialOneTriggered = true;
                }
                break;
            case 2:
                if (!TutorialTwoTriggered)
                {
                    tutorialObj = TutorialTwo;
                    TutorialTwoTriggered = true;
                }
                break;
            case 3:
                if (!TutorialThreeTriggered)
                {
                    tutorialObj = TutorialThree;
                    TutorialThreeTriggered = true;
                }
                break;
            case 4:
                if (!TutorialFourTriggered)
                {
                    tutorialObj = TutorialFour;
                    TutorialFourTriggered = true;
                }
                break;
            default:
                break;
        }

        if (tutorialObj != null)
        {
            tutorialObj.SetActive(true);
            // Only one paused operation is kept; a later SetTutorial call replaces it.
            PauseGameForTutorial = op;

            return true;
        }
        else
        {
            op.SetComplete();
        }

        return false;
    }



    /// <summary>
    /// Expects tutorial to be the same number that was passed to SetTutorial. MainView must be
    /// assigned, because it is read without a null check.
    /// </summary>
    public void TutorialDone(int tutorial)
    {
        if (PauseGameForTutorial != null)
        {
            // Releases the operation stored by SetTutorial. The stored value is not cleared here.
            PauseGameForTutorial.SetComplete();
        }
      
        switch (tutorial)
        {
            case 1:
                UserManager.Instance.User.SetResource("PersistentTutorial1", 1);
                break;
            case 2:
                UserManager.Instance.User.SetResource("PersistentTutorial2", 1);
                break;
            case 3:
                UserManager.Instance.User.SetResource("PersistentTutorial3", 1);
                break;
            case 4:
                UserManager.Instance.User.SetResource("PersistentTutorial4", 1);
                break;
            default:
                break;
        }

        // if the user is still in the main scene - start the auto spin for them
        if (MainView.gameObject.activeSelf)
        {
            // only do it for the first two tutorials
            if (tutorial == 1 || tutorial == 2)
            {
                // The coroutine runs on this component, so it stops if this GameObject is
                // deactivated.
                StartCoroutine(MainView.GetComponent<TrailProgression>().Autospinning(1));
            }
        }

        // deactivate the button blocking the line 
        if(TutorialButtonCheck)
        {
            TutorialButtonCheck.SetActive(false);
        }
        
    }

    /// <summary>
    /// Clears the saved and in-memory state together, so each tutorial can trigger again without a
    /// restart.
    /// </summary>
    public void ResetTutorial()
    {
        UserManager.Instance.User.SetResource("PersistentTutorial1", 0);
        UserManager.Instance.User.SetResource("PersistentTutorial2", 0);
        UserManager.Instance.User.SetResource("PersistentTutorial3", 0);
        UserManager.Instance.User.SetResource("PersistentTutorial4", 0);

        TutorialOneTriggered = TutorialTwoTriggered = TutorialThreeTriggered = TutorialFourTriggered = false;

    }
}
