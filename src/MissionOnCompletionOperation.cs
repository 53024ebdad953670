/*
 * Runs after a spin to settle the active mission on a mission-specific machine UI. A mission that
 * is ready or already complete plays its success effect, is completed, and asks the feature to
 * exit. A failed mission can offer an energy purchase that extends its spin or time limit, and
 * exits only when nothing was bought. During free spins, both cases only show the keep-spinning
 * text. Complete is called once at the end of Process, whatever branch ran.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Assets.SlotMachineLogic;
using Engine;

public class MissionOnCompletionOperation : MachineOperation
{
    private Spin Spin;
    private User User;
    private DialogView ChallengeDialog;
    private SimpleMachineFeature Feature;
    private SlotLogic Logic;
    private bool PurchasedExtension = false;

    public MissionOnCompletionOperation(SimpleMachineFeature feature, SlotLogic logic, User user)
    {
        Skippable = false;
        SkipBlock = true;

        AutoComplete    = false;
        Feature         = feature;
        Logic           = logic;
        User            = user;
    }

    protected override IEnumerator Process()
    {
        Mission mission = MissionManager.Instance.ActiveMission;
        // No active mission, or a machine UI that is not mission-specific, falls straight through
        // to Complete.
        if(mission != null && Feature.Root.UI.CurrentSlotMachineUI is MissionMachineSpecificUI)
        {
            var machineUI = Feature.Root.UI.CurrentSlotMachineUI as MissionMachineSpecificUI;
            if (MissionManager.Instance.IsReadyToComplete(User, mission) ||
                MissionManager.Instance.IsCompleted(User, mission))
            {
                if (Logic.IsInFreeSpin())
                {
                    machineUI.ShowMissionKeepSpinningText();
                }
                else
                {
                    machineUI.FireMissionCompletionVFX();
                    // The 4-second wait is yielded through Execute, so the effect plays before the
                    // mission is marked complete and the feature is told to exit.
                    yield return new WaitForSeconds(4f);

                    MissionManager.Instance.CompleteActiveMission();
                    Feature.ShouldExit = true;
                }
            }
            else if (MissionManager.Instance.IsFailed(User, mission))
            {
                if (Logic.IsInFreeSpin())
                {
                    machineUI.ShowMissionKeepSpinningText();
                }
                else
                {
                    // don't show dialog of free play max mission
                    if (!(mission is FreeMaxBetMission))
                        yield return UnityRunner.Instance.StartCoroutine(AskForEnergy());

                    // PurchasedExtension is set only by the purchase callback in AskForEnergy, so
                    // a bought extension keeps the player on the machine.
                    if (!PurchasedExtension)
                    {
                        machineUI.FireMissionFailureVFX();
                        yield return new WaitForSeconds(4f);
                        Feature.ShouldExit = true;
                    }
                }

            }
        }

        Complete();
    }

    /// <summary>
    /// Queues a SpendEnergyDialog and waits until either an extension is bought or the dialog
    /// manager has no current and no queued dialogs. If CreateDialog returns null, nothing is
    /// queued and the wait ends as soon as the manager is empty.
    /// </summary>
    protected IEnumerator AskForEnergy()
    {
        var dialogManager = Feature.Root.UI.DialogManager;

        // The delegate is declared before it is assigned so it can pass itself to Init as the
        // second callback; calling that callback creates and queues a new dialog.
        System.Action showEnergySpendDialog = null;
        showEnergySpendDialog = () =>
        {
            var dialog = dialogManager.CreateDialog<SpendEnergyDialog>("SpendEnergyDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                Mission mission = MissionManager.Instance.ActiveMission;
                Engine.MissionData missionData = MissionManager.Instance.GetMissionData(User, mission);

                const string prefab_spins = "purchaseExtendSpinsDialog";
                const string prefab_time = "purchaseExtendTimeDialog";

                const string purchase_prompt_spins = "Do you want a few more\nspins to complete this mission?";
                const string purchase_prompt_time = "Do you want a little more\ntime to complete this mission?";

                const string extend_reason_spins = "Purchase {0} Energy to get more\nspins to complete this mission?";

                const string extend_reason_time = "Purchase {0} Energy to get more\ntime to complete this mission?";

                // Spins are the limit that was reached only when a spin limit exists and has been
                // used up. For example, limit 50 with 50 completed picks the spin texts; a limit
                // of 0 always picks the time texts. ExtendMission repeats this same test, so the
                // dialog text matches the extension applied.
                bool spinLimitHit = (mission.SpinLimit > 0 && missionData.SpinsCompleted >= mission.SpinLimit);

                var prefab = spinLimitHit ? prefab_spins : prefab_time;
                var prompt = spinLimitHit ? "Out of Spins" : "Out of Time";
                var message = spinLimitHit ? purchase_prompt_spins : purchase_prompt_time;
                var reason = spinLimitHit ? extend_reason_spins : extend_reason_time;

                dialog.Init(MissionUtil.CurrentEnergyCost, prefab, prompt, message, reason, 
                    () =>
                    {
                        // Extends the mission before setting the flag, so the wait and the failure
                        // branch see the updated mission data. The energy cost then goes up for
                        // the next purchase.
                        ExtendMission(mission, missionData);
                        PurchasedExtension = true;
                        MissionUtil.IncrementCurrentEnergyCost();
                    },
                    showEnergySpendDialog
                );

                dialogManager.Queue(dialog, false);
            }
        };
        showEnergySpendDialog();

        yield return new WaitUntil(() =>
        {
            // The purchase flag is checked first, so the wait ends as soon as a purchase is made,
            // even while dialogs are still open.
            return PurchasedExtension || (dialogManager.GetCurrentDialogs().Count == 0 && dialogManager.GetQueuedDialogs().Count == 0);
        });
    }

    protected void ExtendMission(Mission mission, Engine.MissionData missionData)
    {
        MissionAppConfig config = PlatformConstants.GetConfig<MissionAppConfig>();
        double extendRatio = config.EnergyExtendRatio;

        // Rolls progress back instead of raising the limit. SpinsCompleted becomes round((1 −
        // ratio) × limit): with ratio 0.2 and limit 50 it becomes 40, leaving 10 spins. Math.Round
        // rounds exact halves to the even number.
        if (mission.SpinLimit > 0 && missionData.SpinsCompleted >= mission.SpinLimit)
        {
            missionData.SpinsCompleted = (int)System.Math.Round((1.0 - extendRatio) * mission.SpinLimit);
            MissionManager.Instance.UpdateMissionLimit(mission, missionData);
        }
        else
        {
            // Moves the start time so that (1 − ratio) of the time limit has passed. With a
            // 600-second limit and ratio 0.25, the first spin is placed 450 seconds ago, leaving
            // 150 seconds.
            missionData.FirstSpinTime = System.DateTime.Now - TimeSpan.FromSeconds((1.0 - extendRatio) * mission.TimeLimit.TotalSeconds);
            MissionManager.Instance.EnsureTimerRunning(missionData);
        }

        // Clears the failed state and saves, so the next spin result treats the mission as active
        // again.
        missionData.Failed = false;
        UserManager.Instance.Save(true);
    }
}
