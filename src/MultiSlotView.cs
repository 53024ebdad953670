/*
 * Drives a screen where several SingleMachineView reel sets spin together under one
 * MultiGameLogic. Awake builds a logic of four machines sharing one config and binds views to
 * machines by index, and Start wires UI events and enters Idle. A spin press goes through UISpin,
 * which calls GameLogic.Spin and starts OnSpinning. That coroutine stops the reels, totals credit
 * wins, shows effects, logs stats, returns to Idle and, while autospinning, schedules the next
 * spin through TrySpin. State gates input: bet, lobby and spin actions act only in Idle, and a
 * spin press during a spin switches to QuickStopping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Engine;

public class MultiSlotView : MonoBehaviour
{
    /// <summary>
    /// Runs Idle → Spinning → Stopping → Idle. A spin press during a spin sets QuickStopping, and
    /// OnSpinning then skips its waits because it only pauses while in Spinning or Stopping.
    /// </summary>
    public enum ViewState
    {
        Idle,
        Spinning,
        Stopping,
        QuickStopping
    }

    public List<SingleMachineView> MachineViews;
    public GameObject WinVFXPrefab;
    public GameObject BigWinVFXPrefab;
    public AudioClip[] SpinSounds;
    public TextAsset MultiMachineAsset;
    public TextAsset SingleLineConfig;

    public AudioClipReferences AudioReferences;
    public PrefabReferences PrefabReferences;
    public GameObject InfoAndPaylinesPrefab;

    public UILogic UI
    {
        get;
        set;
    }

    public MultiGameLogic GameLogic
    {
        get;
        set;
    }

    private MultiMachineSpecificUI MachineUI
    {
        get;
        set;
    }

    private ViewState State
    {
        get;
        set;
    }

    /// <summary>
    /// Time of the latest spin press. HoldSpin compares against it to tell a held press from a
    /// newer one.
    /// </summary>
    private float LastSpinClick
    {
        get;
        set;
    }

    private bool SpinDown
    {
        get;
        set;
    }

    /// <summary>
    /// Effect objects spawned for the last spin's wins. UISpin destroys them all and clears the
    /// list at the start of the next spin.
    /// </summary>
    private List<GameObject> WinVFX = new List<GameObject>();

    /// <summary>
    /// Null entries in MachineViews are skipped without using up an index, so the first non-null
    /// view gets machine 0. Views beyond the fourth non-null one are left without a machine.
    /// </summary>
    private void Awake()
    {
        List<SingleLineSlotMachine> machines = new List<SingleLineSlotMachine>();
        using (MemoryStream configStream = new MemoryStream(SingleLineConfig.bytes))
        {
            SingleLineSlotConfig config = new SingleLineSlotConfig(configStream);
            machines.Add(new SingleLineSlotMachine(config));
            machines.Add(new SingleLineSlotMachine(config));
            machines.Add(new SingleLineSlotMachine(config));
            machines.Add(new SingleLineSlotMachine(config));
        }

        MultiMachineConfig multiMachineConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<MultiMachineConfig>(MultiMachineAsset.text);
        if (multiMachineConfig == null)
        {
            throw new System.NullReferenceException("Deserialized multimachine to null");
        }
        if (multiMachineConfig.GetMachineNames().Length <= 0)
        {
            throw new System.Exception("No machines defined");
        }

        UI = GameObject.FindObjectOfType<UILogic>();
        GameLogic = new MultiGameLogic(multiMachineConfig, machines, UI);
        GameLogic.AudioReferences = AudioReferences;

        ChallengeManager.Instance.OnEnterMachine(multiMachineConfig.Name);

        int index = 0;
        foreach (SingleMachineView view in MachineViews)
        {
            if (view == null)
            {
                continue;
            }
            if (index < machines.Count)
            {
                view.Setup(machines[index]);
            }
            ++index;
        }
    }

    /// <summary>
    /// Looks up only the part after the last '/'; for example "Audio/Foo" is looked up as "Foo".
    /// Only GameObject and AudioClip requests use the reference tables. Anything not found there
    /// falls back to Resources.Load with the full path.
    /// </summary>
    public T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        string assetFileName = assetName;
        int slashIndex = assetFileName.LastIndexOf('/');
        if (slashIndex >= 0)
        {
            assetFileName = assetName.Substring(slashIndex + 1);
        }

        if (PrefabReferences != null && typeof(T) == typeof(GameObject) && PrefabReferences.Contains(assetFileName))
        {
            return PrefabReferences.Get(assetFileName) as T;
        }
        else if (AudioReferences != null && typeof(T) == typeof(AudioClip) && AudioReferences.Contains(assetFileName))
        {
            return AudioReferences.Get(assetFileName) as T;
        }
        return Resources.Load<T>(assetName);
    }

    /// <summary>
    /// EnableSound is turned on only after AdjustBet(0). Any bet change raised during setup
    /// therefore updates the bet display without playing a bet sound.
    /// </summary>
    private void Start()
    {
        UI.Camera.clearFlags = CameraClearFlags.Depth;

        InitUI();

        State = ViewState.Idle;
        GameLogic.AdjustBet(0);

        EnableSound = true;
    }

    /// <summary>
    /// Removes every handler InitUI added. A new subscription in InitUI needs a matching removal
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        GameLogic.OnBetChange -= OnBetChanged;

        UI.OnUISpin_Down -= UISpin_Down;
        UI.OnUISpin_Up -= UISpin_Up;
        UI.OnUIAddBet -= UIAddBet;
        UI.OnUISubBet -= UISubBet;
        UI.OnUIMaxBet -= UIMaxBet;
        UI.OnGotoLobby -= UI_OnGotoLobby;
        UI.OnUIMenuClicked -= UI_OnUIMenuClicked;
        UI.OnDisplayingHelp -= InfoButton_OnClick;

        if (MachineUI != null)
        {
            MachineUI.InfoButton.OnClick -= InfoButton_OnClick;
        }

        UI.DestroyMachineUI();

        GameLogic = null;
        MachineUI = null;
        MachineViews = null;
        UI = null;
    }

    /// <summary>
    /// The shared machine UI is built from machine 0's config. MachineUIType is set to "Multi"
    /// before InitMachineUI reads it.
    /// </summary>
    private void InitUI()
    {
        SingleLineSlotMachine machine = GameLogic.Machines[0];

        machine.Config.MachineUIType = "Multi";
        UI.InitMachineUI(machine.Config);
        MachineUI = UI.CurrentSlotMachineUI as MultiMachineSpecificUI;
        if (MachineUI != null)
        {
            MachineUI.InfoButton.OnClick += new System.Action(InfoButton_OnClick);
        }

        UI.TournamentWindow.gameObject.SetActive(false);
        UI.Camera.gameObject.SetActive(true);

        UI.CurrentSlotMachineUI.UpdateBetButton();
        UI.CurrentSlotMachineUI.SetHighRollerUIState(false);

        UI.UIAdjustmentsAllowed = true;
        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true);
        UI.CurrentSlotMachineUI.UpdateWin(0, false, true, 0);
        UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true, 1f);

        // Bets are looked up for the player's level plus 10. When only one bet is available, the
        // add, subtract and max bet buttons are disabled.
        List<Bet> bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10, machine.Config.Name);
        if (bets.Count == 1)
        {
            UI.CurrentSlotMachineUI.SetBetButtonStates(false);
        }
        else
        {
            UI.CurrentSlotMachineUI.SetBetButtonStates(true);
        }

        tk2dUIManager.Instance.UICamera = UI.Camera;

        GameLogic.OnBetChange += OnBetChanged;
        UI.OnUISpin_Down += UISpin_Down;
        UI.OnUISpin_Up += UISpin_Up;
        UI.OnUIAddBet += UIAddBet;
        UI.OnUISubBet += UISubBet;
        UI.OnUIMaxBet += UIMaxBet;
        UI.OnGotoLobby += UI_OnGotoLobby;
        UI.OnUIMenuClicked += UI_OnUIMenuClicked;
        UI.OnDisplayingHelp += InfoButton_OnClick;
        UI.ActivateUI();
    }

    private void UI_OnUIMenuClicked()
    {
        UI.OpenMenu("slotmachine");
    }

    private void InfoButton_OnClick()
    {
        SingleLineSlotMachine machine = GameLogic.Machines[0];

        IndividualMachineInfoDialog dialog = UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>("IndividualMachineInfoDialog", "DialogPrefabs/");
        dialog.Init(machine.Config, IndividualMachineInfoDialog.INFO_BUTTON, InfoAndPaylinesPrefab);
        dialog.OnPlayClicked += individualMachineInfoDialog_OnPlayClicked;
        UI.DialogManager.Queue(dialog, false);
    }

    void individualMachineInfoDialog_OnPlayClicked()
    {
        SingleLineSlotMachine machine = GameLogic.Machines[0];

        StatsManager.Instance.QuickEvent("Machine_HelpClosed");
        UserManager.Instance.User.SetViewedHelpForMachine(machine.Config.Name);
        UI.ActivateUI();
        UI.Modal = ModalMode.Off;
    }

    /// <summary>
    /// Leaving is blocked during a spin, so OnSpinning is not cut off halfway through paying out.
    /// </summary>
    private void UI_OnGotoLobby(object sender, EventArgs e)
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        Application.LoadLevel("LobbyLoader");
    }

    /// <summary>
    /// The bet handlers ignore input unless Idle. OnSpinning reads user.BetAmount for multipliers,
    /// stats and win sounds, so the bet must not change mid-spin.
    /// </summary>
    private void UIMaxBet()
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        GameLogic.AdjustBet(1, 0, true);
    }

    private void UISubBet()
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        GameLogic.AdjustBet(-1);
    }

    private void UIAddBet()
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        GameLogic.AdjustBet(1);
    }

    /// <summary>
    /// BetSoundIndex moves one step up or down with the bet and is clamped to 1..5 to pick clips
    /// Sound_BetAscending01 to 05. From 5, another increase gives 6, which is clamped back to 5. An
    /// unchanged bet at the starting 0 becomes 1.
    /// </summary>
    private void OnBetChanged(double previousBet, double newBet, bool canDecrease, bool canIncrease)
    {
        UI.CurrentSlotMachineUI.Bet = newBet;
        UI.CurrentSlotMachineUI.UpdateBetButton(canIncrease, canDecrease);

        if (!EnableSound)
        {
            return;
        }

        if (previousBet != newBet)
        {
            if (newBet > previousBet)
            {
                ++BetSoundIndex;
            }
            else
            {
                --BetSoundIndex;
            }
        }

        if (BetSoundIndex < 1)
        {
            BetSoundIndex = 1;
        }
        else if (BetSoundIndex > 5)
        {
            BetSoundIndex = 5;
        }

        AudioClip audioClip = Resources.Load<AudioClip>("Audio/Sound_BetAscending0" + BetSoundIndex);
        if (audioClip != null)
        {
            SlotsAudioManager.Instance.Play(audioClip);
        }
    }

    /// <summary>
    /// Any press cancels autospin first. A press during a spin then becomes a quick stop, and a
    /// press in Idle spins and starts HoldSpin to watch for a long press.
    /// </summary>
    private void UISpin_Down()
    {
        if (GameLogic.AutoSpinning == true)
        {
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }
        GameLogic.AutoSpinning = false;

        if (State != ViewState.Idle && GameLogic.AutoSpinning == false)
        {
            QuickStop();
            return;
        }

        if (State != ViewState.Idle)
        {
            return;
        }

        if (GameLogic.AutoSpinning == false)
        {
            UISpin();
        }

        SpinDown = true;
        LastSpinClick = Time.time;
        StartCoroutine(HoldSpin());
    }

    private void UISpin_Up()
    {
        SpinDown = false;
    }

    /// <summary>
    /// Autospin starts only if the button is still held after one second and the latest press is at
    /// least 0.9 s old. For example, with a press at 10.0, release at 10.5 and press at 10.6, the
    /// first coroutine wakes at 11.0 and sees only 0.4 s since the last press, so it does nothing.
    /// </summary>
    private IEnumerator HoldSpin()
    {
        yield return new WaitForSeconds(1f);

        if (SpinDown == true)
        {
            if ((Time.time - LastSpinClick) >= 0.9)
            {
                GameLogic.AutoSpinning = true;
                UI.CurrentSlotMachineUI.SetSpinButtonState("autospin");
                if (State == ViewState.Idle)
                {
                    UISpin();
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// The steps run in order: the first-time gate, the credit check, stats, then the spin itself.
    /// An early return leaves State at Idle and resets the spin button.
    /// </summary>
    private void UISpin()
    {
        UI.CurrentSlotMachineUI.ClearForSpin();

        if (UserManager.Instance.GetExperiment("FtueForceWin") == 1)
        {
            // Whole days since install, rounded down. A missing install date counts as 0 days.
            int daysSinceFirstInit = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);
            if (UserManager.Instance.User.Level.LevelNum == ConfigManager.Instance.FtueUserLevel + 1 || (daysSinceFirstInit > ConfigManager.Instance.FtueDays && UserManager.Instance.User.Level.LevelNum <= ConfigManager.Instance.FtueUserLevel))
            {
                if (!UserManager.Instance.User.HasFlag("HasSeenFtueDialog"))
                {
                    UI.ShowFtueLevelUpDialog();
                    UI.CurrentSlotMachineUI.SetSpinButtonState("default");
                    return;
                }
            }
        }
        else if (!UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
        {
            UserManager.Instance.User.SetFlag("Ftue_Has_Ended");
        }

        // With too few credits, the out-of-credits dialog is shown and no spin is taken.
        if (!GameLogic.CanSpin())
        {
            UI.DisplayOutOfCreditsDialog();
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
            StatsManager.Instance.LogEvent("outOfCredits", new System.Collections.Generic.Dictionary<string, object> { { "level", UserManager.Instance.User.Level.LevelNum.ToString() }, { "machine", UserManager.Instance.LastMachineSpunInSession }, { "isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1 } });
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "ooc", new System.Collections.Generic.Dictionary<string, object> { { "domain", UserManager.Instance.LastMachineSpunInSession } });
            }
            return;
        }

        User user = UserManager.Instance.User;
        double startCreditAmt = user.Credits;
        // The bet for one press covers every machine; for example 100 per machine times 4 machines
        // is 400.
        double betAmount = user.BetAmount * GameLogic.Machines.Count;
        string machineName = GameLogic.MultiMachineConfig.Name;
        StatsManager.Instance.AppendHeartbeatStatsData("Outflow", machineName, betAmount);
        StatsManager.Instance.AppendHeartbeatStatsData("Spins", machineName, 1);
        if (!user.Stats.HasSpunOnceThisSession)
        {
            user.Stats.HasSpunOnceThisSession = true;
            StatsManager.Instance.LogEvent("firstSpinClick", new System.Collections.Generic.Dictionary<string, object> { { "playerLevel", user.Level.LevelNum.ToString() }, { "machine", machineName }, { "betSize", betAmount.ToString() }, { "isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1 } });
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "first_spin_click", new System.Collections.Generic.Dictionary<string, object> { { "domain", machineName }, { "value1", betAmount }, {"value5", user.Credits } });
            }
            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && UserManager.Instance.User.HasFlag("Ftue_Has_Ended") == false)
            {
                PivStatManager.Instance.LogEvent("gameplay", "ftue", new System.Collections.Generic.Dictionary<string, object> { { "domain", "firstSpinClick" } });
            }
        }

        List<Spin> spins = GameLogic.Spin();

        UI.CurrentSlotMachineUI.HideProgressiveToasters(true);
        UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false, 1);
        // Shows credits minus the bet right away. The final balance is shown once OnSpinning
        // finishes.
        UI.CurrentSlotMachineUI.UpdateCredits(startCreditAmt - betAmount, true);
        UI.CurrentSlotMachineUI.SetSpinButtonState(GameLogic.AutoSpinning ? "autospin" : "default");

        PlaySpinSound();

        foreach (SingleMachineView view in MachineViews)
        {
            if (view == null)
            {
                continue;
            }
            view.ResetEverything();
            view.StartSpinning();
        }

        if (WinVFX.Count > 0)
        {
            foreach (GameObject go in WinVFX)
            {
                UnityEngine.Object.Destroy(go);
            }
            WinVFX.Clear();
        }

        UI.CurrentSlotMachineUI.FlashWin();

        // State must be Spinning before the coroutine starts, or its wait loop and its change to
        // Stopping would be skipped.
        State = ViewState.Spinning;
        StartCoroutine(OnSpinning(spins));
    }

    /// <summary>
    /// Timing comes from machine 0's config for all machines. The wait before the first stop ends
    /// early if a quick stop moves State off Spinning.
    /// </summary>
    private IEnumerator OnSpinning(List<Spin> spinResults)
    {
        SlotConfig firstMachineConfig = GameLogic.Machines[0].Config;

        float spinTime = firstMachineConfig.SpinTimeBeforeFirstStop;
        float reelStopTime = firstMachineConfig.SpinTimeBetweenEachStop;
        DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(spinTime);
        while (State == ViewState.Spinning && DateTime.Now < endTime)
        {
            yield return null;
        }

        if (State == ViewState.Spinning)
        {
            State = ViewState.Stopping;
        }

        double creditWinnings = 0;
        int machineIndexWithBiggestWin = 0;
        double biggestWinForMachine = 0;
        List<SingleMachineView> views = MachineViews.Where(v => v != null).ToList();

        for (int machineIndex = 0; machineIndex < views.Count; ++machineIndex)
        {
            SingleMachineView machineView = views[machineIndex];
            // Spin results are indexed by position among non-empty views, so there must be at least as many results
            // as views.
            SpinResult spinResult = spinResults[machineIndex].Result;
            List<int> stopPositions = spinResult.FinalPositions;
            List<int> anticipationSymbols = spinResult.AnticipationResults.Reels;
            for (int reelIndex = 0; reelIndex < machineView.Reels.Count; ++reelIndex)
            {
                ReelView reel = machineView.Reels[reelIndex];

                reel.CompleteSpinAt(stopPositions[reelIndex], false, anticipationSymbols);

                // Each reel waits a third of the between-stop time only while in Stopping. In
                // QuickStopping the remaining reels land at once.
                if (State == ViewState.Stopping)
                {
                    yield return new WaitForSeconds(reelStopTime / 3);
                }
            }
            // This first pass totals "Credits" resources across machines and tracks the single
            // biggest machine win. Because the comparison is strict, a tie keeps the earlier
            // machine.
            List<Resource> winnings = spinResults[machineIndex].AllWinnings();
            if (winnings.Count > 0)
            {
                double machineWinnings = 0;
                foreach (Resource r in winnings)
                {
                    if (r.Name == "Credits")
                    {
                        machineWinnings += r.Count;
                    }
                }

                creditWinnings += machineWinnings;
                if (machineWinnings > biggestWinForMachine)
                {
                    biggestWinForMachine = machineWinnings;
                    machineIndexWithBiggestWin = machineIndex;
                }
            }
        }

        // Linger for half a second for fun.
        yield return new WaitForSeconds(0.5f);

        int largestWinMultiplier = 0;
        for (int machineIndex = 0; machineIndex < views.Count; ++machineIndex)
        {
            SingleMachineView machineView = views[machineIndex];
            double machineCreditWinnings = 0;
            List<Resource> winnings = spinResults[machineIndex].AllWinnings();
            if (winnings.Count == 0)
            {
                machineView.DimEverything();
            }
            else
            {
                // Winnings per machine, to count towards big win.
                double machineWinnings = 0;
                foreach (Resource r in winnings)
                {
                    if (r.Name == "Credits")
                    {
                        machineWinnings += r.Count;
                    }
                }

                machineCreditWinnings = machineWinnings;
                // The multiplier is truncated to an integer; for example 250 won on a bet of 100
                // gives 2. It decides between the big and normal effect by comparison with
                // BigWinThreshold, and feeds largestWinMultiplier.
                int winMultiplier = (int)(machineWinnings / spinResults[machineIndex].BetAmount);
                SpawnWinVFX(winMultiplier >= machineView.Machine.Config.BigWinThreshold, machineView);
                if (winMultiplier > largestWinMultiplier)
                {
                    largestWinMultiplier = winMultiplier;
                }

                machineView.FocusCenterlineSymbols();
            }

            // Receives this machine's credit win alone, not the total for all machines.
            FreePlayManager.Instance.OnSpinResult(spinResults[machineIndex].BetAmount, machineCreditWinnings);
            ChallengeManager.Instance.OnSpinResult(spinResults[machineIndex], machineView.Machine.Config);
        }

        string machineName = GameLogic.MultiMachineConfig.Name;
        User user = UserManager.Instance.User;
        if (creditWinnings > 0)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", machineName, creditWinnings);

            // Stats use the multiplier over the whole bet; for example 600 won on 4 × 100 is 1.5.
            // A zero bet gives 0 instead of dividing by zero.
            double fullBetAmount = user.BetAmount * GameLogic.Machines.Count;
            double winMultiplier = fullBetAmount > 0 ? creditWinnings / fullBetAmount : 0;
            UserManager.Instance.User.Stats.TrackWinMultiplier(machineName, winMultiplier);
        }

        // This epoch is 08:00 UTC, so the timestamp is 8 hours' worth of seconds less than Unix
        // time.
        DateTime epochStart = new System.DateTime(1970, 1, 1, 8, 0, 0, System.DateTimeKind.Utc);
        double timestamp = System.Math.Round((System.DateTime.UtcNow - epochStart).TotalSeconds);

        StatsManager.Instance.AppendSpinStatsData(
            user.Stats.SpinCount,
            user.GetResource(machineName + "_SpinCount").Count,
            largestWinMultiplier,
            string.Empty,
            machineName,
            string.Empty,
            timestamp,
            user.BetAmount
            );

        // If the rate-app flow opens, autospin is stopped so a new spin does not start behind it.
        if (UI.TryRateAppFlow(largestWinMultiplier))
        {
            GameLogic.AutoSpinning = false;
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }

        if (creditWinnings > 0)
        {
            UI.CurrentSlotMachineUI.UpdateWin(creditWinnings);
        }

        if (biggestWinForMachine > 0)
        {
            // The win sound is chosen from the config of the machine with the biggest single
            // credit win, using that win and the per-machine bet.
            string winSound = GameLogic.Machines[machineIndexWithBiggestWin].Config.GetWinSound(biggestWinForMachine, UserManager.Instance.User.BetAmount);
            if (!string.IsNullOrEmpty(winSound))
            {
                SlotsAudioManager.Instance.Play(this.LoadAsset<AudioClip>(winSound));
            }
        }

        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, true);
        // Idle is set before the level-up, sale and challenge dialogs, so input is accepted again
        // from here on.
        State = ViewState.Idle;

        bool didLevelUp = user.CheckLevelUp();
        if (didLevelUp)
        {
            StatsManager.Instance.LogEvent("levelUp", new System.Collections.Generic.Dictionary<string, object> { { "level", user.Level.LevelNum.ToString() } }, true);
            StatsManager.Instance.Milestone("level_" + user.Level.LevelNum);

            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "level_up", new System.Collections.Generic.Dictionary<string, object> { { "value5", user.Credits } });
            }

            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && user.Level.CreditGrant > 0)
            {
                PivStatManager.Instance.LogEvent("gameplay", "collect_bonus", new System.Collections.Generic.Dictionary<string, object> { { "domain", machineName },  { "kingdom", "levelup" }, { "value1", user.Level.CreditGrant }, { "value5", user.Credits } });
            }

            if (user.Level.CreditGrant > 0)
            {
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", user.Level.CreditGrant);
            }

            UI.ShowLevelUpDialog(user.Level);

            Sale sale = SaleManager.Instance.ActiveSale;
            if (sale != null)
            {
                SaleBadge badge = UI.CurrentSlotMachineUI.GetComponent<SaleBadge>();
                if (badge != null)
                {
                    badge.Activate();
                }

                if (!UserManager.Instance.HasSeenLevelupSale)
                {
                    UI.ShowSaleDialog();
                    UserManager.Instance.HasSeenLevelupSale = true;
                }
            }
        }

        // Is our challenge done?
        Challenge challenge = ChallengeManager.Instance.ActiveChallenge;
        if (challenge != null && ChallengeManager.Instance.IsCompleted(challenge))
        {
            ChallengeManager.Instance.InitChallengeDialog(UI, challenge, "completion");
        }

        // While autospinning, the next spin is scheduled one second later. TrySpin checks again,
        // so a press in between that cancels autospin also stops it.
        if (GameLogic.AutoSpinning)
        {
            Invoke("TrySpin", 1f);
        }
    }

    private void TrySpin()
    {
        if (State == ViewState.Idle && GameLogic.AutoSpinning)
        {
            UISpin();
        }
    }

    /// <summary>
    /// If a big win is requested and no big-win prefab is set, the normal effect is used. Each
    /// effect is placed at the machine view's origin and tracked in WinVFX for cleanup.
    /// </summary>
    private void SpawnWinVFX(bool big, SingleMachineView machineView)
    {
        GameObject newParticles = null;
        if (big && BigWinVFXPrefab != null)
        {
            newParticles = GameObject.Instantiate(BigWinVFXPrefab) as GameObject;
        }
        else if (WinVFXPrefab != null)
        {
            newParticles = GameObject.Instantiate(WinVFXPrefab) as GameObject;
        }

        if (newParticles != null)
        {
            newParticles.transform.parent = machineView.transform;
            newParticles.transform.localPosition = Vector3.zero;
            WinVFX.Add(newParticles);
        }
    }

    /// <summary>
    /// Picks one of SpinSounds at random and does nothing when the array is empty.
    /// </summary>
    private void PlaySpinSound()
    {
        if (SpinSounds == null || SpinSounds.Length == 0)
        {
            return;
        }

        int index = Random.Next(SpinSounds.Length);
        SlotsAudioManager.Instance.Play(SpinSounds[index]);
    }

    /// <summary>
    /// Stops all current audio and switches to QuickStopping. OnSpinning sees the change and lands
    /// the reels without waiting.
    /// </summary>
    private void QuickStop()
    {
        SlotsAudioManager.Instance.Stop();
        State = ViewState.QuickStopping;
    }

    /// <summary>
    /// Stays false until Start finishes, which keeps OnBetChanged silent during setup.
    /// </summary>
    private bool EnableSound = false;
    private int BetSoundIndex = 0;
    private System.Random Random = new System.Random();
}
