using System.Collections;
using UnityEngine;

/// <summary>
/// The machine UI of a mission: it shows the mission's second resource, its completion and
/// failure effects and the keep-spinning note, and fades out on the way back to the lobby.
/// </summary>
public class MissionMachineSpecificUI : BaseMachineSpecificUI
{
    public GameObject SpinButtonBlocker;
    public tk2dTextMesh SecondaryResourceDisplay;
    public string SecondaryResourceName;
    public GameObject MissionCompleteVFX;
    public GameObject MissionFailedVFX;
    public GameObject KeepSpinningText;
    public float KeepSpinningTime = 3f;

    private int keepSpinningShows;

    /// <summary>
    /// Seconds a fade out takes at a speed of 0.5.
    /// </summary>
    public float FadeOutTime = 2f;

    public override string GetType()
    {
        return "Mission";
    }

    public void UpdateSecondaryResource()
    {
        if (SecondaryResourceDisplay != null)
        {
            SecondaryResourceDisplay.text = UserManager.Instance.User.GetResource(SecondaryResourceName).Count.ToString();
            SecondaryResourceDisplay.Commit();
        }
    }

    public void ShowMissionKeepSpinningText()
    {
        if (KeepSpinningText != null)
        {
            KeepSpinningText.SetActive(true);
            StartCoroutine(HideKeepSpinningText(++keepSpinningShows));
        }
    }

    public void FireMissionCompletionVFX()
    {
        if (MissionCompleteVFX != null)
        {
            Util.InstantiateOnParent(MissionCompleteVFX, transform);
        }
    }

    public void FireMissionFailureVFX()
    {
        if (MissionFailedVFX != null)
        {
            Util.InstantiateOnParent(MissionFailedVFX, transform);
        }
    }

    /// <summary>
    /// Fades every sprite and text of the UI out, fadeSpeed of full alpha a second.
    /// </summary>
    public IEnumerator BeginFadeOut(float fadeSpeed)
    {
        return Util.FadeOut(gameObject, fadeSpeed);
    }

    /// <summary>
    /// Hides the note KeepSpinningTime after it was last shown.
    /// </summary>
    private IEnumerator HideKeepSpinningText(int show)
    {
        yield return new WaitForSeconds(KeepSpinningTime);
        if (show == keepSpinningShows)
        {
            KeepSpinningText.SetActive(false);
        }
    }
}
