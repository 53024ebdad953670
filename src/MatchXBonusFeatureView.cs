/*
 * Runs a pick bonus whose outcome is fixed before the player touches anything. Init checks the
 * feature type, builds one pick item per location and locks the machine UI. DoSpin asks the
 * feature for the whole result, queues its picks, totals the credit winnings and subscribes every
 * item. Each click reveals the next queued pick, whichever item was chosen, fills that asset's
 * meter and unsubscribes the item. Once the queue is empty, OnExitBonusRound highlights, rolls up
 * and pays out. ExitBonusRound then restores the UI, raises OnEnd and destroys the items so the
 * next DoSpin rebuilds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Contains Logic and UI Item Components to display the interaction with a Pick Bonus within SimpleMatch3 Games
/// </summary>
public class MatchXBonusFeatureView : MonoBehaviour
{
    // This value represents the time to wait after awarding credits before ending bonus game
    public float TimeToWaitAfterEndBonus = 2f;    

    public GameObject PickableObject;
    public Transform[] PickableLocations;
    /// <summary>
    /// Runs parallel to PickableLocations: index i holds the item created on location i.
    /// </summary>
    SimpleMatchThreePickItem[] PickableItems; 

    public GameObject LosePrefab;
    public GameObject WinPrefab;
    public GameObject BigWinPrefab;
    public CreditAmountTarget BetAmountTarget;

    public CreditAmountTarget MultiplierTotalDisplay;
    public float MultiplierCountUpDelay;
    public float MultiplierCountUpTime;
    public tk2dSprite TitleImage;

    private double BetAmount;
    private List<Resource> Winnings;
    private List<Resource> NonWinnings;

    SimpleMachineRoot Root;

    MatchXPickFeature PickFeature { get; set; }
    double FeatureWinAmount { get; set; }
    public string WinningAsset { get; set; }
    Queue<PickRandomResult> Picks { get; set; }
    Resource WinningResource { get; set; }

    public List<MatchThreeEventMeter> EventMeters;
    public float WinRollupDurationSeconds = 3f;
    public float WinRollupDelaySeconds = 3f;
    public CreditAmountTarget RollupObject;
    List<SimpleMatchThreePickItem> MatchingItems { get; set; }

    // Summary Highlight/Count Meters
    public PickMatchThreeResult[] RollupTitleObjects;
    public PickMatchThreeResult[] WinHighlightObjects;

    // Exit (Play Summary animation then roll-up credits w/out animationq) on CreditsRollupDelaySeconds
    public float CreditsRollupDelaySeconds = 4f; 

    public AudioClip PickIntroSound;    
    public AudioClip PickMusic;
    public AudioClip ExitMusic;

    private bool DoTopProgressiveAward;
    private AudioSource MusicAudioSource;

    public System.Action<double> OnEnd { get; set; }

    /// <summary>
    /// Initializes the feature by setting the feature and by binding each of the games resources
    /// </summary>
    public void Init(BasicBonusFeature feature, SimpleMachineRoot root)
    {
        // Anything other than a MatchXPickFeature is rejected before any state changes.
        if (!(feature is MatchXPickFeature)) {
            throw new InvalidOperationException("MatchXBonusFeatureView (View) must have a MatchXPickFeature instance. Is the config correct?");
        }

        PickFeature = feature as MatchXPickFeature;
        PickableItems = new SimpleMatchThreePickItem[PickableLocations.Length];

        Root = root;
        // Machine buttons and UI adjustments stay off until ExitBonusRound turns them back on.
        Root.EnableDisableUIButtons(false);
        Root.UI.UIAdjustmentsAllowed = false;
        
        SetPickables();

        EventMeters.ForEach(e => e.Init());
        
        // Load Remote Title image
        string titleImage = (feature.RemoteImageURLs.ContainsKey("FeatureViewTitle")) ? feature.RemoteImageURLs["FeatureViewTitle"] as string : string.Empty;

        // The title loads only when both the sprite and a non-empty URL are present.
        if (TitleImage != null && titleImage != string.Empty)
        {
            StartCoroutine(Util.LoadRemoteAsset(TitleImage, titleImage, 1.0f, 1.0f));
        }

        if (MultiplierTotalDisplay != null)
        {
            MultiplierTotalDisplay.SetAmount(0);
        }

        // log in play for bonus start 
        StatsManager.Instance.QuickEvent("MatchXBasicBonusStart");
    }

    public void OnEnable()
    {
    }

    // Populate the LetterPicks in their respective locations
    public void SetPickables()
    {
        for (var i = 0; i < PickableLocations.Length; i++)
        {
            var n = Util.InstantiateOnParent(PickableObject, PickableLocations[i]);
            PickableItems[i] = n.GetComponent<SimpleMatchThreePickItem>() as SimpleMatchThreePickItem;
            // Zeroing the local position puts each item exactly on its location transform.
            PickableItems[i].transform.localPosition = Vector3.zero;
        }
    }

    public void DoSpin(double betAmount)
    {
        PlayMusicOnce(PickIntroSound);
        PlayMusicLooped(PickMusic);
        DoTopProgressiveAward = false;

        BetAmount = betAmount;

        // Each meter shows the bet times the multiplier of the config result that has the same
        // asset, so multiplier 25 at bet 4 shows 100. FixedUpdate later overwrites meter 0.
        EventMeters.ForEach(e => e.SetAmount(Util.CreditFormat(PickFeature.Config.PossibleResults
                                                                    .Where(s => s.Asset == e.assetName)
                                                                    .FirstOrDefault().Multiplier * betAmount)));
                                                                   
        var User = UserManager.Instance.User;

        // Cleared for each spin because the winnings below accumulate into it.
        FeatureWinAmount = 0;

        MatchingItems = new List<SimpleMatchThreePickItem>();

        var Spin = PickFeature.Pick(betAmount, User);
        Winnings = Spin.Result.WinningResources;

        // Picks are used in this order, one per click.
        Picks = new Queue<PickRandomResult>(Spin.Result.TotalPicks.Cast<PickRandomResult>());
        
        WinningAsset = Spin.Result.WinningAssetName;

        foreach (var winning in Winnings)
        {
            // A Credits entry with count 0 marks the top progressive, which OnExitBonusRound pays
            // later. Other Credits counts add up, so 300 and 200 give 500. A non-credit entry
            // becomes WinningResource, and the last one seen is kept.
            if (winning.Name == "Credits") 
            {
                if (winning.Count == 0) 
                {
                    DoTopProgressiveAward = true;
                }
                else
                {
                    FeatureWinAmount += winning.Count;
                }
            } 
                
            else 
            {
                WinningResource = winning;
            }
        }

        // if the objects were removed until new spin
        if(PickableItems[0] == null)
        {
            SetPickables();
        }

        
        for (int i = 0; i < PickableItems.Length; i++)
        {
            // Each item is subscribed once per spin. OnItemSelected unsubscribes it after its
            // first click.
            PickableItems[i].OnClickUIItem += OnItemSelected;
        }
    }

    private void OnItemSelected(tk2dUIItem item)
    {
        // Clicks after the last pick is used are ignored.
        if (Picks.Count == 0)
        {
            return;
        }

        var visualItem = item as SimpleMatchThreePickItem;

        // The revealed asset comes from the queue, not from the clicked item. The player's choice
        // only decides where it appears.
        var pick = Picks.Dequeue();
        visualItem.Select(pick.Asset);
        
        var eventMeter = EventMeters.Where(s => s.assetName == pick.Asset).FirstOrDefault();

        eventMeter.FillNext();

        item.OnClickUIItem -= OnItemSelected;
        Root.Sound.Play(Sound.FeatureBonus, false, 0);

        // Only items that reveal the winning asset are kept, so they can play their match effect
        // once all picks are made.
        if (pick.Asset == WinningAsset)
        {
            MatchingItems.Add(visualItem);
        }

        if (Picks.Count == 0)
        {
            foreach (var i in MatchingItems)
            {
                i.Match();
            }
            StopMusic();
            // The exit flow runs on UnityRunner because it deactivates this object, and that would
            // stop a coroutine started on this component.
            UnityRunner.Instance.StartCoroutine(OnExitBonusRound());
        }
    }

    public void FixedUpdate()
    {
        // update progressive display from current progressive control system
        if (PersistedLogicManager.Instance.MatchXProgManager != null)
        {
            // Keeps meter 0 showing live progressive value 0, replacing the amount DoSpin set for
            // it.
            EventMeters[0].SetAmount(Util.CreditFormat(PersistedLogicManager.Instance.MatchXProgManager.GetProgressiveValue(0)));
        }
    }


    // exit flow - call from picking bonus round controller
    public IEnumerator OnExitBonusRound()
    {
        // do winning summary animation
        Root.Sound.Play(Sound.FeatureBonus, false, 1);
        Root.Sound.Play(Sound.CreditsRollup, false, 1);
        PlayMusicOnce(ExitMusic);

        HightlightWinningMeter();

        // The progressive is paid before the delay, so FeatureWinAmount already includes it for
        // the log, the rollup and the total win.
        if (DoTopProgressiveAward)
        {
            AwardTopProgressive();
        }

        yield return new WaitForSeconds(WinRollupDelaySeconds);

        // The logged multiplier is win divided by bet, so 500 won at bet 5 logs 100.
        StatsManager.Instance.LogEvent("MatchXBasicBonusEnd", new Dictionary<string, object>() {{"CreditMultiplier", (FeatureWinAmount/BetAmount)}});
        ShowRollup();
        RollupObject.Increment(FeatureWinAmount, false, WinRollupDurationSeconds);

        yield return new WaitForSeconds(CreditsRollupDelaySeconds);

        // The total adds the base spin's credits to the feature win. It drives the win display,
        // the tournament record and the big-win operation.
        double totalWinAmount = Root.LastSpinResult.Spin.GetCreditsAwarded() + FeatureWinAmount;

        Root.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true);
        Root.UI.CurrentSlotMachineUI.UpdateWin(totalWinAmount, false, true, 0.0f);

        User User = UserManager.Instance.User;

        if (User.HasTournamentForMachine(TournamentManager.GenerateTournamentName()) 
           && User.HasTournamantStarted(TournamentManager.GenerateTournamentName()) 
           && !User.HasTournamantExpired(TournamentManager.GenerateTournamentName()))
        {
            // The last argument flags a big win when the total reaches BigWinThreshold times the
            // user's bet. With threshold 20 at bet 5, that needs 100.
            User.RecordSpin(TournamentManager.GenerateTournamentName(), User.BetAmount, totalWinAmount,
                (totalWinAmount >= Root.GetSlotConfig().BigWinThreshold * User.BetAmount) );
        }

        ShowBigWinOperation bigWin = new ShowBigWinOperation(Root.MainMachineView, null, totalWinAmount);
        // The big-win operation is queued on the main machine view, and the queue runs straight
        // away.
        Root.MainMachineView.AppendOperationToQueue(bigWin);
        Root.MainMachineView.ExecuteOperationToQueue();

        ExitBonusRound();
    }

    private void PlayMusicLooped(AudioClip audioClip)
    {
        MusicAudioSource = SlotsAudioManager.Instance.Loop(audioClip, 1f, 0f, 5f, null, 0f);
    }

    private void PlayMusicOnce(AudioClip audioClip)
    {
        SlotsAudioManager.Instance.PlayUnique(audioClip);
    }

    private void StopMusic()
    {
        // Returns early, so repeated stops do nothing once the source has been killed and cleared.
        if (MusicAudioSource == null)
        {
            return;
        }

        SlotsAudioManager.Instance.KillAudioSource(MusicAudioSource);
        MusicAudioSource = null;
    }

    private void ShowRollup()
    {
        RollupObject.gameObject.SetActive(true);

        foreach (var rollupTitle in RollupTitleObjects)
        {
        	// Titles with an empty AssetName are left untouched. The rest are shown only when
        	// their asset is the winning one.
        	if (rollupTitle != null
        	 && rollupTitle.gameObject != null
        	 && !string.IsNullOrEmpty(rollupTitle.AssetName))
           	{
	            rollupTitle.gameObject.SetActive(rollupTitle.AssetName.Equals(WinningAsset));
	        }
        }
    }

    private void HightlightWinningMeter()
    {
        foreach (var meter in WinHighlightObjects)
        {
        	// Same rule as ShowRollup, applied to the highlight objects before the rollup delay
        	// starts.
        	if (meter != null
        	 && meter.gameObject != null
        	 && !string.IsNullOrEmpty(meter.AssetName))
           	{
           		meter.gameObject.SetActive(meter.AssetName.Equals(WinningAsset));
	        }
        }
    }

    private void ExitBonusRound()
    {
        PersistedLogicManager.Instance.MatchXProgManager.ResumeUpdates();
        Root.UI.UIAdjustmentsAllowed = true;
        Root.EnableDisableUIButtons(true);
        gameObject.SetActive(false);                
        Root.MainMachineView.OnIdle();
        if (OnEnd != null)
        {
            // OnEnd receives 0. The dialog view's OnEndBonusGame ignores the value and closes the
            // dialog.
            OnEnd(0);
        }

        // Destroying the items here is what makes the next DoSpin recreate them.
        CleanUp();
    }

    private void AwardTopProgressive()
    {
        // The awarded value is added to the feature win and also credited to the user directly,
        // before OnExitBonusRound updates the credit display.
        float progAward = PersistedLogicManager.Instance.MatchXProgManager.AwardProgressive(0);
        FeatureWinAmount += progAward;
        UserManager.Instance.User.UpdateResource(new Resource { Name = "Credits", Count = progAward });
    }

    void CleanUp()
    {
        foreach (var pickable in PickableItems)
        {
            Destroy(pickable.gameObject);
        }
    }
}
