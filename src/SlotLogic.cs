/*
 * Runs one game's spins. The constructor builds a primary machine from the slot config and a
 * secondary machine for each config that maps to one, shares the primary's
 * BreakingChainsSlotFeature with those secondaries, resets bonuses and selects the default bet.
 * Spin builds SpinOptions from the root, jackpot events, forced first-time wins, symbol levels,
 * RTP modifiers and bonus events, seeds the PRNG through PrespinSetup, spins CurrentMachine and
 * logs stats. It then stores the PRNG's last value through PostSpinSetup and lets
 * DecideCurrentMachine move play to a secondary machine or back. Seeds persist as user resources
 * keyed by machine name, and a nonzero static SeedOverwrite takes precedence over every other seed
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Engine.Config;
using UnityEngine;

/// <summary>
/// Wrapper for Engine.SlotMachine that handles logic related to bets/bonuses, creating
/// the initial Engine.SlotMachine, and preparing the spin options for the spin.
/// </summary>
public class SlotLogic {

    /// <summary>
    /// User-resource key for the overwrite seed chain. PostSpinSetup writes the PRNG's last value
    /// back under it, so consecutive overwritten spins continue one LCG sequence rather than
    /// restarting from the same seed.
    /// </summary>
    private const string OVERWRITE_SEED_KEY = "LastSeed_Overwrite";
    /// <summary>
    /// Static, so it applies to every SlotLogic instance. Zero means no overwrite. Any nonzero
    /// value sends both PrespinSetup and PostSpinSetup down the overwrite path before any other
    /// seed source is considered.
    /// </summary>
    public static double SeedOverwrite = 0;

    public SlotLogic(SimpleMachineRoot root, SlotConfig config, List<MachineConfig> secondaryConfigs) {
        Root = root;
        Config = config;
        // PrimaryMachine is still null while this call runs, and that is the condition under which
        // CreateMachineForConfig attaches BreakingChains params. Secondary machines created
        // afterwards get no params of their own.
        PrimaryMachine = CreateMachineForConfig(config);
        SecondaryMachines = new List<ISlotMachine>();
        User = UserManager.Instance.User;

        // Persist the state of certain features at the game level by sharing them between all machines
        List<ISlotFeature> persistentFeatures = new List<ISlotFeature>{PrimaryMachine.GetFeature<BreakingChainsSlotFeature>()};

        // Setup any secondary machines
        if (secondaryConfigs != null) {
            // Secondary machines are appended in config order. GetValidMachine later scans this
            // list in the same order and takes the first match. A config that
            // CreateMachineForConfig cannot map yields null and is skipped.
            foreach (var c in secondaryConfigs) {
                var machine = CreateMachineForConfig(c);
                if (machine != null) {
                    SecondaryMachines.Add(machine);
                    // Wire in the persistent features. This is done here rather than in CreateMachineForConfig so that we
                    // can preserve any existing values from saved data for PRNG, etc..
                    foreach (var f in persistentFeatures) {
                        // Skips the shared entry when the primary machine has no
                        // BreakingChainsSlotFeature, so null is never added to a secondary
                        // machine's features.
                        if (f != null) {
                            machine.AddFeature(f);
                        }
                    }
                }
            }
        }

        // Bonuses are reset for the primary and all secondary configs, and the user is saved,
        // before any bet is chosen.
        UserManager.Instance.ResetBonuses(config, secondaryConfigs);
        UserManager.Instance.Save(true);
        
        // Play starts on the primary machine, so GetBetCostAmount charges the full bet plus ante
        // until a spin moves play elsewhere.
        CurrentMachine = PrimaryMachine;

        // With direction 0, AdjustBet picks the highest valid bet whose BetPlusAnteAmount does not
        // exceed the level's default bet. newLevel false routes the notification to
        // OnBetChangedAutomatically, which is skipped while no handler is assigned.
        AdjustBet(0, UserManager.Instance.GetDefaultBet(Config), false, false);
    }

    public SimpleMachineRoot Root { get; private set; }

    public SlotConfig Config { get; private set; }
    public ISlotMachine PrimaryMachine { get; private set; }
    public List<ISlotMachine> SecondaryMachines { get; private set; }
    /// <summary>
    /// The machine that Spin runs. DecideCurrentMachine replaces it after every spin.
    /// </summary>
    public ISlotMachine CurrentMachine { get; set; }
    /// <summary>
    /// Called with the current bet, the bet plus ante, whether the bet can go down and whether it
    /// can go up, in that order, as AdjustBet passes them.
    /// </summary>
    public Action<double, double, bool, bool> OnBetChange { get; set; }
    public Action<double, double, bool, bool> OnBetChangedAutomatically { get; set; }

    private User User { get; set; }

    /// <summary>
    /// Copied into SpinOptions.FreeSpin on each Spin call.
    /// </summary>
    public bool FreeSpin;
    
    /// <summary>
    /// Truncated ratio of the user's bet to the first bet listed for the level. For example, a bet
    /// of 500 against a first bet of 100 gives 5, and 250 gives 2. A null bet list gives 1.
    /// </summary>
    public static int GetBetScale(SlotConfig config) {
        var bets = Util.GetBets(UserManager.Instance.User.Level.LevelNum, config);
        return bets != null ? (int)(UserManager.Instance.User.BetAmount / bets.First().BetAmount) : 1;
    }

    /// <summary>
    /// Returns null unless a jackpot event is registered for the primary machine's name with
    /// positive min and max jackpot amounts.
    /// </summary>
    ProgressiveJackpotEventSpinOption AddJackpotSpinOptions() {
        ProgressiveJackpotEventSpinOption pjOption = null;

        JackpotMachine jackpotEvent = GameEventManager.Instance.GetFirstJackpotFeatureModifierByMachine(PrimaryMachine.Config.Name);
        if (jackpotEvent != null && jackpotEvent.MinJackpotAmount > 0 && jackpotEvent.MaxJackpotAmount > 0) {

            pjOption = new ProgressiveJackpotEventSpinOption();
            pjOption.ProgressiveJackpotEventWinChance = jackpotEvent.JackpotChance;
            
            // Example: MinBets {200, 100, 400}, a bet of 350 and a scaled event gives a minBet of
            // 100 and a multiplier of 3. An unscaled event, or a bet below the smallest min bet,
            // leaves the multiplier at 1.
            int multiplier = 1;
            if (jackpotEvent.MinBets != null) {
                // Reads the smallest min bet without reordering the event's list, so MinBets[i]
                // below still lines up with Machines[i] by position.
                var minBet = jackpotEvent.MinBets.Min();
                if (UserManager.Instance.User.BetAmount >= minBet && jackpotEvent.IsScaled) {
                    multiplier = (int)(UserManager.Instance.User.BetAmount / minBet); 
                }
            }
            pjOption.ProgressiveJackpotEventScale = multiplier;
        
            // If the machine name is listed more than once, the last matching index sets the min
            // bet. If it is not listed, ProgressiveJackpotEventMachineMinBet is never assigned.
            for (int i=0; i<jackpotEvent.Machines.Count; i++) {
                if (jackpotEvent.Machines[i] == PrimaryMachine.Config.Name) {
                    pjOption.ProgressiveJackpotEventMachineMinBet = jackpotEvent.MinBets[i];
                }
            }
        }
        
        return pjOption;
    }
    
    /// <summary>
    /// The order of steps matters. PrespinSetup seeds the PRNG before the engine spin.
    /// PostSpinSetup runs after the spin, so the PRNG's last value includes this spin's draws.
    /// DecideCurrentMachine runs last, so the stats and the isPrimaryMachine flag describe the
    /// machine that actually spun.
    /// </summary>
    public FeatureActionResult Spin() {
        User user = UserManager.Instance.User;
        // The bet and ante are read once here. The same pre-spin bet feeds the engine spin and the
        // later machine choice in DecideCurrentMachine.
        double betAmount = user.BetAmount;
        double anteAmount = user.AnteAmount;

        var spinOptions = new SpinOptions {
            ProgressiveJackpotEnabled = Root.IsProgressive,
            CFStateContainer = Root.CFStateContainer,
            PJEventSpinOption = AddJackpotSpinOptions()
        };

        // ftue force win
        if (UserManager.Instance.GetExperiment("FtueForceWin") == 1) {
            // Whole days since install, rounded down. A missing install date counts as day 0, and
            // 2.7 days gives 2.
            int currentBlindspinCampaign = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);

            Engine.Config.MachineBet defaultMachineBet = ConfigManager.Instance.MachineBets.Find(m => m.Names.Contains("Default"));

            if (defaultMachineBet == null) {
                Debug.LogError("default machine bets are not set for this game in config.txt");
            }

            // The first bet of the config entry whose names include "Default" is the affordability
            // threshold used in the second half of the condition below.
            double defaultMachineBetAmount = defaultMachineBet.Bets[0].BetAmount;

            // blind spins are until the player reaches the ftue credits, level or day limit
            // OR they don't have enough to buy the next bet and are not over the ftue level
            if (((User.Credits <= ConfigManager.Instance.MinFtueCredits && User.Level.LevelNum <= ConfigManager.Instance.FtueUserLevel) && (currentBlindspinCampaign <= ConfigManager.Instance.FtueDays)) ||
                ((User.Credits - betAmount) < defaultMachineBetAmount && User.Level.LevelNum <= ConfigManager.Instance.FtueUserLevel)) {
                // FindWinningReel writes Root.UI.ReelStopSymbols, which then becomes the engine's
                // final-position override. Example with FtueUserLevel 5, level 3, credits 900, bet
                // 200 and a default bet of 1000: 900 − 200 = 700 is below 1000, so the win is
                // forced regardless of the day count.
                FindWinningReel();
                spinOptions.FinalPositionsOverride = Root.UI.ReelStopSymbols;
            }
        }
        
        // Seeding happens before the symbol-level states and the RTP check, because the RTP check
        // reads the UsingFTUESeed flag that PrespinSetup sets.
        SlotLogic.PrespinSetup(Root.Logic.Config, spinOptions);

        // For each symbol with a level table, the user's per-machine resource (Config.Name +
        // symbol name) selects the scatter value. The index is clamped to the last entry: with a
        // table of 4 values and a count of 7, index 3 is used.
        if (Config.SymbolLevels != null && Config.SymbolLevels.Count > 0) {
            foreach (var symbol in Config.Symbols) {
                if (!string.IsNullOrEmpty(symbol.Name) && Config.SymbolLevels.ContainsKey(symbol.Name)) {
                    var resource = Config.SymbolLevels[symbol.Name];
                    double count = UserManager.Instance.User.GetResource(Config.Name + symbol.Name).Count;
                    if (count >= resource.Count) {
                        count = resource.Count - 1;
                    }
                    // Adds one DynamicScatterCFState per levelled symbol through the options'
                    // CFStateContainer, which came from Root.CFStateContainer.
                    spinOptions.CFStateContainer.AddState(new DynamicScatterCFState() {
                        ScatterValue = resource[(int) count],
                        Symbol = symbol.Name
                    });
                }
            }
        }

        spinOptions.FreeSpin = FreeSpin;

        // The RTP modifier is skipped during free spins and when PrespinSetup chose an FTUE seed.
        if (!IsInFreeSpin() && !spinOptions.UsingFTUESeed) {
            spinOptions.SetRTPModifier(User, MachineModifierManager.Instance.GetRTPModifier(Config.Name));
        }

        spinOptions.AnteBet = anteAmount;

        // True only for configs that are neither free-spin nor bonus category. Combined with the
        // primary-machine check, it decides whether the bonus event lookup may return a feature to
        // draw.
        var exceptionMachineTypes = Config.MachineCategory != MachineConfig.MACHINE_TYPE_FREE_SPIN &&
                                    Config.MachineCategory != MachineConfig.MACHINE_TYPE_BONUS;
        // Feature modifiers
        // Only the primary machine's spins draw the feature, as only there the view plays it (IsPrimaryMachine).
        BaseBonusFeatureModifier activeBonusEvent = GameEventManager.Instance.GetActiveBonusMachineEvent(Config.Name, exceptionMachineTypes && CurrentMachine == PrimaryMachine);
        if (activeBonusEvent != null) {
            // The list is created only when missing, so features already on the options are kept.
            spinOptions.ActiveBasicFeatures = spinOptions.ActiveBasicFeatures ?? new List<BasicBonusFeature>();
            spinOptions.ActiveBasicFeatures.Add(activeBonusEvent.Feature);
        }

        // CurrentMachine may be a secondary machine here, while Config and every stat key below
        // refer to this logic's primary SlotConfig.
        Spin spinResult = CurrentMachine.Spin(betAmount, user, spinOptions);
        // LogSpinStat updates spin counters and per-machine resources before TrackWinStat reads
        // them, for example the per-machine _SpinCount.
        LogSpinStat(spinResult);
        TrackWinStat(spinResult);

        bool updatedMastery = false;
        MachineMasteryLevel newMasteryLevel = null;

        // Mastery is evaluated only when the experiment value is positive and the engine returned
        // a spin.
        if (UserManager.Instance.GetExperiment("MachineMastery") > 0 && spinResult != null) {
            updatedMastery = UserManager.Instance.WinUpdatesBiggestWinForMachineMastery(Config.Name, spinResult.GetCreditsAwarded());
            newMasteryLevel = UserManager.Instance.GetMasteryLevelForMachine(Config.Name);
        }

        // Stores the PRNG's final value under the key that PrespinSetup's branch implies:
        // overwrite, buyer seed or last machine seed.
        PostSpinSetup(Root.Logic.Config, spinOptions);
        
        // For BreakChains, swap to bonus machine if necessary
        ISlotMachine lastMachine = CurrentMachine;

        // Captured before DecideCurrentMachine changes CurrentMachine, so it describes the machine
        // that produced this spin.
        bool isPrimaryMachine = CurrentMachine == PrimaryMachine;
        // Returns null when play stays on the same machine, so ChangedMachine is null unless a
        // switch happened.
        ISlotMachine nextMachine = DecideCurrentMachine(betAmount);

        // Because nextMachine is null when nothing changes, ReturningToPrimary fires only on the
        // spin that moves play back from a secondary machine.
        if (nextMachine == PrimaryMachine) {
            Root.ReturningToPrimary();
        }

        if (updatedMastery) {
            StatsManager.Instance.LogEvent("MachineMastery", new Dictionary<string, object> {
                {"Source", Config.Name},
                {"Tier", newMasteryLevel.Name},
                {"Level", newMasteryLevel.Level.ToString()},
            });
        }

        return new FeatureActionResult() {
            Spin = spinResult,
            ChangedMachine = nextMachine,
            PreviousMachine = lastMachine,
            IsPrimaryMachine = isPrimaryMachine,
            UpdatedMastery = updatedMastery,
            NewMasteryLevel = newMasteryLevel,
            PrimaryMachine = PrimaryMachine
        };
    }
    
    /// <summary>
    /// Writes reel stops into Root.UI.ReelStopSymbols for a win whose payout at the current bet
    /// stays at or below FtueCap. Spin then uses those stops as the engine's final positions.
    /// </summary>
    void FindWinningReel() {
        List<string> paylines = new List<string>();
        List<WinningLine> wins = new List<WinningLine>();
        // Single-line case. A bucket qualifies when its bet times payout amount is within the cap;
        // for example, a bet of 100 with a cap of 5000 admits amounts up to 50.
        if (CurrentMachine is SingleLineSlotMachine) {
            foreach (var bucket in (CurrentMachine as SingleLineSlotMachine).Buckets) {                
                if (bucket.Payout != null && this.User.BetAmount * bucket.Payout.Payout.Amount <= ConfigManager.Instance.FtueCap) {
                    string s = bucket.Payout.Payout.ToString();
                    paylines.Add(bucket.Payout.Payout.ToString());
                    wins.Add((WinningLine)bucket.Payout);
                }
            }
            // Range(0, Count - 1) excludes its max, so the last qualifying payout is never chosen.
            // Its symbols are stopped on the machine's line, one a reel (a payout of fewer symbols
            // repeats its last); with none qualifying, the stops are left as they are.
            int randomNumber = UnityEngine.Random.Range(0, paylines.Count - 1);
            if (wins.Count == 0) {
                return;
            }
            List<Symbol> symbols = wins[randomNumber].Payout.GetMatchingSymbols();
            for (int i = 0; i < Root.UI.CurrentSlotMachineUI.SlotConfig.ReelCount; i++) {
                List<string> reel = Root.UI.ReelLayouts[i];
                int stop = reel.IndexOf(symbols[Math.Min(i, symbols.Count - 1)].Name);
                // Reel index of the symbol minus the payline row, wrapped into range. On a reel of
                // 20 with the symbol at index 2 and row 3, this gives (2 − 3 + 20) % 20 = 19.
                Root.UI.ReelStopSymbols[i] = (stop - wins[randomNumber].Payline.Rows[i] + reel.Count) % reel.Count;
            }
        } else {
            // Multi-line case. lines holds the symbol names of each payout whose scaled value is
            // above 0 and within FtueCap, and numAppearances holds that payout's Count at the same
            // index.
            List<string[]> lines = new List<string[]>();
            List<int> numAppearances = new List<int>();
            for (int i = 0; i < Root.UI.CurrentSlotMachineUI.SlotConfig.Payouts.Count; i++) {
                double calcPay = 0;
                calcPay = Payout.CalculatedScaledPayout(Root.UI.CurrentSlotMachineUI.SlotConfig.Payouts[i].Amount, User.BetAmount, User, (double)User.BetMultiplier, false);
                if (calcPay <= ConfigManager.Instance.FtueCap && calcPay > 0) {
                    lines.Add(Root.UI.CurrentSlotMachineUI.SlotConfig.Payouts[i].GetMatchingSymbols().Select(s => s.Name).ToArray());
                    numAppearances.Add(Root.UI.CurrentSlotMachineUI.SlotConfig.Payouts[i].Count);
                }
            }
            
            // Same exclusive upper bound as Range(0, Count - 1): the last line is not drawn, unless
            // it is the only one. With no drawable line that spans one reel or every reel, the
            // stops are left as they are.
            int drawable = lines.Count > 1 ? lines.Count - 1 : lines.Count;
            // Keeps only lines naming a single symbol or exactly one symbol per reel, since the
            // stop loop below handles only those two shapes. For example, 3 lines give drawable
            // indices 0 and 1.
            List<int> candidates = Enumerable.Range(0, drawable).Where(k => lines[k].Length == 1 || lines[k].Length == Root.UI.CurrentSlotMachineUI.SlotConfig.ReelCount).ToList();
            if (candidates.Count == 0) {
                return;
            }
            // The int overload of Range excludes its max, so every candidate can be drawn.
            int randomNumber = candidates[UnityEngine.Random.Range(0, candidates.Count)];

            string[] pickedLine = lines[randomNumber];

            // redo randomNumber if it's not payout for all 5 or all reelcount
            while(!(pickedLine.Length == 1 || pickedLine.Length == Root.UI.CurrentSlotMachineUI.SlotConfig.ReelCount)) {
                randomNumber = UnityEngine.Random.Range(0, lines.Count - 1);
                pickedLine = lines[randomNumber];
            }

            // The payout's Count is compared with the number of named symbols below to decide
            // whether the first symbol is repeated across the remaining reels.
            int n = numAppearances[randomNumber];
        
            // loop thru the reels
            for (int i = 0; i < Root.UI.CurrentSlotMachineUI.SlotConfig.ReelCount; i++) {
                // On each reel, the first row whose symbol matches becomes the stop. If no row
                // matches, that reel keeps its previous stop.
                for (int j = 0; j < Root.UI.ReelLayouts[i].Count; j++) {
                    // When the payout counts more symbols than the line names, every reel past the
                    // named ones uses the first symbol. For example, a one-symbol line with Count
                    // 3 puts that symbol's first occurrence on every reel.
                    if (n > pickedLine.Length) {
                        if (i < pickedLine.Length) {
                            if (pickedLine[i] == Root.UI.ReelLayouts[i][j]) { 
                                Root.UI.ReelStopSymbols[i] = j;
                                break;
                            }
                        } else {
                            // when reelstop symbols array is less than 5, use the first reelstop symbol to fill the rest of payline n times
                            // example: payline like left leg lights 
                            if (pickedLine[0] == Root.UI.ReelLayouts[i][j]) {  
                                Root.UI.ReelStopSymbols[i] = j;
                                break;
                            }
                        }
                    } else {
                        // Otherwise only reels covered by the line are set, and reels beyond its
                        // length keep their previous stops.
                        if (i < pickedLine.Length && pickedLine[i] == Root.UI.ReelLayouts[i][j]) {
                            Root.UI.ReelStopSymbols[i] = j;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true if the current bet can be played on the current machine.
    /// </summary>
    /// <returns></returns>
    public bool CanSpin() {
        // Spinning is allowed when a FreeMaxBetMission is active, when the current machine accepts
        // the cost, or when mail free spins remain on a config that is neither free-spin nor bonus
        // category.
        User user = UserManager.Instance.User;
        // The cost is the full bet plus ante on the primary machine and 1 on a secondary machine.
        var betCostAmount = GetBetCostAmount();

        bool freeMaxBetMissionAvailable = MissionManager.Instance.ActiveMission != null &&
                                          MissionManager.Instance.ActiveMission is FreeMaxBetMission;

        var exceptionMachineTypes = Config.MachineCategory != MachineConfig.MACHINE_TYPE_FREE_SPIN &&
                                    Config.MachineCategory != MachineConfig.MACHINE_TYPE_BONUS;
        var mailFreespinsAvailable = exceptionMachineTypes && UserManager.Instance.User.GetResource("mailFreespins").Count > 0;

        return freeMaxBetMissionAvailable || CurrentMachine.CanSpin(betCostAmount, user) || mailFreespinsAvailable;
    }

    /// <summary>
    /// For some reason, the UI will not automatically spin if the logic is in a bonus machine. This checks if the logic
    /// is using a bonus machine and the UI should automatically continue.
    /// </summary>
    /// <returns></returns>
    public bool ShouldAutoSpin() {
        return CurrentMachine != PrimaryMachine;
    }
    
    /// <summary>
    /// Uses the machine-specific bet list for the user's level and falls back to the level-wide
    /// list (null machine name) when that list is null or empty. If the fallback is also null or
    /// empty, that result is returned.
    /// </summary>
    public List<Bet> GetValidBets() {
        var bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, Config.Name);

        if (bets == null || bets.Count == 0) {
            bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, null);
        }

        return bets;
    }
    
    /// <summary>
    /// Adjusts the bet in a certain direction (-1 for lower, +1 for higher) by a single index within the betsList.
    /// </summary>
    /// <param name="direction">-1 or 1</param>
    /// <param name="changeLevel">jumps to the highest (direction 1) or lowest (-1) valid bet</param>
    /// <param name="newLevel">true for a bet button press (OnBetChange), false otherwise (OnBetChangedAutomatically)</param>
    public void AdjustBet(int direction = 0, double current = 0, bool changeLevel = false, bool newLevel = true) {
        // A current value of zero or below means the user's present bet plus ante.
        if (current <= 0) {
            current = UserManager.Instance.User.BetPlusAnteAmount;
        }

        var bets = GetValidBets();

        // Finds the last bet before the first one whose bet plus ante exceeds current. With bets
        // of 100, 200 and 500, current 300 gives index 1, current 600 gives 2, and current 50
        // gives −1, which is clamped to 0 below.
        int index = 0;
        for (int i = 0; i < bets.Count; i++) {
            if (bets[i].BetPlusAnteAmount > current) {
                index = i - 1;
                break;
            } else {
                index = i;
            }
        }

        // changeLevel jumps straight to an end of the list. Otherwise the index moves one step in
        // the given direction.
        if (changeLevel && direction == 1) {
            index = bets.Count - 1;
        } else if (changeLevel && direction == -1) {
            index = 0;
        } else {
            index = index + direction;
        }

        // Clamping keeps a step past either end on that end. For example, direction +1 from the
        // last bet stays on the last bet.
        if (index < 0) {
            index = 0;
        } else if (index >= bets.Count) {
            index = bets.Count - 1;
        }

        // These flags are computed before the FTUE cap may lower the index, so they reflect the
        // uncapped position.
        bool canIncreaseBet = (index != (bets.Count - 1));
        bool canDecreaseBet = (index != 0);

        Bet newBet = bets[index];
        double newPlusAnte = newBet.BetPlusAnteAmount;
        // −1 means no FTUE cap applies.
        int ftueBetCap = -1;

        // Ftue force winning bet cap
        if (UserManager.Instance.GetExperiment("FtueForceWin") == 1) {
            int currentBlindspinCampaign = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);
            
            // The cap is looked up by the level number as a string, and only during the first
            // FtueDays days.
            if (ConfigManager.Instance.FtueLevelCap != null && currentBlindspinCampaign <= ConfigManager.Instance.FtueDays) {
                if (ConfigManager.Instance.FtueLevelCap.ContainsKey(UserManager.Instance.User.Level.LevelNum.ToString())) {
                    if (!string.IsNullOrEmpty(ConfigManager.Instance.FtueLevelCap[UserManager.Instance.User.Level.LevelNum.ToString()].ToString())) {
                            ftueBetCap = Convert.ToInt32(ConfigManager.Instance.FtueLevelCap[UserManager.Instance.User.Level.LevelNum.ToString()]);
                    }
                }
            }

            // lessThanCap becomes the first index whose BetAmount reaches the cap, or the last
            // index if none does. With bets of 100, 200 and 500, a cap of 200 gives 1 and a cap of
            // 1000 gives 2.
            int lessThanCap = 0;
    
            if (ftueBetCap > 0) {
                for (int i = 0; i < bets.Count; i++) {
                    if (bets[i].BetAmount >= ftueBetCap) {
                        lessThanCap = i;
                        break;
                    } else {
                        lessThanCap = i;
                    }
                }
            } 

            if (ftueBetCap > 0 && index >= lessThanCap) {
                index = lessThanCap;
            }
            
            // Under this experiment, both callback amounts become the chosen bet's base BetAmount,
            // ante excluded. Outside it, the callbacks receive the incoming current value together
            // with the new bet's BetPlusAnteAmount.
            newBet = bets[index];
            current = newBet.BetAmount;
            newPlusAnte = current;
        }

        // The user's bet and ante are stored whether or not any callback is assigned.
        UserManager.Instance.SetBet(newBet.BetAmount, newBet.AnteAmount);

        // true reports a bet button press through OnBetChange; false reports an automatic change
        // through OnBetChangedAutomatically.
        if (newLevel) {
            if (OnBetChange != null) {
                OnBetChange(current, newPlusAnte, canDecreaseBet, canIncreaseBet);
            }
        } else {
            if (OnBetChangedAutomatically != null) {
                OnBetChangedAutomatically(current, newPlusAnte, canDecreaseBet, canIncreaseBet);
            }
        }
    }
    
    public Bet GetMaxBet() {
        var bets = GetValidBets();
        // Takes the last entry of the valid bet list as the maximum.
        return bets.Last();
    }

    /// <summary>
    /// Returns true if the current machine is a free spin machine.
    /// </summary>
    /// <returns></returns>
    public bool IsInFreeSpin() {
        // Counts as free spin when either the machine's identifier or its config category is the
        // free-spin type.
        return CurrentMachine != null &&
               CurrentMachine.Config != null &&
               (CurrentMachine.GetMachineIdentifier() == MachineConfig.MACHINE_TYPE_FREE_SPIN ||
                CurrentMachine.Config.MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN);
    }
    
    /// <summary>
    /// Returns the amount of credits that this bet will cost at the current time and on the current machine.
    /// </summary>
    /// <returns></returns>
    private double GetBetCostAmount() {
        var betCostAmount = UserManager.Instance.User.BetPlusAnteAmount;

        // On any secondary machine, the cost passed to CanSpin is 1, the same amount
        // GetValidMachine checks.
        if (CurrentMachine != PrimaryMachine) {
            betCostAmount = 1;
        }

        return betCostAmount;
    }
    
    /// <summary>
    /// Changes the current machine to the highest Machine that the user can play. This can be any progressive or non-progressive machine. 
    /// This should only be called following a spin, because if the user switches away from a bonus round manually, they lose it.
    /// </summary>
    /// <returns>The new machine if changed, or null if no change occurred.</returns>
    public ISlotMachine DecideCurrentMachine(double bet) {
        // Returns the new machine only when it differs from the previous one, and null otherwise.
        ISlotMachine lastMachine = CurrentMachine;
        var bestMachine = GetValidMachine(bet);
        CurrentMachine = bestMachine;

        return lastMachine == CurrentMachine ? null : CurrentMachine;
    }

    public ISlotMachine GetValidMachine(double bet) {
        var user = UserManager.Instance.User;
        // Starts from the current machine, so when no secondary machine matches, play stays where
        // it is unless the check at the end sends it back to the primary.
        ISlotMachine bestMachine = CurrentMachine;

        // Find prog config for the primary machine, which will modify the min bet for the whole game set
        bool gameProg = GameLogic.IsMachineProgressive(PrimaryMachine.Config.Name);
        ProgressiveJackpotConfig progConfig = GameConfig.Instance.GetProgressiveConfigForMachine(Config.Name);

        // run through all the machines
        foreach (var machineToCheck in SecondaryMachines) {
            // Only secondary machines that accept a cost of 1 are considered. If the game is
            // progressive and the bet reaches the progressive MinBet, the first one whose view is
            // progressive wins. Otherwise the first one whose view is not progressive wins. A
            // machine with no view is passed over.
            if (machineToCheck.CanSpin(1, user)) {
                //set the progresive machine only if the bet is at a max level
                if (gameProg && bet >= progConfig.MinBet) {

                    //make sure that this is a progressive theme, and not a themed feature
                    SimpleMachineFeature smf = this.Root.GetMachineViewForMachine(machineToCheck);

                    if (smf != null && smf.IsProgressive) {
                        bestMachine = machineToCheck;
                        break;
                    }
                } else // if we are at a different bet, use a non progsive machine
                {

                    //make sure that this is not a progressive theme
                    SimpleMachineFeature smf = this.Root.GetMachineViewForMachine(machineToCheck);

                    if (smf != null && !smf.IsProgressive) {
                        bestMachine = machineToCheck;
                        break;
                    }
                }
            }
        }

        // A secondary machine that can no longer spin hands play back to the primary machine.
        if (bestMachine != PrimaryMachine && !bestMachine.CanSpin(1, user)) {
            bestMachine = PrimaryMachine;
        }
        return bestMachine;
    }

    /// <summary>
    /// Logs user stat related to this spin. This should never include logic that changes the outcome of the spin.
    /// </summary>
    /// <param name="spinResult"></param>
    private void LogSpinStat(Spin spinResult) {
        // Records the last machine spun and adds it to the session list only if it is not already
        // there.
        UserManager.Instance.LastMachineSpunInSession = Config.Name;
        if (!UserManager.Instance.MachinesPlayedThisSession.Contains(UserManager.Instance.LastMachineSpunInSession)) {
            UserManager.Instance.MachinesPlayedThisSession.Add(UserManager.Instance.LastMachineSpunInSession);
        }

        // These counters increase on every spin, including spins on secondary machines.
        User.Stats.SpinCount += 1;
        User.Stats.BetCount += 1;
        User.Stats.SumBets += User.BetAmount;

        // The first-spin events fire once, guarded by the session flag that is set just below.
        if (!User.Stats.HasSpunOnceThisSession) {
            var firstSpinDict = new Dictionary<string, object>();
            User.Stats.HasSpunOnceThisSession = true;
            firstSpinDict.Add("playerLevel", User.Level.LevelNum.ToString());
            firstSpinDict.Add("machine", Config.Name);
            firstSpinDict.Add("betSize", User.BetAmount.ToString());
            firstSpinDict.Add ("isFeatured", UserManager.Instance.User.GetResource("isFeatured").Count == 1);
            StatsManager.Instance.LogEvent("firstSpinClick", firstSpinDict, false, 0L, true, 0d);

            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
                PivStatManager.Instance.LogEvent("gameplay", "first_spin_click",
                    new Dictionary<string, object> { 
                    {"domain", Config.Name},
                    {"value1", User.BetAmount}
                });
            }

            if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && !UserManager.Instance.User.HasFlag("Ftue_Has_Ended")) {
                PivStatManager.Instance.LogEvent("gameplay", "ftue",
                    new Dictionary<string, object> { 
                    {"domain", "firstSpinClick"}
                });
            }
        }

        // Only change resources based on machines if the result of the machine impacts the current machine
        if (CurrentMachine == PrimaryMachine) {
            // Outflow is the negative spin cost. The per-machine spin counters change only on
            // primary-machine spins, and CurrentMachine has not been switched yet at this point.
            StatsManager.Instance.AppendHeartbeatStatsData("Outflow", Config.Name, -spinResult.Result.SpinCost.Count);
            User.UpdateResource(new Resource {
                Name = Config.Name + "_SpinCount",
                Count = 1
            });

            // Individual machine usage
            User.UpdateResource(new Resource { 
            Name = Config.Name + "_SpinCountSession",
            Count = 1                
            });
        }

        // Credits awarded divided by bet, with 0 for a zero bet. For example, 750 awarded on a bet
        // of 250 gives 3.0.
        var betMultiplier = 0.0;
        if (spinResult != null) {
            betMultiplier = spinResult.BetAmount > 0 ? spinResult.GetCreditsAwarded() / spinResult.BetAmount : 0;
        }

        if (IsInFreeSpin()) {
            StatsManager.Instance.AppendHeartbeatStatsData("Freespins", Config.Name, 1);

            // With SpinBatching at 0, each spin logs its own event. Otherwise the data is appended
            // to a batch.
            if (UserManager.Instance.GetExperiment("SpinBatching") == 0) {
                PivStatManager.Instance.LogEvent("gameplay", "free_spin",
                    new Dictionary<string, object>() {
                    { "domain", Config.Name},
                    { "value1", User.BetAmount},
                    { "value3", betMultiplier},
                    { "value5", User.Credits}
                });
            } else {
                PivStatManager.Instance.AppendFreeSpinStatsData(betMultiplier, Config.Name, User.BetAmount, User.Credits);
            }
        } else {
            StatsManager.Instance.AppendHeartbeatStatsData("Spins", Config.Name, 1);

            if (UserManager.Instance.GetExperiment("SpinBatching") == 0) {
                string kingdom = string.Empty;
                if (!string.IsNullOrEmpty(PivStatManager.Instance.GetFeatureName(Config.Name))) {
                    kingdom = PivStatManager.Instance.GetFeatureName(Config.Name);
                }

                PivStatManager.Instance.LogEvent("gameplay", "spin",
                    new Dictionary<string, object>() { 
                    { "domain", Config.Name},
                    { "kingdom", kingdom},
                    { "value1", User.BetAmount},
                    { "value3", betMultiplier},
                    { "value5", User.Credits}
                });
            } else {
                PivStatManager.Instance.AppendSpinStatsData(betMultiplier, Config.Name, User.BetAmount, User.Credits);
            }
        }
    }
    
    /// <summary>
    /// Logs user stat related to the amount won.
    /// </summary>
    /// <param name="spin"></param>
    private void TrackWinStat(Spin spin) {
        // Spins with no result, and pre-free-spin wheel results, record no win stats.
        if (spin == null || spin.Result is PreFSWheelBonusResult) {
            return;
        }
        StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Config.Name, ResourceEx.SumResource(spin.AllWinnings(), "Credits"));

        var creditMultiplier = 0.0;
        var creditsAwarded = spin.GetCreditsAwarded();
        if (spin.BetAmount > 0) {
            creditMultiplier = creditsAwarded / spin.BetAmount;
        }
        UserManager.Instance.User.Stats.TrackWinMultiplier(Config.Name, creditMultiplier);

        var winSize = String.Empty;
        // Thresholds are checked from highest to lowest, and only the first match counts. With big
        // 10, mega 25 and ultra 50, a multiplier of 30 logs MegaWin. The freespins label applies
        // only below the big threshold.
        if (creditMultiplier >= Config.UltraWinThreshold) {
            StatsManager.Instance.AppendHeartbeatStatsData("EpicWin", string.Empty, 1);
            winSize = "epic win";
        }
        else if (creditMultiplier >= Config.MegaWinThreshold) {
            StatsManager.Instance.AppendHeartbeatStatsData("MegaWin", string.Empty, 1);
            winSize = "mega win";
        }
        else if (creditMultiplier >= Config.BigWinThreshold) {
            StatsManager.Instance.AppendHeartbeatStatsData("BigWin", string.Empty, 1);
            winSize = "big win";
        }
        else if (IsInFreeSpin()) {
            winSize = "freespins";
        }

        // Each winning line whose payout counts 5 symbols adds its own 5OfAKind entry.
        if (creditMultiplier > 0) {
            foreach (var win in spin.Result.Winnings) {
                if (win is WinningLine && (win as WinningLine).Payout.Count == 5) {
                    StatsManager.Instance.AppendHeartbeatStatsData("5OfAKind", String.Empty, 1);
                }
            }
        }

        List<string> specialResults = new List<string>();
        var inFreeSpin = IsInFreeSpin();
        if (spin.Result.AnticipationResults != null) {
            if (spin.Result.AnticipationResults.Symbols.Count != 0 || spin.Result.AnticipationResults.SuperSymbols.Count != 0) {
                specialResults.Add("Anticipation");
            }
        }

        // Use this format when either a freespin has been awarded or someone is already in the middle of a freespin
        if (User.GetResource(CurrentMachine.GetBetResourceName()).Count > 0 && !inFreeSpin) {
            // A positive bet resource outside free spin is logged as FreeSpinAwarded. Inside free
            // spin, the resource's own name is logged instead.
            specialResults.Add("FreeSpinAwarded");
        } else if (User.GetResource(CurrentMachine.GetBetResourceName()).Count > 0)
        {
            specialResults.Add(CurrentMachine.GetBetResourceName());
        }

        // Joins the labels with single spaces, for example "Anticipation FreeSpinAwarded".
        string specialResultsStr = string.Empty;
        int specialResultsLength = specialResults.Count;
        int i = 0;
        foreach (var result in specialResults) {
            specialResultsStr += result;

            if (i < specialResultsLength - 1) {
                specialResultsStr += " ";
            }
            i++;
        }

        string awardedPackReel = string.Empty;
        DateTime gameStartTime = new DateTime(1970, 01, 01, 8, 0, 0, DateTimeKind.Utc);
        // Whole seconds elapsed since the fixed UTC reference time above.
        var timeOfSpin = Math.Round((DateTime.UtcNow - gameStartTime).TotalSeconds);

        StatsManager.Instance.AppendSpinStatsData(User.Stats.SpinCount, User.GetResource(Config.Name + "_SpinCount").Count, creditMultiplier, specialResultsStr,
            Config.Name, awardedPackReel, timeOfSpin, User.BetAmount);

        // The win event is sent only for positive multipliers, and labels the config as a bonus or
        // base machine.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0 && creditMultiplier > 0) {
            // base machine or bonus machine
            string kingdom = string.Empty;
            if (Config.MachineCategory == MachineConfig.MACHINE_TYPE_BONUS) {
                kingdom = "bonus machine";
            } else {
                kingdom = "base machine";
            }

            PivStatManager.Instance.LogEvent("gameplay", "win",
                new Dictionary<string, object> { 
                    { "domain", Config.Name},
                    { "kingdom", kingdom},
                    { "phylum", winSize},
                    { "value1", spin.AllWinnings()},
                    { "value5", User.Credits}
                });
        }

        // A spin is recorded only for a started, unexpired tournament. It counts as a big win when
        // credits reach BigWinThreshold times the bet; for example, a threshold of 10 and a bet of
        // 100 needs 1000.
        if (User.HasTournamentForMachine(TournamentManager.GenerateTournamentName())) {
            if (User.HasTournamantStarted(TournamentManager.GenerateTournamentName()) && !User.HasTournamantExpired(TournamentManager.GenerateTournamentName())) {
                User.RecordSpin(TournamentManager.GenerateTournamentName(), spin.BetAmount, creditsAwarded, creditsAwarded >= Config.BigWinThreshold * spin.BetAmount);
            }
        }
    }
    
    /// <summary>
    /// Created an ISlotMachine (base by default) subclass corresponding to the provided config
    /// </summary>
    /// <param name="config"></param>
    /// <returns></returns>
    ISlotMachine CreateMachineForConfig(MachineConfig config) {
        // Feature params reach only the slot-type machines. The other machine types are built from
        // their config alone.
        List<ISlotFeatureParams> featureParams = new List<ISlotFeatureParams>();

        // Only wire in chains to the primary machine. Otherwise use the existing state.
        if (PrimaryMachine == null) {
            // Starts disabled, so the primary machine always receives one chain params entry,
            // enabled only while a BreakChainsMission is active.
            var chainFeature = new BreakingChainsSlotFeatureParams() { IsEnabled = false };

            if (MissionManager.Instance.ActiveMission != null && MissionManager.Instance.ActiveMission is BreakChainsMission) {
                var mission = MissionManager.Instance.ActiveMission as BreakChainsMission;
                var missionData = MissionManager.Instance.GetMissionData(UserManager.Instance.User, mission);

                // Enabled with the mission's layout index and a DeepCopy of the saved chain
                // layout, or a null layout when none is saved.
                chainFeature = new BreakingChainsSlotFeatureParams() {
                    IsEnabled = true,
                    LayoutIndex = mission.ChainLayoutIndex,
                    Layout = missionData.ChainLayout != null ? missionData.ChainLayout.DeepCopy() : null
                };
            }

            featureParams.Add(chainFeature);
        }

        if (config is SingleLineSlotConfig) {
            return new SingleLineSlotMachine((SingleLineSlotConfig)config, featureParams);
        } else if (config is SlotConfig) {
            // Among SlotConfigs, WaysPay takes precedence over Trail. With WaysPay, HiddenReels
            // selects the bonus variant.
            if (((SlotConfig)config).WaysPay) {
				if (((SlotConfig)config).HiddenReels) {
					return new HybridIndependentReelBonusMachine((SlotConfig)config, null, featureParams);
				}

                return new HybridIndependentReelMachine((SlotConfig)config, null, featureParams);
            }

            if (((SlotConfig)config).Trail != null) {
                return new PersistentStateMachine((SlotConfig)config, null, featureParams);
            }

            return new SlotMachine((SlotConfig)config, null, featureParams);
        } else if (config is PickRandomConfig) {
            return new PickRandomBonusMachine((PickRandomConfig)config);
        } else if (config is PickRandom2Config) {
            return new PickRandom2BonusMachine((PickRandom2Config)config);
        } else if (config is PickIndependentConfig) {
            return new PickIndependentBonusMachine((PickIndependentConfig)config);
        } else if (config is FindPairConfig) {
            return new FindPairBonusMachine((FindPairConfig)config);
        } else if (config is DealNoDealConfig) {
            return new DealNoDealBonusMachine((DealNoDealConfig)config);
        } else if (config is MegaWheelConfig) {
            return new MegaWheelBonusMachine((MegaWheelConfig)config);
        } else if (config is PreFSWheelConfig) {
            return new PreFSWheelBonusMachine((PreFSWheelConfig)config);
        } else if (config is PickNConfig) {
            return new PickNBonusMachine((PickNConfig)config);
        } else if (config is SimpleMemoryWheelConfig) {
            return new SimpleMemoryWheelBonusMachine((SimpleMemoryWheelConfig)config, false);
        } else if (config is ConsumeOneConfig) {
            return new ConsumeOneResourceMachine(config as ConsumeOneConfig);
        } else if (config is PickMatchThreeBonusConfig) {
            return new PickMatchThreeBonusMachine(config as PickMatchThreeBonusConfig);
        } else if (config is PrizeWalk59Config) {
            return new Engine.Machine.M59.PrizeWalk.PrizeWalk59BonusMachine((PrizeWalk59Config)config);
        } else if (config is TalvirioWheel70Config) {
            return new TalvirioWheel70BonusMachine((TalvirioWheel70Config)config);
        } else if (config is Collapsing.CollapsingReelConfig) {
            return new CollapsingReelBonusMachine((Collapsing.CollapsingReelConfig)config);
        } else {
            // An unmapped config yields null, and the constructor skips a null secondary machine.
            Debug.LogError("Failed to create machine for config");
            return null;
        }
    }
    
    /// <summary>
    /// Stores the seed both statically and as a user resource. Passing 0 turns the overwrite path
    /// off in PrespinSetup and PostSpinSetup.
    /// </summary>
    public static void OverwriteSeed(double seed) {
        SeedOverwrite = seed;
        var user = UserManager.Instance.User;
        user.SetResource(OVERWRITE_SEED_KEY, SeedOverwrite);
    }
    
    /// <summary>
    /// Tries seed sources in a fixed order, each returning early: the overwrite seed, then the
    /// remote buyer seed, then the DisableFTUESeeds experiment (which leaves the PRNG alone), then
    /// FTUE seeds, then per-machine seeds. A null config does nothing.
    /// </summary>
    public static void PrespinSetup(SlotConfig config, SpinOptions spinOptions) {
        if (config == null) {
            return;
        }
        
        var user = UserManager.Instance.User;

        // Overwrite for QA tools driven tests
        if (SeedOverwrite != 0d) {
            // The stored overwrite resource, which PostSpinSetup advances after each spin, takes
            // precedence over the raw static value.
            var overwriteKey = user.Resources.ContainsKey(OVERWRITE_SEED_KEY);
            if (overwriteKey){
                spinOptions.PRNG = new Engine.LCG((uint)user.GetResource(OVERWRITE_SEED_KEY).Count);
            } else {
                // anticipated on spin X value variables need access to the seed before the spin is called
                spinOptions.PRNG = new LCG((uint)SeedOverwrite);
            }
            return;
        }

        // Remote config seed variant
        var seedVariant = RemoteSeedConfig.GetSeedVariant(UserManager.Instance, true);
        if (seedVariant != null) {
            string key = "BuyerSeed_" + config.Name;
            bool containsKey = user.Resources.ContainsKey(key);

            uint seed = 0;
            // An existing buyer seed is reused while IncrementSeedUse returns true. Otherwise the
            // key is removed and a random seed is used, so PostSpinSetup then saves to the
            // LastSeed_ key instead.
            if (containsKey) {
                seed = (uint)user.GetResource(key).Count;
                if (!RemoteSeedConfig.IncrementSeedUse()) {
                    user.Resources.Remove(key);
                    seed = (uint)new System.Random().Next();
                }

            } else {
                // The first buyer seed comes from the variant's PostPurchase seeds and is stored.
                // If there are none, seed stays 0.
                uint[] postPurchaseSeeds = seedVariant.GetFeatureSeeds(config.Name, "PostPurchase");
                if (postPurchaseSeeds != null && postPurchaseSeeds.Length > 0) {
                    seed = postPurchaseSeeds[UnityEngine.Random.Range(0, postPurchaseSeeds.Length - 1)];
                    user.SetResource(key, seed);
                }
            }

            // A zero seed leaves spinOptions.PRNG as it was.
            if (seed != 0) {
                spinOptions.PRNG = new LCG(seed);
            }
            return;
        }

        if (UserManager.Instance.GetExperiment("DisableFTUESeeds") > 0) {
            return;
        }

        // Start with the last used seed for this machine
        var machinePrngKey = "LastSeed_" + config.Name;
        var hasMachineKey = user.Resources.ContainsKey(machinePrngKey);
        // The variant is chosen from the NewPRNG3 experiment value before ShouldUseFTUESeed reads
        // the config.
        config.SeedConfigVariants.SetVariant(UserManager.Instance.GetExperiment("NewPRNG3"));

        // Local config seed variant
        if (Util.ShouldUseFTUESeed(config)) {
            spinOptions.UsingFTUESeed = true;
            var seedsToUse = config.SeedConfig;

            // The spin count is read before it is incremented. With MaxFtueSeedsSpins of 10,
            // counts 0, 10, 20 and so on draw a fresh seed, and other counts continue from the
            // machine's last seed when one is saved.
            var ftueSpins = user.GetResource("FTUESpinCount").Count;
            user.UpdateResource(new Resource { Name = "FTUESpinCount", Count = 1 });

            if (hasMachineKey && ((ftueSpins % Engine.GameConfig.Instance.MaxFtueSeedsSpins) != 0)) {
                spinOptions.PRNG = new LCG((uint)user.GetResource(machinePrngKey).Count);
                return;
            }

            bool freshSeed = false;
            var seed = (uint)1;
            // Redraws until the seed is not in UsedFTUESeeds, creating a new System.Random on each
            // try.
            while (!freshSeed) {
                System.Random randomSeed = new System.Random();
                seed = seedsToUse[randomSeed.Next(seedsToUse.Count)];
                freshSeed = !user.UsedFTUESeeds.Contains(seed);
            }
            user.UsedFTUESeeds.Add(seed);
            // Records the FTUE seed. PostSpinSetup then saves the PRNG's last value under
            // LastSeed_, and later FTUE spins continue from it.
            user.SetResource("FTUESeed_" + config.Name, seed);
            spinOptions.PRNG = new LCG(seed);
        } else {
            // Outside FTUE, the first spin creates and stores a Seed_ resource. Later spins
            // continue from LastSeed_ when it exists, and otherwise leave the PRNG unset.
            if (!user.Resources.ContainsKey("Seed_" + config.Name)) {
                var seed = (int)new System.Random().Next();
                user.SetResource("Seed_" + config.Name, seed);
                spinOptions.PRNG = new LCG((uint)seed);
                Debug.Log("Created new seed: " + seed);
            } else if (hasMachineKey) {
                // Use the last seed as a "last state" if this ends up being a larger chain of spins
                spinOptions.PRNG = new LCG((uint)user.GetResource(machinePrngKey).Count);
            }
        }
    }
    
    /// <summary>
    /// Does nothing without a PRNG. Otherwise it stores the last value under the overwrite key, the
    /// buyer-seed key if the user still holds one, or the machine's LastSeed_ key, the same
    /// priority PrespinSetup uses.
    /// </summary>
    public static void PostSpinSetup(SlotConfig config, SpinOptions spinOptions) {
        if (spinOptions.PRNG == null) {
            return;
        }
        var user = UserManager.Instance.User;
        var lastSeed = spinOptions.PRNG.LastValue;

        // If we are seeding by overwrite key, leave here
        if (SeedOverwrite != 0d) {
            user.SetResource(OVERWRITE_SEED_KEY, lastSeed);
            return;
        }
        
        var buyerSeedKey = "BuyerSeed_" + config.Name;

        // Only need to update something here in the case of a buyer seed, or just a machine seed
        if (user.Resources.ContainsKey(buyerSeedKey)) {
            user.SetResource(buyerSeedKey, lastSeed);
        } else {
            user.SetResource("LastSeed_" + config.Name, lastSeed);
        }
    }
}
