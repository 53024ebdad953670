/*
 * Shows the level-up dialog when the user has levelled up and waits until it closes. The
 * constructor checks for a level-up and logs its stats right away. Process finds UILogic,
 * subscribes OnLevelUpDialogClosed, shows the dialog and refreshes credits, and that handler
 * unsubscribes and completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowLevelUpOperation : MachineViewOperation
{
    private UILogic UI;

    /// <summary>
    /// Stats are logged here, at construction, whether or not Process later runs.
    /// </summary>
    public ShowLevelUpOperation(SimpleMachineView view) : base (view)
    {
        Skippable = false;
        AutoComplete = false;
        ShouldShow = UserManager.Instance.User.CheckLevelUp(false);
        if (ShouldShow)
            TrackLevelUpStats();
    }
    
    public bool ShouldShow { get; private set; }

    protected override IEnumerator Process()
    {
        UI = UnityEngine.Object.FindObjectOfType<UILogic>();
        Engine.User user = UserManager.Instance.User;
        // With no level-up or no UILogic in the scene, the operation completes without showing
        // anything.
        if (!ShouldShow || UI == null)
        {
            Complete();
            yield break;
        }
        
        // AutoComplete is off, so only this handler ends the operation once the dialog closes.
        UI.OnLevelUpDialogClosed += OnLevelUpDialogClosed;
        UI.ShowLevelUpDialog(user.Level, false);
        UI.CurrentSlotMachineUI.UpdateCredits(user.Credits);
        EmailRequestManager.Instance.AttemptToCollect(false, "levelup");
    }

    private void OnLevelUpDialogClosed()
    {
        UI.OnLevelUpDialogClosed -= OnLevelUpDialogClosed;
        Complete();
    }

    private void TrackLevelUpStats()
    {
        Engine.User user = UserManager.Instance.User;
        StatsManager.Instance.LogEvent("levelUp", new Dictionary<string, object>() { { "level", user.Level.LevelNum.ToString() } });
        // Milestone names carry the level number, so level 12 logs "level_12".
        StatsManager.Instance.Milestone("level_" + user.Level.LevelNum);
        if (user.Level.CreditGrant > 0)
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", user.Level.CreditGrant);

        // The three pipeline events are sent only while the PivDataPipeline experiment is above
        // zero. The ftue event also needs the Ftue_Has_Ended flag to be absent, and collect_bonus
        // needs a positive credit grant.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            PivStatManager.Instance.LogEvent("gameplay", "level_up", new Dictionary<string, object>() { { "value5", user.Credits } });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && !UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
            PivStatManager.Instance.LogEvent("gameplay", "ftue", new Dictionary<string, object>() { { "domain", "levelUp" } });

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && user.Level.CreditGrant > 0)
            PivStatManager.Instance.LogEvent("gameplay", "collect_bonus", new Dictionary<string, object>() 
            { { "domain", UserManager.Instance.LastMachineSpunInSession }, { "kingdom", "levelUp" }, { "value1", user.Level.CreditGrant }, { "value5", user.Credits } });
    }
}
