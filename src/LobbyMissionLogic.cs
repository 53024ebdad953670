using Assets.SlotMachineLogic;
using UnityEngine;

/// <summary>
/// The lobby's mission panel: shows how much of the missions' second resource (e.g. energy) the
/// player holds, and its button opens the mission pickers.
/// </summary>
public class LobbyMissionLogic : MonoBehaviour
{
    public tk2dTextMesh SecondaryResourceDisplay;
    public string SecondaryResourceName = "Energy";
    public tk2dUIItem MissionButton;

    void Start()
    {
        UpdateSecondaryResource();
        if (MissionButton != null)
        {
            MissionButton.OnClick += MissionButton_OnClick;
        }
    }

    public void UpdateSecondaryResource()
    {
        if (SecondaryResourceDisplay != null)
        {
            SecondaryResourceDisplay.text = UserManager.Instance.User.GetResource(SecondaryResourceName).Count.ToString();
            SecondaryResourceDisplay.Commit();
        }
    }

    /// <summary>
    /// The active stage's missions; once a stage is finished, the picker that reports the last one
    /// finished with the next; once every stage is finished, free play on the unlocked machines.
    /// </summary>
    private void MissionButton_OnClick()
    {
        DialogManager dialogs = FindObjectOfType<UILogic>().DialogManager;
        Stage stage = StageManager.Instance.GetActiveStage();
        Stage previous = StageManager.Instance.LastCompletedStage;
        if (stage == null)
        {
            dialogs.CreateAndQueueDialog<MissionFreePlayDialog>().Init();
        }
        else if (previous == null)
        {
            dialogs.CreateAndQueueDialog<MissionSelectDialog>().Init(stage);
        }
        else
        {
            Mission mission = previous.Missions.Find(m => MissionManager.Instance.IsCompleted(UserManager.Instance.User, m));
            dialogs.CreateAndQueueDialog<MissionCompleteDialog>().Init(previous, mission, stage);
        }
    }
}
