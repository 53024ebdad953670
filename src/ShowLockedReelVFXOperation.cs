/*
 * Plays the locked-reel trigger effect when the user has an active LockedReelBuff and waits for it
 * to finish. Process needs the locked-reels config, the LockedReelsFeature and a
 * LockedReelsFeatureView. Without a buff, it only records on the feature view whether auto-spin
 * was running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowLockedReelVFXOperation : MachineViewOperation
{
    public ShowLockedReelVFXOperation(SimpleMachineView view) : base(view)
    {
        Skippable = false;
    }

    protected override IEnumerator Process()
    {
        // Each of these missing pieces ends the coroutine without calling Complete.
        if (View.Machine.Config.LockedReelsConfigs == null)
            yield break;

        var featureConfig = View.Machine.GetFeature<Engine.LockedReelsFeature>();
        if (featureConfig == null)
            yield break;

        // Get the feature view
        LockedReelsFeatureView featureView = View.GetComponent<LockedReelsFeatureView>();
        if (featureView == null)
            yield break;

        if (HasLockedReels())
        {
            featureView.HandleLockedReelsTrigger();

            // Wait for the trigger VFX to complete
            if (featureView.VFXOnTrigger != null && featureView.TriggerVFXStarted)
            {
                // The wait happens only when a trigger VFX exists and has started, polling
                // VFXTriggerComplete once per frame.
                while (!featureView.VFXTriggerComplete)
                {
                    yield return null;
                }
            }

            Complete();
        }
        else
        {
            featureView.AutoSpinStartState = View.Root.AutoSpinning;
        }
    }

    /// <summary>
    /// Returns true as soon as any active buff is a LockedReelBuff, and false for an empty buff
    /// list.
    /// </summary>
    private bool HasLockedReels()
    {
        foreach (Engine.Buff buff in UserManager.Instance.User.BuffManager.ActiveBuffs)
        {
            if (buff is Engine.LockedReelBuff)
            {
                return true;
            }
        }

        return false;
    }
}
