/*
 * Shows the challenge panel only when the current challenge key is "ChallengeBundles" and at least
 * one challenge is active. While the panel is shown, pressing the click area opens the active
 * challenge's dialog.
 */
using UnityEngine;

public class ChallengeBundlesUI : MonoBehaviour
{
    public GameObject ChallengesGUI;
    public tk2dUIItem ClickArea;

    void Start()
    {
        if (ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles" && ChallengeManager.Instance.ActiveChallenges.Count > 0)
        {
            ChallengesGUI.SetActive(true);

            if (ClickArea != null)
            {
                // The handler is attached only when the panel is shown. If no click area is
                // assigned, the panel still appears but clicks do nothing.
                ClickArea.OnClickUIItem += ClickHandler;
            }
        }

        else
        {
            ChallengesGUI.SetActive(false);
        }
    }

    private void ClickHandler(tk2dUIItem btn)
    {
        UILogic Logic = GameObject.FindObjectOfType<UILogic>();

        if (Logic != null)
        {
            // The key is checked again on each click, so the dialog won't open if the key has
            // changed since Start ran.
            if (ChallengeManager.Instance.CurrentChallengeKey == "ChallengeBundles")
            {
                ChallengeManager.Instance.InitChallengeDialog(Logic, ChallengeManager.Instance.ActiveChallenge, null, null, false, true);
            }
        }
    }
}
