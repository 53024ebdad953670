using System.Collections;
using UnityEngine;

/// <summary>
/// The machine UI of the hourly machines: it also shows the player's upgrade tokens, and fades
/// out on the way back to the lobby.
/// </summary>
public class HourlyMachineSpecificUI : BaseMachineSpecificUI
{
    public tk2dTextMesh UpgradeResource;

    /// <summary>
    /// Seconds a fade out takes at a speed of 0.5.
    /// </summary>
    public float FadeOutTime = 2f;

    public override string GetType()
    {
        return "Hourly";
    }

    public void UpdateResources()
    {
        UpdateResource();
        if (UpgradeResource != null)
        {
            UpgradeResource.text = UserManager.Instance.User.GetResource("UpgradeTokens").Count.ToString();
            UpgradeResource.Commit();
        }
    }

    /// <summary>
    /// Fades every sprite and text of the UI out, fadeSpeed of full alpha a second.
    /// </summary>
    public IEnumerator BeginFadeOut(float fadeSpeed)
    {
        return Util.FadeOut(gameObject, fadeSpeed);
    }
}
