/*
 * Shows a machine's progression track: an avatar moves along a line toward a goal, trophies sit at
 * fractions of that line, and toasters announce a collected trophy or a completed goal. After the
 * machine view signals init, the user's saved progress picks the stage config, trophies are built,
 * and the avatar is placed without animation. After that, each stop of the last reel reads the
 * user's progress again and flies an effect from each visible matching symbol to the avatar. One
 * tween sequence then moves the avatar, hides collected trophies and plays the toasters. Init must
 * set Trophies, TrophyStage and the avatar's start x before any spin update.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Linq;

public class MachineProgressionFeatureView : MonoBehaviour
{
    /// <summary>
    /// Parent of each spawned trophy, so trophy x positions are measured from here.
    /// </summary>
    public Transform StartTransform;
    /// <summary>
    /// Only its local x is read, to find how far the avatar can travel.
    /// </summary>
    public Transform EndTransform;
    public GameObject FeatureView;
    public GameObject AvatarPrefab;
    public GameObject GoalPrefab;
    public GameObject TrophyPrefab;
    public GameObject Background;
    public GameObject SymbolLandVFX;
    public GameObject GoalCompleteToaster;
    public GameObject TrophyCollectedToaster;

    public tk2dTextMesh TrophyRewardText;
    public tk2dTextMesh GoalRewardText;

    const string FEATURE_NAME = "MachineProgression";
    const float VFX_FLY_TIME = 1.0f;
    const float VFX_Z_POSITION = -30.0f;
    /// <summary>
    /// Both toasters use this: each slides in, stays TROPHY_TOASTER_STAY_TIME and slides out,
    /// taking 0.25 + 1.0 + 0.25 = 1.5 seconds.
    /// </summary>
    const float TROPHY_TOASTER_TWEEN_TIME = 0.25f;
    const float TROPHY_TOASTER_STAY_TIME = 1.0f;
    const float AVATAR_MOVE_TIME = 0.5f;
    const float GOAL_ROLLUP_TIME = 1.0f;
    /// <summary>
    /// Toasters start at this local height and slide down to the end position, which differs only
    /// in y.
    /// </summary>
    Vector3 TROPHY_TOASTER_POSITION_START = new Vector3(14.7f, 30.5f, -100f);
    Vector3 TROPHY_TOASTER_POSITION_END = new Vector3(14.7f, 0, -100f);

    /// <summary>
    /// Holds one object per entry of the current stage's TrophySpawnLocation, in the same order, so
    /// index i also matches TrophiesRewarded[i].
    /// </summary>
    List<GameObject> Trophies;

    SimpleMachineView MachineView { get; set; }
    string MachineName { get; set; }
    /// <summary>
    /// Local x span from the avatar's starting x to the end marker; a progress of 1.0 moves the
    /// avatar exactly this far.
    /// </summary>
    float StartToEndDistanceX { get; set; }
    /// <summary>
    /// Avatar x captured once at init; every later avatar position is this value plus progress
    /// times the span.
    /// </summary>
    float AvatarPrefabPositionX { get; set; }

    /// <summary>
    /// Last avatar move, kept so a new move can finish it first.
    /// </summary>
    Tweener AvatarTween { get; set; }

    /// <summary>
    /// Stage whose trophies are currently built; stays 0 when the user has no saved progress.
    /// </summary>
    int TrophyStage { get; set; }

    // Use this for initialization
    void Start()
    {
        MachineView = this.GetComponent<SimpleMachineView>();
        if (MachineView == null)
        {
            Debug.LogWarning("Failed to initialize MachineProgression FeatureView because the SimpleMachineView could not be found");
            return;
        }

        // Config and reels exist only after the machine view has initialized, so all setup waits
        // for this callback.
        MachineView.SubscribeToInit(() =>
        {
            MachineName = MachineView.Machine.Config.Name;

            // Any unlinked reference stops setup here, so no reel listener is added and the
            // feature does nothing.
            if (IsAllRequiredPrefabsLinked())
            {
                List<MachineProgressionConfig> featureConfigs = MachineView.Machine.Config.MachineProgressionConfigs;
                if (featureConfigs != null)
                {
                    VerifyTrophyValidity(featureConfigs);
                    Init(featureConfigs);
                }
                else
                {
                    Debug.LogWarning("Machine not found in the MachineProgression tab in Game.bytes: " + MachineName);
                }
            }
            else
            {
                Debug.LogWarning("Not all MachineProgression prefab objects are linked for " + MachineName + "!");
            }
        });
    }

    void VerifyTrophyValidity(List<MachineProgressionConfig> featureConfigs)
    {
        foreach(MachineProgressionConfig config in featureConfigs)
        {
            if (config.TrophySpawnLocation != null && config.TrophySpawnLocation.Count > 0 && TrophyPrefab == null)
            {
                Debug.LogWarning("Trophies are specific in machine config but no trophy prefab is linked to " + MachineName);
                break;
            }
        }
    }

    /// <summary>
    /// Every serialized reference is required, including the trophy prefab, even for stages with no
    /// trophies.
    /// </summary>
    bool IsAllRequiredPrefabsLinked()
    {
        return (StartTransform != null
            && EndTransform != null
            && FeatureView != null
            && AvatarPrefab != null
            && GoalPrefab != null
            && TrophyPrefab != null
            && Background != null
            && GoalCompleteToaster != null
            && SymbolLandVFX != null
            && TrophyCollectedToaster != null
            && TrophyRewardText != null
            && GoalRewardText != null);
    }

    /// <summary>
    /// Builds trophies for the saved stage, restores their collected state and snaps the avatar,
    /// then hides the template objects and listens to the last reel.
    /// </summary>
    void Init(List<MachineProgressionConfig> featureConfigs)
    {
        Trophies = new List<GameObject>();
        // Example: an avatar at local x -4 and an end marker at 6 give a span of 10.
        AvatarPrefabPositionX = AvatarPrefab.transform.localPosition.x;
        StartToEndDistanceX = Math.Abs(AvatarPrefabPositionX - EndTransform.localPosition.x);
        // Stage 0 is used when the user has no entry for this machine; a saved CurrentStage
        // indexes the config list directly, so it must be in range.
        MachineProgressionConfig featureConfig = featureConfigs[0];
        bool hasMachineProgress = UserManager.Instance.User.MachineProgressions.ContainsKey(MachineName);
        MachineProgressionData currentProgressionData = null;
        if(hasMachineProgress)
        {
            currentProgressionData = UserManager.Instance.User.MachineProgressions[MachineName];
            featureConfig = featureConfigs[currentProgressionData.CurrentStage];
            TrophyStage = currentProgressionData.CurrentStage;
        }
           
        for (int trophyIndex = 0; trophyIndex < featureConfig.TrophySpawnLocation.Count; trophyIndex++)
        {
            CreateAndSetTrophyDistance(trophyIndex, featureConfig);
        }

        if (currentProgressionData != null)
        {
            // Trophies must hold at least as many entries as TrophiesRewarded here; a rewarded
            // trophy starts hidden.
            for (int i = 0; i < currentProgressionData.TrophiesRewarded.Count; i++)
            {
                Trophies[i].SetActive(!currentProgressionData.TrophiesRewarded[i]);
            }

            // Passing true snaps the avatar instead of tweening it.
            UpdateGUIForAvatarAndTrophyAndGoalToaster(currentProgressionData, true);
        }

        // These run after the init-time GUI update, so a toaster that update switched on is hidden
        // again; the trophy template is hidden only after the clones were made from it.
        GoalCompleteToaster.SetActive(false);
        TrophyPrefab.SetActive(false);
        SymbolLandVFX.SetActive(false);
        TrophyCollectedToaster.SetActive(false);

        // Hooked on the last reel so the update runs once per spin, after all reels have stopped.
        MachineView.Reels[MachineView.Reels.Count - 1].OnReelStopped += OnLastReelStopped;
    }

    /// <summary>
    /// Gathers the machine's progression configs and passes them, with the first payout, to the
    /// view found on the machine view object.
    /// </summary>
    void OnLastReelStopped(SimpleReelView reelView)
    {
        ISlotMachine machine = MachineView.Machine;

        MachineProgressionFeature feature = machine.GetFeature<MachineProgressionFeature>();
        if (feature == null)
        {
            Debug.LogWarning("MachineProgressionFeature does not exist in the engine?!");
        }
        MachineProgressionFeatureView view = MachineView.GetComponent<MachineProgressionFeatureView>();
        if (view == null)
        {
            Debug.LogWarning("Machine supports MachineProgressionFeature but machine doesnt have script attached to the view");
        }
        List<MachineProgressionConfig> featureConfigs = machine.Config.MachineProgressionConfigs;
        if (featureConfigs == null)
        {
            Debug.LogWarning("Machine has MachineProgressionFeatureView script attached but the machine config is missing the MachineProgression tab");
        }

        view.UpdateProgressView(featureConfigs, machine.Config.Payouts[0]);
    }

    /// <summary>
    /// Example: a spawn location of 0.5 with a span of 10 puts the trophy at local x 5 under
    /// StartTransform, keeping the template's y and z.
    /// </summary>
    void CreateAndSetTrophyDistance(int trophyIndex, MachineProgressionConfig featureConfig)
    {
        float trophyRelativeToGoal = featureConfig.TrophySpawnLocation[trophyIndex];
        GameObject trophy = Util.InstantiateOnParent(TrophyPrefab, StartTransform);
        trophy.transform.localPosition = new Vector3(trophyRelativeToGoal * StartToEndDistanceX, TrophyPrefab.transform.localPosition.y, TrophyPrefab.transform.localPosition.z);
        Trophies.Add(trophy);
    }

    /// <summary>
    /// Replaces all trophies with those of the user's current stage and records that stage as
    /// built.
    /// </summary>
    void RebuildTrophiesForStage(MachineProgressionData currentProgressionData, MachineProgressionConfig featureConfig)
    {
        foreach (GameObject oldTrophy in Trophies)
        {
            UnityEngine.Object.Destroy(oldTrophy);
        }
        Trophies.Clear();
        for (int trophyIndex = 0; trophyIndex < featureConfig.TrophySpawnLocation.Count; trophyIndex++)
        {
            CreateAndSetTrophyDistance(trophyIndex, featureConfig);
            // Entries past the end of TrophiesRewarded count as not collected, so the new stage
            // may have more trophies than saved flags; SetActive is explicit so a clone's state
            // does not depend on the template's.
            bool rewarded = trophyIndex < currentProgressionData.TrophiesRewarded.Count && currentProgressionData.TrophiesRewarded[trophyIndex];
            Trophies[trophyIndex].SetActive(!rewarded);
        }
        TrophyStage = currentProgressionData.CurrentStage;
    }

    void UpdateProgressView(List<MachineProgressionConfig> featureConfigs, Payout payout = null)
    {
        // Requires a saved progression entry for this machine.
        MachineProgressionData currentProgressionData = UserManager.Instance.User.MachineProgressions[MachineName];
        MachineProgressionConfig featureConfig = featureConfigs[currentProgressionData.CurrentStage];
        List<GameObject> symbolProgressVFXs = new List<GameObject>();

        // Flying effects are inserted at time 0 so they all travel together; everything else waits
        // in the callback.
        var updateSequence = new Sequence();
        float sequenceTime = 0;
        UpdateFlyingSymbolVFX(featureConfig.SymbolName, symbolProgressVFXs, updateSequence, sequenceTime);
       
        // With at least one effect, a gap of VFX_FLY_TIME is appended so the callback runs when
        // they arrive; with none, it runs at once.
        if (symbolProgressVFXs.Count > 0)
        {
            sequenceTime = updateSequence.AppendInterval(VFX_FLY_TIME);
        }

        updateSequence.AppendCallback(() =>
        {
            // When the user's stage differs from the one the trophies were built for, they are
            // rebuilt from this stage's config before the GUI update reads them.
            if (currentProgressionData.CurrentStage != TrophyStage)
            {
                RebuildTrophiesForStage(currentProgressionData, featureConfig);
            }
            // The effects have reached the avatar by now; they are destroyed after the GUI update
            // is queued, and the list is cleared.
            UpdateGUIForAvatarAndTrophyAndGoalToaster(currentProgressionData);
            foreach (GameObject vfx in symbolProgressVFXs)
            {
                UnityEngine.Object.Destroy(vfx);
            }

            symbolProgressVFXs.Clear();
        });

        updateSequence.Play();
    }

    /// <summary>
    /// Scans each reel's visible rows for symbols named symName; each match spawns one effect
    /// tweened toward the avatar, all inserted at sequenceTime.
    /// </summary>
    void UpdateFlyingSymbolVFX(string symName, List<GameObject> symbolProgressVFXs, Sequence updateSequence, float sequenceTime)
    {
        for (int reelIdx = 0; reelIdx < MachineView.Reels.Count; reelIdx++)
        {
            for (int visibleIdx = 0; visibleIdx < MachineView.Machine.Config.VisibleSymbolsPerReel; visibleIdx++)
            {
                SimpleSymbol symbol = MachineView.Reels[reelIdx].GetSymbolAtIndex(visibleIdx);
                if (symbol.Symbol.Name == symName)
                {
                    float yPos = symbol.gameObject.transform.position.y;
                    float xPos = MachineView.Reels[reelIdx].transform.position.x;
                    GameObject fx = Util.InstantiateOnParent(SymbolLandVFX, FeatureView.transform);
                    // World x comes from the reel and world y from the symbol; the local z is then
                    // forced to VFX_Z_POSITION.
                    fx.transform.position = new Vector3(xPos, yPos, 0);
                    fx.transform.localPosition = new Vector3(fx.transform.localPosition.x, fx.transform.localPosition.y, VFX_Z_POSITION);
                    fx.SetActive(true);
                    symbolProgressVFXs.Add(fx);
                    updateSequence.Insert(sequenceTime, HOTween.To(fx.transform, VFX_FLY_TIME, new TweenParms().Prop("localPosition", new Vector3(AvatarPrefab.transform.localPosition.x, AvatarPrefab.transform.localPosition.y, VFX_Z_POSITION)).Ease(EaseType.EaseInBack)));
                }
            }
        }
    }

    /// <summary>
    /// The trophy toaster goes into the sequence first, then either the goal toaster or the avatar
    /// tween.
    /// </summary>
    void UpdateGUIForAvatarAndTrophyAndGoalToaster(MachineProgressionData currentProgressionData, bool isInit = false)
    {
        if (isInit)
        {
            UpdateAvatarLocationImmediate(currentProgressionData);
        }

        Sequence sequenceGUI = new Sequence();
        UpdateTrophyToaster(sequenceGUI, currentProgressionData);

        // A completed goal snaps the avatar to its progress position instead of tweening it; at
        // init with an unfinished goal only the earlier snap happens.
        if (currentProgressionData.Progress >= 1.0f && GoalCompleteToaster != null)
        {
            ShowGoalCompleteToaster(sequenceGUI, currentProgressionData);
            UpdateAvatarLocationImmediate(currentProgressionData);
        }
        else if (!isInit)
        {
            UpdateAvatarLocationTweened(sequenceGUI, currentProgressionData);
        }

        sequenceGUI.Play();
    }

    void UpdateAvatarLocationImmediate(MachineProgressionData currentProgressionData)
    {
        // Example: start x -4, span 10 and progress 0.3 give local x -4 + 3 = -1.
        AvatarPrefab.transform.localPosition = new Vector3(AvatarPrefabPositionX + (currentProgressionData.Progress * StartToEndDistanceX), AvatarPrefab.transform.localPosition.y, AvatarPrefab.transform.localPosition.z);
    }

    void UpdateAvatarLocationTweened(Sequence sequenceGUI, MachineProgressionData currentProgressionData)
    {
        if (AvatarTween != null)
        {
            // Jumps the avatar to the end of any running move so two tweens never drive it at
            // once.
            AvatarTween.Complete();
        }
        AvatarTween = HOTween.To(AvatarPrefab.transform, AVATAR_MOVE_TIME, new TweenParms().Prop("localPosition", new Vector3(AvatarPrefabPositionX + (currentProgressionData.Progress * StartToEndDistanceX), AvatarPrefab.transform.localPosition.y, AvatarPrefab.transform.localPosition.z)).Ease(EaseType.Linear));

        sequenceGUI.Append(AvatarTween);
    }

    void UpdateTrophyToaster(Sequence sequenceGUI, MachineProgressionData currentProgressionData)
    {
        // Only a trophy that goes from shown to hidden in this update triggers the toaster, and
        // the loop stops at the first one, so at most one trophy toaster plays per update.
        for (int i = 0; i < currentProgressionData.TrophiesRewarded.Count; i++)
        {
            bool prevState = Trophies[i].activeSelf;

            Trophies[i].SetActive(!currentProgressionData.TrophiesRewarded[i]);
            if (prevState && !Trophies[i].activeSelf)
            {
                TrophyCollectedToaster.SetActive(true);
                TrophyCollectedToaster.transform.localPosition = TROPHY_TOASTER_POSITION_START;
                // The reward text is refreshed only when a spin result exists; otherwise the
                // toaster shows its previous text.
                if (MachineView.LastSpinResult != null)
                {
                    TrophyRewardText.text = Util.CreditFormat(Math.Round(currentProgressionData.CurrentTrophyRewardAmount), false, false, Util.DecimalFormat.OptionalDecimals, false);
                }

                sequenceGUI.Append(HOTween.To(TrophyCollectedToaster.transform, TROPHY_TOASTER_TWEEN_TIME, new TweenParms()
                    .Prop("localPosition", TROPHY_TOASTER_POSITION_END)
                    .Ease(EaseType.EaseOutBack)));
                sequenceGUI.AppendInterval(TROPHY_TOASTER_STAY_TIME);
                sequenceGUI.Append(HOTween.To(TrophyCollectedToaster.transform, TROPHY_TOASTER_TWEEN_TIME, new TweenParms()
                    .Prop("localPosition", TROPHY_TOASTER_POSITION_START)
                    .Ease(EaseType.EaseInBack)));
                // Hides the toaster once it has slid back to the start position.
                sequenceGUI.AppendCallback(() =>
                {
                    TrophyCollectedToaster.SetActive(false);
                });

                break;
            }
        }
    }

    /// <summary>
    /// Plays the same slide in, stay and slide out as the trophy toaster, with the goal amount
    /// rounded to a whole number.
    /// </summary>
    void ShowGoalCompleteToaster(Sequence sequenceGUI, MachineProgressionData currentProgressionData)
    {
        GoalCompleteToaster.SetActive(true);
        GoalRewardText.text = Util.CreditFormat(Math.Round(currentProgressionData.GoalAmount), false, false, Util.DecimalFormat.OptionalDecimals, false);

        sequenceGUI.Append(HOTween.To(GoalCompleteToaster.transform, TROPHY_TOASTER_TWEEN_TIME, new TweenParms()
            .Prop("localPosition", TROPHY_TOASTER_POSITION_END)
            .Ease(EaseType.EaseOutBack)));
        sequenceGUI.AppendInterval(TROPHY_TOASTER_STAY_TIME);
        sequenceGUI.Append(HOTween.To(GoalCompleteToaster.transform, TROPHY_TOASTER_TWEEN_TIME, new TweenParms()
            .Prop("localPosition", TROPHY_TOASTER_POSITION_START)
            .Ease(EaseType.EaseInBack)));
        sequenceGUI.AppendCallback(() =>
        {
            GoalCompleteToaster.SetActive(false);
        });
    }
}
