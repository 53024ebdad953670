/*
 * Drives one slot spin from the moment it starts until the reels are told to stop. EnterState
 * charges and counts the bet, builds SpinOptions from FTUE, managed-mode, progressive-jackpot, RTP
 * and bonus-event settings, and generates the result up front through SlotMachine.Spin into
 * LastSpin. It then lays resource-grant symbols onto random reels, updates the UI and logs stats.
 * A timer set at entry calls TimerComplete, which goes to HypeReelsGameState when a hype moment
 * was produced, or to StopSpinningGameState otherwise. Spin and reel-touch events from the view
 * jump to StopSpinningGameState early; those handlers are attached in EnterState and detached in
 * ExitState.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Engine;
using UnityEngine;

public class SpinningGameState : SlotsGameState
{
    public SpinningGameState() { }

    /// <summary>
    /// Set near the end of EnterState from the finished spin result and read later by TimerComplete
    /// to pick the next state; null means no hype.
    /// </summary>
    private HypeEffect HypeMoment = null;

    private HypeManager HypeManager { get; set; }

    /// <summary>
    /// Tracks whether an earlier spin in this instance already saw free spins, so the first spin
    /// with free spins is logged as FreeSpinAwarded and later ones as FreeSpin.
    /// </summary>
    private bool InFreeSpin = false;

    /// <summary>
    /// The result is produced before any reel visibly stops; the reels only animate toward
    /// LastSpin.Result, whose FinalPositions are used below to place resource-grant symbols.
    /// </summary>
    public override void EnterState()
    {
        MachineEventManager.Instance.AttemptBet(SlotMachine.Config.Name, User.BetAmount);
        HypeManager = new HypeManager();        
        View.DragModeEnabled = false;
        GameLogic.LockSpinButton(0.2f);

        // These subscriptions must be matched by the removals in ExitState, or a finished state
        // would keep reacting to spin and reel-touch input.
        View.OnSpin += UIBridge_Spin;
        View.OnReelTouched += UIBridge_ReelTouched;

        // The delay before the first stop is scaled by the speed modifier; when it elapses
        // TimerComplete decides between the hype and normal stop states.
        View.AddTimerEntry(SlotMachine.Config.SpinTimeBeforeFirstStop * GameLogic.SpinSpeedModifier, TimerComplete);
        View.StartSpinningAllReels();
        View.SpinningStarted();
        // Do after StartSpinningAllReels since we do this in the logic after the spin. Otherwise added a flag
        base.EnterState();

        bool isFreeSpin = false;
        // The credit total shown to the player after paying the bet, for example 10000 credits,
        // bet 50 and multiplier 2 gives 9900.
        double expectedCredits = User.Credits - User.BetAmount * User.BetMultiplier;
        MeltingStickySymbolBuff meltWild = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource).Find(b => b is MeltingStickySymbolBuff) as MeltingStickySymbolBuff;

        // A melting sticky buff that awards free spins and still has turns left means this spin
        // costs nothing, so the shown total stays at the current credits.
        if (meltWild != null && meltWild.AwardFreeSpins && meltWild.TurnsRemaining > 0)
        {
            expectedCredits = User.Credits;
        }

        // Both the lifetime and the session spin counters for this machine are raised by one; the
        // lifetime one is read back below for the spin stats.
        User.UpdateResource(new Resource
        {
            Name = SlotMachine.Config.Name + "_SpinCount",
            Count = 1,
        });
        User.UpdateResource(new Resource
        {
            Name = SlotMachine.Config.Name + "_SpinCountSession",
            Count = 1,
        });
        // Outflow is only logged for spins the player paid for, not for spins run by the auto-spin
        // state machine.
        if (!(this.StateMachine is AutoSpinSlotsStateMachine))
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Outflow", SlotMachine.Config.Name, User.BetAmount * User.BetMultiplier);
        }

        // A positive FreeSpin count marks this spin as free for the later stat and event choices.
        if (User.GetResource("FreeSpin").Count > 0)
        {
            isFreeSpin = true;
            StatsManager.Instance.AppendHeartbeatStatsData("Freespins", SlotMachine.Config.Name, 1);
        }
        else
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Spins", SlotMachine.Config.Name, 1);
            StatsManager.Instance.AppendHeartbeatStatsData("Freespins", SlotMachine.Config.Name, 1);
        }

        // Experience before the spin, so the bar can be updated to this value plus the spin's
        // experience once the result exists.
        double prevExp = User.Exp;

        // FTUE spin retries
        int retryCount = 0;
        // Retries are only granted on an auto-spin run with exactly one free spin left and nothing
        // won so far in that run.
        if (this.StateMachine is AutoSpinSlotsStateMachine && User.GetResource("FreeSpin").Count == 1 && (this.StateMachine as AutoSpinSlotsStateMachine).TotalWinnings == 0)
        {
            // First free spin in room! Set retries to 30.
            retryCount = 30;
        }

        // Managed mode
        bool isManaged = SlotMachine.Config.IsManaged();
        // The experiment value is cast straight to the ManagedMode enum, so its numbers must match
        // the enum's values.
        SlotMachine.ManagedMode mode = (SlotMachine.ManagedMode)UserManager.Instance.GetExperiment("ManagedUpDown");

        // progressive spin option
        ProgressiveJackpotEventSpinOption PJEventSpinOption = null;
        JackpotMachine jackpotMachine = GameEventManager.Instance.GetFirstJackpotFeatureModifierByMachine(SlotMachine.Config.Name);
        // A progressive jackpot option is only built when the machine has a jackpot modifier with
        // positive minimum and maximum amounts.
        if (jackpotMachine != null && jackpotMachine.MinJackpotAmount > 0 && jackpotMachine.MaxJackpotAmount > 0)
        {
            PJEventSpinOption = new ProgressiveJackpotEventSpinOption
            {
                ProgressiveJackpotEventWinChance = jackpotMachine.JackpotChance,
            };

            // Find the matching list of minimum bets per eligible machine
            for (int i = 0; i < jackpotMachine.Machines.Count; ++i)
            {
                // MinBets is indexed in step with Machines, so the minimum bet for this machine is
                // the entry at the same index; if the name appears more than once the last match
                // wins.
                if (jackpotMachine.Machines[i] == SlotMachine.Config.Name)
                {
                    PJEventSpinOption.ProgressiveJackpotEventMachineMinBet = jackpotMachine.MinBets[i];
                }
            }

            // Set the scaling factor
            int jackpotScale = 1;
            if (jackpotMachine.MinBets != null)
            {
                // Reads the smallest min bet without reordering MinBets, so the shared jackpot
                // object's indexes still line up with Machines.
                int minBet = jackpotMachine.MinBets.Min();
                if (UserManager.Instance.User.BetAmount >= minBet && jackpotMachine.IsScaled)
                {
                    // The scale is the whole number of times the bet covers the smallest minimum
                    // bet, e.g. bet 250 and smallest minimum 100 gives 2; it stays 1 when the bet
                    // is below that minimum or the jackpot is not scaled.
                    jackpotScale = (int)(UserManager.Instance.User.BetAmount / minBet);
                }
            }
            PJEventSpinOption.ProgressiveJackpotEventScale = jackpotScale;
        }

        SpinOptions spinOptions = new SpinOptions
        {
            LuckFactor = GameConfig.Instance.CalculateLuck(User),
            RetryCount = retryCount,
            ExpMultiplier = UserManager.Instance.GetExpMultiplier(SlotMachine.Config.Name),
            ManagedMode = isManaged,
            Mode = mode,
            ProgressiveJackpotEnabled = View.IsProgressive,
            PJEventSpinOption = PJEventSpinOption
        };

        // Passed to SlotMachine.Spin and used in the FTUE check below as the amount the spin will
        // take from the player's credits.
        double expectedSpinWinnings = User.BetAmount;
        if (UserManager.Instance.GetExperiment("FtueForceWin") == 1)
        {
            Engine.Config.MachineBet defaultBet = ConfigManager.Instance.MachineBets.Find(m => m.Names.Contains("Default"));
            if (defaultBet == null)
            {
                Debug.LogError("default machine bets are not set for this game in config.txt");
            }
            double defaultAnte = defaultBet.Bets[0].BetAmount;
            // A user with no recorded install date counts as installed now, which gives 0 days.
            int daysSinceInstall = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);

            // A win is forced either for a new low-level player whose credits are at or below the
            // FTUE minimum, or for any low-level player whose credits after this bet would fall
            // below the first default bet amount.
            if ((User.Credits <= ConfigManager.Instance.MinFtueCredits
                && User.Level.LevelNum <= ConfigManager.Instance.FtueUserLevel
                && daysSinceInstall <= ConfigManager.Instance.FtueDays
                ) ||
                ((User.Credits - expectedSpinWinnings < defaultAnte) && User.Level.LevelNum <= ConfigManager.Instance.FtueUserLevel))                             
            {
                FindWinningReel();

                // The stop positions chosen by FindWinningReel become the final reel positions for
                // this spin.
                spinOptions.FinalPositionsOverride = GameLogic.UI.ReelStopSymbols;
                // Force winning spins. Disable managed mode behavior.
                if (SlotMachine is Engine.SlotMachine)
                {
                    spinOptions.ManagedMode = false;
                }
            }
        }        

        // Simulate FTUE spin.
        SlotLogic.PrespinSetup(SlotMachine.Config, spinOptions);

        // Set RTP modifier
        if (!(StateMachine is AutoSpinSlotsStateMachine) && !spinOptions.UsingFTUESeed)
        {
            // The RTP modifier is skipped for auto-spin runs and for spins already driven by an
            // FTUE seed.
            spinOptions.SetRTPModifier(User, MachineModifierManager.Instance.GetRTPModifier(SlotMachine.Config.Name));
        }
        
        //Check bonus active event
        var bonusEvent = GameEventManager.Instance.GetActiveBonusMachineEvent(SlotMachine.Config.Name, !(this.StateMachine is AutoSpinSlotsStateMachine));
        // An active bonus event adds its feature to the spin, creating the feature list first if
        // no earlier step made one.
        if (bonusEvent != null)
        {
            if (spinOptions.ActiveBasicFeatures == null)
            {
                spinOptions.ActiveBasicFeatures = new List<BasicBonusFeature>();
            }
            spinOptions.ActiveBasicFeatures.Add(bonusEvent.Feature);
        }

        // Generate spin
        LastSpin = SlotMachine.Spin(expectedSpinWinnings, User, spinOptions);
        // Runs right after the spin result is generated, before the resource-grant layout and UI
        // updates below.
        StatsManager.Instance.FTUESpin();

        // Display reward icons
        SlotLogic.PostSpinSetup(SlotMachine.Config, spinOptions);

        // Each resource-grant winning becomes one bare resource named by its reward type; these
        // are placed on the reels in the same order as ResourceGrants.
        List<Winning> ResourceGrants = LastSpin.Result.Winnings.FindAll(w => w is ResourceGrant);
        List<Resource> ResourceGrantResources = new List<Resource>();
        foreach (Winning w in ResourceGrants)
        {
            ResourceGrantResources.Add(new Resource() { Name = w.Payout.RewardType });
        }

        // Log resource grant stats.
        string[] resourceTypes = { "Lightning", "Fire", "Water" };
        // The high-roller event is only logged when at least one grant is Lightning, Fire or
        // Water, but it reports the totals of all three across every winning of the spin.
        var resourceWinnings = ResourceGrants.Where(w => resourceTypes.Contains(w.Payout.RewardType)).ToArray();
        if (resourceWinnings.Length > 0)
        {
            var eventData = new Dictionary<string, object>
            {
                { "Lightning", ResourceEx.SumResource(LastSpin.AllWinnings(), "Lightning") },
                { "Fire", ResourceEx.SumResource(LastSpin.AllWinnings(), "Fire") },
                { "Water", ResourceEx.SumResource(LastSpin.AllWinnings(), "Water") },
            };
            StatsManager.Instance.LogEvent("HighRollerResourceCollect", eventData);
        }

        // Randomly choose indexes for the reels that we'll turn into resource grant reels
        List<int> ReelsWithResourceGrants = new List<int>();
        // Starts with every reel index so each grant can draw a different reel.
        List<int> UnusedReels = new List<int>();
        for (int i = 0; i < SlotMachine.Config.ReelCount; i++)
        {
            UnusedReels.Add(i);
        }

        System.Random r = new System.Random();
        // Each grant picks a random reel from those not yet used and removes it, so no reel
        // receives two grants; with 5 reels and 2 grants, two distinct reels are chosen.
        for (int i = 0; i < ResourceGrants.Count; i++)
        {
            int chosenIndex = UnusedReels[r.Next(UnusedReels.Count)];
            ReelsWithResourceGrants.Add(chosenIndex);
            UnusedReels.Remove(chosenIndex);
        }

        // Create an layout for the resource grants that matches the reel layout size
        List<List<Resource>> finalSymbols = new List<List<Resource>>();
        for (int i = 0; i < SlotMachine.Config.ReelCount; i++)
        {
            // One null slot per layout position of the reel; only the slots chosen below get a
            // resource, and the view reads the rest as empty.
            List<Resource> list = new List<Resource>();
            foreach (WeightedSymbol symbol in SlotMachine.Config.Layout[i])
            {
                list.Add(null);
            }
            finalSymbols.Add(list);
        }

        // Replace a symbol on each selected reel with a resource grant symbol.
        // Chanced to roll extra visible symbols to make the transition to the resource grant images look less
        // suspicious.
        for (int i = 0; i < ReelsWithResourceGrants.Count; i++)
        {
            int chosenReelIndex = ReelsWithResourceGrants[i];

            // The symbol lands on one of the visible rows counted from the reel's final position,
            // wrapping around the strip: final position 18, 3 visible symbols and a strip of 20
            // give slot 18, 19 or 0.
            int startVisibleSymbolOffset = (LastSpin.Result.FinalPositions[chosenReelIndex] + r.Next(SlotMachine.Config.VisibleSymbolsPerReel)) % SlotMachine.Config.Layout[chosenReelIndex].Count;
            finalSymbols[chosenReelIndex][startVisibleSymbolOffset] = ResourceGrantResources[i];
        }

        View.SetResourceGrantSymbols(finalSymbols);
        View.UpdateTeaseSwapSymbols();
        // Only machines with a sticky pattern refresh their melting sticky symbols, and only when
        // at least one such buff is active.
        if (!string.IsNullOrEmpty(SlotMachine.Config.StickyPattern))
        {
            List<StickySymbolBuff> meltingStickies = new List<StickySymbolBuff>();

            List<Buff> buffs = User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource);
            foreach (var buff in buffs)
            {
                if (buff is MeltingStickySymbolBuff)
                {
                    meltingStickies.Add(buff as StickySymbolBuff);
                }
            }

            if (meltingStickies.Count > 0)
            {
                View.DisplayAnimation(
                    new UpdateStickySymbolsAnimation
                    {
                        Stickies = meltingStickies
                    }
                );
            }

        }

        // Every spin raises the spin count; bet totals, challenge and piggy bank progress below
        // only move for spins outside auto-spin.
        User.Stats.SpinCount++;
        if (!(this.StateMachine is AutoSpinSlotsStateMachine))
        {
            User.Stats.BetCount++;
            User.Stats.SumBets += User.BetAmount;
            ChallengeManager.Instance.OnBet(User.BetAmount);
            PiggyBankManager.Instance.OnBet(User.BetAmount);
            if (UserManager.Instance.GetExperiment("Purchase_Protection") > 0)
            {
                PlatformConstants.PurchaseManager.PurchaseProtectedSpin();
            }

            GameLogic.UI.CurrentSlotMachineUI.SpinBetDoober(5);
            // The first-spin-click events are sent once per session, because the flag is set
            // before they are logged.
            if (!User.Stats.HasSpunOnceThisSession)
            {
                User.Stats.HasSpunOnceThisSession = true;
                StatsManager.Instance.LogEvent(
                    "firstSpinClick",
                    new Dictionary<string, object>
                {
                    { "playerLevel", User.Level.LevelNum.ToString() },
                    { "machine", SlotMachine.Config.Name },
                    { "betSize", User.BetAmount.ToString() },
                    { "isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1 }
                },
                    false,
                    0,
                    true
                );

                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
                {
                    PivStatManager.Instance.LogEvent(
                        "gameplay",
                        "first_spin_click",
                        new Dictionary<string, object>()
                        {
                            { "domain", SlotMachine.Config.Name },
                            { "value1", User.BetAmount },
                            { "value5", User.Credits },
                        }
                    );
                }

                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && !UserManager.Instance.User.HasFlag("Ftue_Has_Ended"))
                {
                    PivStatManager.Instance.LogEvent(
                        "gameplay",
                        "ftue",
                        new Dictionary<string, object>()
                        {
                            { "domain", "firstSpinClick" },
                        }
                    );
                }


            }
        }

        // The experience bar is set from the value before the spin plus this spin's experience, so
        // repeated spins do not add it twice.
        GameLogic.UI.CurrentSlotMachineUI.UpdateExp(prevExp + LastSpin.Result.SpinExp, false, SlotMachine.Config.DisableExpDoobers ? 0 : 1);
        if (GameLogic.CurrentSlotMachine.Config.GrantMachineXP)
            GameLogic.UI.CurrentSlotMachineUI.UpdateMachineExp(View.GetMachineXP(), false);

        // During auto-spin the button and notice show the free spins left; otherwise the notice
        // shows the payline count and the win display is reset.
        if (this.StateMachine is AutoSpinSlotsStateMachine)
        {
            GameLogic.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", User.GetResource("FreeSpin").Count.ToString());
            GameLogic.UI.UpdateNotif(Convert.ToInt32(User.GetResource("FreeSpin").Count) + " Free Spin(s) Left!");
        }
        else
        {
            GameLogic.UI.UpdateNotif("Playing " + SlotMachine.Config.Paylines.Count + " lines - Good Luck!");
            if (GameLogic.UI.CurrentSlotMachineUI.GetType() == "Classic")
            {
                if (!UserManager.Instance.User.BuffManager.HasActiveMeltingWild(SlotMachine.Config.Name, SlotMachine.Config.BetResource))
                {
                    GameLogic.UI.CurrentSlotMachineUI.FlashWin();
                }
            }
            else
            {
                GameLogic.UI.CurrentSlotMachineUI.UpdateWin(0, false);
            }

            // Users with no mail free spins see the reduced credit total worked out at the start;
            // otherwise the bet is shown as free.
            if (UserManager.Instance.User.GetResource("mailFreespins").Count <= 0)
            { 
                GameLogic.UI.CurrentSlotMachineUI.UpdateCredits(expectedCredits, true);
            }
            else
            {
                GameLogic.UI.CurrentSlotMachineUI.UpdateBetString("FREE");
            }
        }

        // Experience doobers are only shown when the spin earned experience and the machine has
        // not turned them off.
        if (LastSpin.Result.SpinExp > 0 && !SlotMachine.Config.DisableExpDoobers)
        {
            int doobers = View.GetNumberOfDoobers(LastSpin.Result.SpinExp, LastSpin.BetAmount);
            GameLogic.UI.CurrentSlotMachineUI.SpinExp(doobers);
        }

        // The hype decision is made from the finished result; TimerComplete reads it when the
        // first-stop timer fires.
        HypeMoment = HypeManager.CreateHypeForSpinResults(LastSpin.Result, SlotMachine);
        List<string> StatResultsString = new List<string>();
        if (null != HypeMoment)
        {
            StatResultsString.Add("Hype");
        }
        // The spin is tagged as anticipation when the result holds any anticipation symbols or
        // super symbols.
        if (LastSpin.Result.AnticipationResults.Symbols.Count != 0 || LastSpin.Result.AnticipationResults.SuperSymbols.Count != 0)
        {
            StatResultsString.Add("Anticipation");
        }
        // The first spin seen with free spins sets InFreeSpin; later spins with free spins keep
        // it, and a spin with none clears it.
        if (User.GetResource("FreeSpin").Count > 0 && !InFreeSpin)
        {
            StatResultsString.Add("FreeSpinAwarded");
            InFreeSpin = true;
        }
        else if (User.GetResource("FreeSpin").Count > 0 && InFreeSpin)
        {
            StatResultsString.Add("FreeSpin");
        }
        else if(User.GetResource("FreeSpin").Count <= 0)
        {
            InFreeSpin = false;
        }

        if(User.GetResource("Bonus").Count > 0)
        {
            StatResultsString.Add("Bonus");
        }

        // Tags are joined with single spaces and no trailing space, e.g. Hype and Bonus give "Hype
        // Bonus".
        string statSpinResult = string.Empty;
        int tempResultCount = StatResultsString.Count;
        int resultCounter = 0;
        foreach(string resultName in StatResultsString)
        {
            statSpinResult += resultName;
            if(resultCounter < tempResultCount - 1)
            {
                statSpinResult += " ";
            }
            resultCounter += 1;
        }

        double winAmount = ResourceEx.SumResource(LastSpin.AllWinnings(), "Credits");
        // Credits won divided by the current bet, e.g. 750 won on a bet of 50 gives 15.
        double winAmountToBetRatio = winAmount / User.BetAmount;
        string bonusName = string.Empty;

        DateTime epochTime = new DateTime(1970,1,1, 8,0,0, DateTimeKind.Utc);  // Changed to 1/1/1970 @ 8:00 AM UTC (4:00 AM EDT)
        // Seconds elapsed since the reference time above, rounded to the nearest whole second.
        double epoch = Math.Round((DateTime.UtcNow - epochTime).TotalSeconds);

        StatsManager.Instance.AppendSpinStatsData(User.Stats.SpinCount, User.GetResource(SlotMachine.Config.Name+"_SpinCount").Count, winAmountToBetRatio, statSpinResult, SlotMachine.Config.Name, bonusName, epoch, User.BetAmount);

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            // Free spins are logged either as a single event or appended to a batch, depending on
            // the SpinBatching experiment; paid spins follow the same choice below.
            if (isFreeSpin || InFreeSpin)
            {
                if (UserManager.Instance.GetExperiment("SpinBatching") == 0)
                {
                    PivStatManager.Instance.LogEvent(
                        "gameplay",
                        "free_spin",
                        new Dictionary<string, object>()
                        {
                            { "domain", SlotMachine.Config.Name },
                            { "value1", User.BetAmount },
                            { "value3", winAmountToBetRatio },
                            { "value5", User.Credits },
                        }
                    );
                }
                else
                {
                   PivStatManager.Instance.AppendFreeSpinStatsData(winAmountToBetRatio, SlotMachine.Config.Name, User.BetAmount, User.Credits);
                }

            }
            else if (UserManager.Instance.GetExperiment("SpinBatching") == 0)
            {
                string kingdom = string.Empty;

                // The feature name is sent as the kingdom when one exists for the machine;
                // otherwise kingdom stays empty.
                if (!string.IsNullOrEmpty(PivStatManager.Instance.GetFeatureName(SlotMachine.Config.Name)))
                {
                    kingdom = PivStatManager.Instance.GetFeatureName(SlotMachine.Config.Name);
                }

                PivStatManager.Instance.LogEvent(
                    "gameplay",
                    "spin",
                    new Dictionary<string, object>()
                    {
                        { "domain", SlotMachine.Config.Name },
                        { "kingdom", kingdom }, 
                        { "value1", User.BetAmount },
                        { "value3", winAmountToBetRatio },
                        { "value5", User.Credits },
                    }
                );
            }
            else
            {
                PivStatManager.Instance.AppendSpinStatsData(winAmountToBetRatio, SlotMachine.Config.Name, User.BetAmount, User.Credits);
            }

        }

        // A win event is only logged when the spin paid credits.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && winAmount > 0)
        {
            string kingdom = "base machine";
            // The config is cast to MachineConfig here, so this branch needs the machine's config
            // to be of that type.
            if (((MachineConfig)SlotMachine.Config).MachineCategory == MachineConfig.MACHINE_TYPE_BONUS)
            {
                kingdom = "bonus machine";
            }

            string phylum = string.Empty;
            int replayCount = (int)LastSpin.Result.ReplayCount;
            double betAdjustedWinAmount = winAmount;

            if (replayCount > 0)
            {
                // Replays are folded into the win before thresholds are compared, e.g. 900 won
                // with 2 replays is judged as 300.
                betAdjustedWinAmount = (winAmount / (replayCount + 1));
            }


            // Free spin and bonus take priority over the size tiers, which are only checked when
            // neither applies.
            if (isFreeSpin || InFreeSpin)
            {
                phylum = "freespin";
            }
            else if (User.GetResource("Bonus").Count > 0)
            {
                phylum = "bonus";
            }
            else if (SlotMachine.Config.BigWinThreshold > 0 && betAdjustedWinAmount > LastSpin.BetAmount * SlotMachine.Config.BigWinThreshold)
            {
                phylum = "big win";

                // The tiers are tested in rising order and each passing test overwrites the last:
                // bet 100 with thresholds 10, 25 and 50 and an adjusted win of 3000 passes all
                // three and logs "epic win".
                if (SlotMachine.Config.MegaWinThreshold > 0 && betAdjustedWinAmount > LastSpin.BetAmount * SlotMachine.Config.MegaWinThreshold)
                {
                    phylum = "mega win";
                }
                if (SlotMachine.Config.UltraWinThreshold > 0 && betAdjustedWinAmount > LastSpin.BetAmount * SlotMachine.Config.UltraWinThreshold)
                {
                    phylum = "epic win";
                }
            }

            PivStatManager.Instance.LogEvent(
                    "gameplay",
                    "win",
                    new Dictionary<string, object>()
                    {
                        { "domain", SlotMachine.Config.Name },
                        { "kingdom", kingdom },
                        { "phylum", phylum },
                        { "value1", winAmount },
                        { "value5", User.Credits },
                    }
                );
        }
        
    }

    public override void ExitState()
    {
        View.OnSpin -= UIBridge_Spin;
        View.OnReelTouched -= UIBridge_ReelTouched;
        base.ExitState();
    }

    /// <summary>
    /// Chooses stop positions for a forced FTUE win and writes them into
    /// GameLogic.UI.ReelStopSymbols, which EnterState then uses as the final positions; reels it
    /// cannot match keep their earlier values.
    /// </summary>
    private void FindWinningReel()
    {
        // Find an eligible payout.
        List<string[]> eligiblePayouts = new List<string[]>();
        List<int> multipliers = new List<int>();

        if (SlotMachine is Engine.SingleLineSlotMachine)
        {
            List<string> eligibleSingleLinePayouts = new List<string>();
            var payouts = (SlotMachine as Engine.SingleLineSlotMachine).Buckets;
            foreach (var p in payouts)
            {
                if (p.Payout != null)
                {
                    // Single-line machines only accept payouts whose amount is at least 1 and
                    // whose win at the current bet stays within the FTUE cap.
                    if (User.BetAmount * p.Payout.Payout.Amount <= ConfigManager.Instance.FtueCap && p.Payout.Payout.Amount >= 1)
                    {
                        eligibleSingleLinePayouts.Add(p.Payout.Payout.ToString());
                    }
                }
                
            }

            var payoutIndex = UnityEngine.Random.Range(0, eligibleSingleLinePayouts.Count - 1);
            // Only the first reel's stop is set on single-line machines, and the method returns
            // without the multi-line search.
            GameLogic.UI.ReelStopSymbols[0] = payoutIndex;

            return;
        }

        // Each configured payout is scaled to the current bet and kept only if its value is
        // positive and within the FTUE cap, along with its matching symbol names and its count.
        for (int i = 0; i < GameLogic.UI.CurrentSlotMachineUI.SlotConfig.Payouts.Count; i++)
        {
            
            double expectedPayout = 0;
            expectedPayout = Engine.Payout.CalculatedScaledPayout(GameLogic.UI.CurrentSlotMachineUI.SlotConfig.Payouts[i].Amount, User.BetAmount, User, User.BetMultiplier, false);

            if (expectedPayout <= ConfigManager.Instance.FtueCap && expectedPayout > 0)
            {
                eligiblePayouts.Add(GameLogic.UI.CurrentSlotMachineUI.SlotConfig.Payouts[i].GetMatchingSymbols().Select(s => s.Name).ToArray());
                multipliers.Add((int)GameLogic.UI.CurrentSlotMachineUI.SlotConfig.Payouts[i].Count);
            }
        }

        // SET UP PRESET SPIN VALUES
        if (!eligiblePayouts.Any(p => p.Length == 1 || p.Length == GameLogic.UI.CurrentSlotMachineUI.SlotConfig.ReelCount))
        {
            return;
        }
        // The check above guarantees that at least one eligible payout names one symbol or one per
        // reel, so the retry loop below ends.
        int payoutIndex2 = UnityEngine.Random.Range(0, eligiblePayouts.Count);
        string[] layout = eligiblePayouts[payoutIndex2];


        //this stops us from getting 4 wilds, our game uses 2 
        while (!(layout.Length == 1 | layout.Length == GameLogic.UI.CurrentSlotMachineUI.SlotConfig.ReelCount))
        {
            payoutIndex2 = UnityEngine.Random.Range(0, eligiblePayouts.Count);
            layout = eligiblePayouts[payoutIndex2];
        }

        // The payout's count decides how far the symbols spread across the reels in the loop
        // below.
        int multiplier = multipliers[payoutIndex2];
        for (int i = 0; i < GameLogic.UI.CurrentSlotMachineUI.SlotConfig.ReelCount; i++)
        {

            for (int j = 0; j < GameLogic.UI.ReelLayouts[i].Count; j++)
            {
                // When the count exceeds the number of symbol names, reels past the named ones
                // repeat the first name, so a one-symbol payout with count 3 on 5 reels puts that
                // symbol on all 5 reels.
                if (multiplier > layout.Length)
                {
                    if (i < layout.Length)
                    {
                        if (layout[i] == GameLogic.UI.ReelLayouts[i][j])
                        {
                            // The first strip position showing the wanted symbol becomes that
                            // reel's stop, and the search moves on to the next reel.
                            GameLogic.UI.ReelStopSymbols[i] = j;
                            break;
                        }
                    }
                    else
                    {
                        if (layout[0] == GameLogic.UI.ReelLayouts[i][j])
                        {
                            GameLogic.UI.ReelStopSymbols[i] = j;
                            break;
                        }
                    }
                }
                else
                {
                    // When the count does not exceed the names, only reels that have a name are
                    // set; the rest keep their earlier stop values.
                    if (i < layout.Length)
                    {
                        if (layout[i] == GameLogic.UI.ReelLayouts[i][j])
                        {
                            GameLogic.UI.ReelStopSymbols[i] = j;
                            break;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Fired by the timer set in EnterState once the pre-stop delay has elapsed.
    /// </summary>
    public void TimerComplete()
    {
        // The timer can fire after this state has already been left, for example after the player
        // stopped the reels; this guard keeps it from transitioning a second time.
        if (!Active) return;

        if (null != HypeMoment)
        {
            StateMachine.TransitionTo(new HypeReelsGameState(HypeMoment));
        }
        else
        {
            StateMachine.TransitionTo(new StopSpinningGameState());
        }
    }

    #region UI Bridge Events
    void UIBridge_ReelTouched(object sender, ReelTouchedEventArgs e)
    {
        // Touching a reel stops just that reel, and only when the StopIndividualReels experiment
        // is on.
        if (UserManager.Instance.GetExperiment("StopIndividualReels") == 1)
        {
            StateMachine.TransitionTo(new StopSpinningGameState(new List<int> { e.ReelIndex }));
        }
    }

    /// <summary>
    /// Pressing spin again while reels turn stops every reel at once; the extra true argument is
    /// passed on to StopSpinningGameState.
    /// </summary>
    void UIBridge_Spin(object sender, EventArgs e)
    {
        List<int> reels = new List<int>();

        for (int i = 0; i < SlotMachine.Config.ReelCount; i++)
        {
            reels.Add(i);
        }

        StateMachine.TransitionTo(new StopSpinningGameState(reels, true));
    }
    #endregion Bridge Events
}
