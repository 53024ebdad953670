using UnityEngine;

/// <summary>
/// The lobby's mission panel: shows how much of the missions' second resource (e.g. energy) the
/// player holds.
/// </summary>
public class LobbyMissionLogic : MonoBehaviour
{
    public tk2dTextMesh SecondaryResourceDisplay;
    public string SecondaryResourceName = "Energy";

    void Start()
    {
        UpdateSecondaryResource();
    }

    public void UpdateSecondaryResource()
    {
        if (SecondaryResourceDisplay != null)
        {
            SecondaryResourceDisplay.text = UserManager.Instance.User.GetResource(SecondaryResourceName).Count.ToString();
            SecondaryResourceDisplay.Commit();
        }
    }
}
