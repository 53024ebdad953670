/*
 * Shows and animates a match feature on a slot machine screen. Init(root) anchors the UI to the
 * root's UI camera and places its container, and the dictionary overload loads a remote background
 * icon. CoShowAnticipation and CoTrigger turn effects on and then wait a set delay, so a caller
 * that yields on them pauses until that delay ends. Reset turns every anticipation effect off
 * again.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Engine;
using UnityEngine;

public class MatchXFeatureUI : BasicFeatureUI
{
    [Serializable]
    public class VfxWeightPair
    {
        public int Weight;
        public GameObject VfxObject;
    }

    [Tooltip("List of VFX objects that are activated when anticipation is triggered.")]
    public List<GameObject> AnticipationVfxList = new List<GameObject>();

    public tk2dSprite BgIcon;

    [Tooltip("VFX object that is activated when feature triggers.")]
    public GameObject TriggerVfx;

    [Tooltip("Sound to play when feature is triggered")]
    public AudioClip WinSound;

    [Tooltip("Delay before playing the trigger animation")]
    public float DelayForAnticipation = 0.8f;

    [Tooltip("Delay after playing the trigger animation")]
    public float DelayAfterTrigger = 1.5f;

    public tk2dCameraAnchor Anchor;

    [Tooltip("Container for the UI.")]
    public Transform UITransform;

    [Tooltip("The icon")]
    public Transform IconTransform;

    [Tooltip("UI Transform will be parented to this when tournaments are not enabled")]
    public Transform UIParentWithTournament;

    [Tooltip("UI Transform will be parented to this when tournaments are enabled")]
    public Transform UIParentWithoutTournament;

    /// <summary>
    /// Set only by Init(root); no other shown member reads it.
    /// </summary>
    protected SimpleMachineRoot Root;

    public void Init(SimpleMachineRoot root)
    {
        Root = root;
        Anchor.enabled = true;
        Anchor.AnchorCamera = root.UI.Camera;
        UpdateUI();
    }

    public void Init(Dictionary<string, object> remoteImageURLs)
    {
        if (BgIcon != null)
        {
            BgIcon.gameObject.SetActive(true);
            // A missing "BonusIntroBgIcon" key gives an empty URL, and a value that is not a
            // string gives null through the as cast, so the load is still started in both cases.
            string remoteImageUrlBgIcon = remoteImageURLs.ContainsKey("BonusIntroBgIcon")
                ? remoteImageURLs["BonusIntroBgIcon"] as string
                : string.Empty;
            // Devices with a phone notch get a different pair of numeric arguments for the load,
            // and the icon is shifted by (15, 5) in local space.
            if (PlatformConstants.hasPhoneNotch)
            {
                StartCoroutine(Util.LoadRemoteAsset(BgIcon, remoteImageUrlBgIcon, 0.0015f, 0.0015f));
                BgIcon.gameObject.transform.Translate(15f, 5f, 0f);
            }
            else
            {
                StartCoroutine(Util.LoadRemoteAsset(BgIcon, remoteImageUrlBgIcon, 0.0025f, 0.0025f));
            }
        }
    }

    public override void UpdateUI()
    {
        // The container is placed under UIParentWithTournament only when the TournamentsV2
        // experiment value is exactly 1; any other value picks UIParentWithoutTournament.
        var useV2Tournaments = UserManager.Instance.GetExperiment("TournamentsV2") == 1;

        // Passing false keeps the container's local position, rotation and scale, so it takes its
        // placement from the new parent.
        UITransform.SetParent(useV2Tournaments ? UIParentWithTournament : UIParentWithoutTournament, false);
    }

    public override System.Collections.IEnumerator CoShowAnticipation(int index)
    {
        // An index outside the list ends the coroutine at once, with no effect and no delay.
        if (index < 0 || index >= AnticipationVfxList.Count)
            yield break;

        var vfx = AnticipationVfxList[index];
        // Turning the object off before turning it on restarts it even if it is already active.
        vfx.SetActive(false);
        vfx.SetActive(true);
        yield return new WaitForSeconds(DelayForAnticipation);
    }

    public System.Collections.IEnumerator CoTrigger()
    {
        TriggerVfx.SetActive(false);
        TriggerVfx.SetActive(true);
        SlotsAudioManager.Instance.PlayUnique(WinSound);
        yield return new WaitForSeconds(DelayAfterTrigger);
    }

    public override void Reset()
    {
        // Only the anticipation effects are turned off here; TriggerVfx keeps its current state.
        AnticipationVfxList.ForEach(obj => obj.SetActive(false));
    }
}
