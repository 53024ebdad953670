using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A machine that the game can spin: a reel machine or a bonus round.
    /// </summary>
    public interface ISlotMachine
    {
        SlotConfig Config { get; }
        Spin Spin(double betAmount, User user, SpinOptions spinOptions);

        /// <summary>
        /// Whether the user holds what a spin costs: cost in credits, or one of another bet
        /// resource (a free spin, whatever the bet).
        /// </summary>
        bool CanSpin(double cost, User user);

        T GetFeature<T>() where T : class, ISlotFeature;
        void AddFeature(ISlotFeature feature);
        string GetMachineIdentifier();
        string GetSubmachineName();
        string GetBetResourceName();
        bool ShouldAutoSpinInTransition();

        /// <summary>
        /// The wins the given stops would pay at a bet of 1.
        /// </summary>
        Winning[] GetWinningsForStop(List<int> stops);
    }

    /// <summary>
    /// A feature added to a machine's spins; it sees each spin's result after the pays.
    /// </summary>
    public interface ISlotFeature
    {
        void OnSpin(SlotMachine machine, SpinResult result, User user, SpinOptions options);
    }

    /// <summary>
    /// The settings a machine builds one of its features from.
    /// </summary>
    public interface ISlotFeatureParams
    {
        ISlotFeature CreateFeature(SlotConfig config);
    }

    /// <summary>
    /// A reel machine: stops drawn from the weighted strips, line (or ways) and scatter pays from
    /// the config's payouts, the bet charged and the wins and experience credited to the user.
    /// </summary>
    public partial class SlotMachine : ISlotMachine
    {
        public enum ManagedMode
        {
            None,
            Up,
            Down
        }

        private readonly List<ISlotFeature> features = new List<ISlotFeature>();

        /// <summary>
        /// The wilds that earlier spins stuck, in their cells for this spin.
        /// </summary>
        private List<StickySymbolBuff> stuck = new List<StickySymbolBuff>();

        public SlotMachine(SlotConfig config, List<ISlotFeature> slotFeatures, List<ISlotFeatureParams> featureParams)
        {
            Config = config;
            features.AddRange(slotFeatures ?? new List<ISlotFeature>());
            features.AddRange(FeaturesOf(config));
            foreach (ISlotFeatureParams p in featureParams ?? new List<ISlotFeatureParams>())
            {
                ISlotFeature feature = p.CreateFeature(config);
                if (feature != null)
                {
                    features.Add(feature);
                }
            }
        }

        public SlotConfig Config { get; private set; }

        public virtual Spin Spin(double betAmount, User user, SpinOptions spinOptions)
        {
            spinOptions = spinOptions ?? new SpinOptions();
            LCG prng = spinOptions.PRNG ?? new LCG((uint)new Random().Next());

            bool credits = GetBetResourceName() == "Credits";
            // The free spins the mailbox or free play grants (mailFreespins) cost nothing; the
            // client takes one off after each spin.
            bool mailFreeSpin = credits && user.GetResource("mailFreespins").Count > 0;
            // So are the respins of a locked-reels round, its locked reels held.
            held = user.BuffManager.GetLockedReels(Config.Name).Where(b => b.TurnsRemaining > 0).ToList();
            double cost = spinOptions.FreeSpin || mailFreeSpin || held.Count > 0 ? 0 : credits ? betAmount + spinOptions.AnteBet : 1;
            var result = new SpinResult { BetAmount = betAmount, SpinCost = new Resource { Name = GetBetResourceName(), Count = -cost } };
            user.UpdateResource(new Resource { Name = result.SpinCost.Name, Count = result.SpinCost.Count });
            stuck = Config.StickyPattern != "Wilds" ? new List<StickySymbolBuff>()
                : user.BuffManager.GetValidActiveBuffs(Config.Name, GetBetResourceName()).OfType<StickySymbolBuff>().ToList();

            result.FinalPositions = Hold(DrawStops(prng, spinOptions));
            result.DisplayMechanics.AddRange(PlayMechanics(prng));
            DrawReveals(prng);
            result.Winnings = Evaluate(result.FinalPositions, betAmount, spinOptions);
            // Redraws: forced retries until a win, then the RTP modifier's one redraw.
            for (int retry = 0; retry < spinOptions.RetryCount && !result.Winnings.Any(); retry++)
            {
                Redraw(result, prng, betAmount, spinOptions);
            }
            double rtp = spinOptions.RTPModifier;
            if (rtp != 0 && spinOptions.FinalPositionsOverride == null && result.Winnings.Any() == rtp < 0 && prng.NextDouble() < Math.Abs(rtp))
            {
                Redraw(result, prng, betAmount, spinOptions);
            }

            List<int> shown = Slide(result, prng, betAmount, spinOptions);
            result.MachineSymbols = GetMachineSymbols(shown);
            result.MysteryReveal = GetMysteryReveal(shown, result.MachineSymbols);
            Replay(result, prng, result.MysteryReveal != null);
            result.AnticipationResults = GetAnticipation(result.MachineSymbols);
            StickWilds(result.MachineSymbols, user);
            MultiplyWilds(result, prng);
            // The multiplier picked on the way into the free spins pays on each of their wins.
            int picked;
            if (Config.MachineCategory == MachineConfig.MACHINE_TYPE_FREE_SPIN && user.BuffManager.FreeSpinMultiplier.TryGetValue(Config.Name, out picked))
            {
                result.Winnings.ForEach(w => w.Multiplier *= picked);
            }

            foreach (ISlotFeature feature in features)
            {
                feature.OnSpin(this, result, user, spinOptions);
            }
            PlayBasicFeatures(result, betAmount, user, spinOptions);

            foreach (Resource won in result.AllWinnings())
            {
                user.UpdateResource(won);
            }
            if (credits && cost > 0)
            {
                result.SpinExp = cost * spinOptions.ExpMultiplier;
                user.Exp += result.SpinExp;
                user.UpdateLevel();
            }

            return new Spin(betAmount, spinOptions, result);
        }

        /// <summary>
        /// The spin options' active basic features (bonus features) play on the result here.
        /// </summary>
        partial void PlayBasicFeatures(SpinResult result, double betAmount, User user, SpinOptions spinOptions);

        private void Redraw(SpinResult result, LCG prng, double betAmount, SpinOptions spinOptions)
        {
            result.FinalPositions = Hold(Config.Layout.Select(reel => reel.PickStop(prng)).ToList());
            result.Winnings = Evaluate(result.FinalPositions, betAmount, spinOptions);
        }

        protected virtual List<int> DrawStops(LCG prng, SpinOptions spinOptions)
        {
            List<int> forced = spinOptions.FinalPositionsOverride;
            if (forced != null && forced.Count == Config.ReelCount)
            {
                return forced.Select((stop, reel) => stop % Config.Layout[reel].Count).ToList();
            }
            return Config.Layout.Select(reel => reel.PickStop(prng)).ToList();
        }

        /// <summary>
        /// A machine that bets another resource than credits (free spins) takes one of it a spin,
        /// whatever the bet.
        /// </summary>
        public virtual bool CanSpin(double cost, User user)
        {
            return user.GetResource(GetBetResourceName()).Count >= (GetBetResourceName() == User.CreditsResource ? cost : 1);
        }

        public T GetFeature<T>() where T : class, ISlotFeature
        {
            return features.OfType<T>().FirstOrDefault();
        }

        public void AddFeature(ISlotFeature feature)
        {
            features.RemoveAll(f => f.GetType() == feature.GetType());
            features.Add(feature);
        }

        public virtual string GetMachineIdentifier()
        {
            return Config.MachineCategory;
        }

        public virtual string GetSubmachineName()
        {
            return Config.MachineCategory;
        }

        public string GetBetResourceName()
        {
            return Config.BetResource;
        }

        public bool ShouldAutoSpinInTransition()
        {
            return Config.AutoSpinInTransition;
        }

        public Winning[] GetWinningsForStop(List<int> stops)
        {
            return Evaluate(stops, 1, null).ToArray();
        }

        /// <summary>
        /// The visible window: from each reel's stop, VisibleSymbolsPerReel symbols down the strip
        /// (mystery symbols on the middle row revealed), then the held wilds, the cells of the spin's
        /// mechanics and the expanded wilds.
        /// </summary>
        public MachineSymbols GetMachineSymbols(List<int> stops)
        {
            var window = new MachineSymbols();
            for (int reel = 0; reel < Config.ReelCount; reel++)
            {
                WeightedReelLayout strip = Config.Layout[reel];
                var symbols = new ReelSymbols();
                for (int row = 0; row < Config.VisibleSymbolsPerReel; row++)
                {
                    symbols.Add(Reveal(strip[(stops[reel] + row) % strip.Count].Symbol, row));
                }
                window.Add(symbols);
            }
            foreach (StickySymbolBuff sticky in stuck)
            {
                window[sticky.X][sticky.Y] = sticky.StuckSymbol;
            }
            foreach (KeyValuePair<Point, Symbol> cell in covered)
            {
                window[cell.Key.X][cell.Key.Y] = cell.Value;
            }
            // Where the wilds expand, a reel that shows one pays as that wild in every row.
            foreach (ReelSymbols reel in window.Where(r => Config.ExpandingWilds && r.Any(s => s.IsWild())))
            {
                Symbol wild = reel.First(s => s.IsWild());
                for (int row = 0; row < reel.Count; row++)
                {
                    reel[row] = wild;
                }
            }
            return window;
        }

        /// <summary>
        /// Where wilds carry multipliers (WildMultipliers), each wild landed draws one, and a line
        /// pays times the multipliers of its wilds; the view shows them by their display mechanics.
        /// </summary>
        private void MultiplyWilds(SpinResult result, LCG prng)
        {
            if (Config.WildMultipliers == null)
            {
                return;
            }
            var wilds = new List<RandomWildSymbolMultiplierDisplayMechanic>();
            for (int reel = 0; reel < result.MachineSymbols.Count; reel++)
            {
                for (int row = 0; row < result.MachineSymbols[reel].Count; row++)
                {
                    Symbol symbol = result.MachineSymbols[reel][row];
                    if (symbol.IsWild())
                    {
                        int multiplier = (int)BonusDraw.Pick(prng, Config.WildMultipliers, m => m.Weight).Multiplier;
                        wilds.Add(new RandomWildSymbolMultiplierDisplayMechanic { WildSymbol = new SymbolWithPosition(symbol, reel, row), Multiplier = multiplier, IsActiveInSpin = true });
                    }
                }
            }
            foreach (WinningLine line in result.Winnings.OfType<WinningLine>())
            {
                foreach (SymbolWithPosition symbol in line.GetWinningPaylineSymbols())
                {
                    line.Multiplier *= wilds.Where(w => w.WildSymbol.x == symbol.x && w.WildSymbol.y == symbol.y).Select(w => w.Multiplier).DefaultIfEmpty(1).First();
                }
            }
            result.DisplayMechanics.AddRange(wilds);
        }

        /// <summary>
        /// Where the wilds stick (StickyPattern Wilds), each wild landed stays in its cell for the
        /// spins after, until its buff is cleared (on leaving the free spins).
        /// </summary>
        private void StickWilds(MachineSymbols window, User user)
        {
            for (int reel = 0; reel < window.Count && Config.StickyPattern == "Wilds"; reel++)
            {
                for (int row = 0; row < window[reel].Count; row++)
                {
                    if (window[reel][row].IsWild() && !stuck.Any(b => b.X == reel && b.Y == row))
                    {
                        user.BuffManager.AddBuff(new StickySymbolBuff { MachineName = Config.Name, BetResource = GetBetResourceName(), X = reel, Y = row, StuckSymbol = window[reel][row] });
                    }
                }
            }
        }

        /// <summary>
        /// The wins of a window: lines (or ways) and scatters, each at the bet times its
        /// multiplier.
        /// </summary>
        protected virtual List<Winning> Evaluate(List<int> stops, double betAmount, SpinOptions spinOptions)
        {
            MachineSymbols window = GetMachineSymbols(stops);
            var winnings = new List<Winning>();
            winnings.AddRange(Config.WaysPay ? EvaluateWays(window) : EvaluateLines(window));
            winnings.AddRange(EvaluateScatters(window));
            foreach (Winning winning in winnings)
            {
                winning.BetAmount = betAmount;
                winning.Multiplier *= GetSymbolMultiplier(winning.Payout, spinOptions);
            }
            return winnings;
        }

        /// <summary>
        /// The upgrade level's pay multiplier of the payout's symbol, where the game set one.
        /// </summary>
        private static double GetSymbolMultiplier(Payout payout, SpinOptions spinOptions)
        {
            if (spinOptions == null || spinOptions.CFStateContainer == null || payout.Symbol == null)
            {
                return 1;
            }
            DynamicScatterCFState level = spinOptions.CFStateContainer.GetStates<DynamicScatterCFState>()
                .FirstOrDefault(s => s.Symbol == payout.Symbol.Name);
            return level == null ? 1 : level.ScatterValue;
        }

        protected List<Winning> EvaluateLines(MachineSymbols window)
        {
            var winnings = new List<Winning>();
            foreach (Payline payline in Config.Paylines)
            {
                var line = payline.Rows.Select((row, reel) => new SymbolWithPosition(window[reel][row], reel, row)).ToList();
                Payout best = Config.Payouts
                    .Where(p => !(p is ScatterPayout) && Matches(p, line.Select(s => s.Symbol).ToList()))
                    .OrderByDescending(p => p.Amount)
                    .FirstOrDefault();
                if (best != null)
                {
                    winnings.Add(new WinningLine { Payout = best, Payline = payline, Symbols = line });
                }
            }
            return winnings;
        }

        private static bool Substitutes(Symbol symbol, Symbol wanted)
        {
            return symbol == wanted || (symbol.IsWild() && wanted.Type != "Scatter" && wanted.Type != "Bonus");
        }

        private static bool Matches(Payout payout, List<Symbol> line)
        {
            if (payout.Count > line.Count)
            {
                return false;
            }
            if (payout is UnorderedLinePayout)
            {
                var rest = line.ToList();
                foreach (Symbol wanted in payout.GetMatchingSymbols())
                {
                    Symbol found = rest.FirstOrDefault(s => s == wanted) ?? rest.FirstOrDefault(s => Substitutes(s, wanted));
                    if (found == null)
                    {
                        return false;
                    }
                    rest.Remove(found);
                }
                return true;
            }
            for (int i = 0; i < payout.Count; i++)
            {
                Symbol wanted = payout.SymbolAt(i);
                bool match = wanted != null
                    ? Substitutes(line[i], wanted)
                    : line[i].IsWild() || payout.GetMatchingSymbols().Contains(line[i]);
                if (!match)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ways pays: a payout's symbol (or a wild) on each of adjacent reels from the left, in any
        /// row; the ways are the product of the matches per reel.
        /// </summary>
        protected List<Winning> EvaluateWays(MachineSymbols window)
        {
            var winnings = new List<Winning>();
            foreach (var group in Config.Payouts.OfType<OrderedLinePayout>().GroupBy(p => p.Symbol))
            {
                var hits = new List<List<Point>>();
                foreach (ReelSymbols reel in window)
                {
                    var reelHits = reel.Select((s, row) => new { s, row }).Where(c => Substitutes(c.s, group.Key))
                        .Select(c => new Point(hits.Count, c.row)).ToList();
                    if (reelHits.Count == 0)
                    {
                        break;
                    }
                    hits.Add(reelHits);
                }
                Payout best = group.Where(p => p.Count <= hits.Count).OrderByDescending(p => p.Amount).FirstOrDefault();
                if (best != null)
                {
                    var reels = hits.Take(best.Count).ToList();
                    winnings.Add(new WinningWays
                    {
                        Payout = best,
                        Multiplier = reels.Aggregate(1.0, (ways, r) => ways * r.Count),
                        WinningSymbolLocations = reels.SelectMany(r => r).ToList()
                    });
                }
            }
            return winnings;
        }

        /// <summary>
        /// Scatter pays: a symbol's count anywhere in the window. Of a symbol's plain scatter
        /// payouts the highest count reached pays; concurrent ones each pay when reached.
        /// </summary>
        protected List<Winning> EvaluateScatters(MachineSymbols window)
        {
            var winnings = new List<Winning>();
            foreach (var group in Config.Payouts.OfType<ScatterPayout>().GroupBy(p => p.Symbol))
            {
                var positions = Positions(window, group.Key);
                var reached = group.Where(p => p.Count <= positions.Count).ToList();
                var paying = reached.OfType<ConcurrentScatterPayout>().Cast<Payout>().ToList();
                Payout best = reached.Where(p => !(p is ConcurrentScatterPayout)).OrderByDescending(p => p.Count).FirstOrDefault();
                if (best != null)
                {
                    paying.Add(best);
                }
                winnings.AddRange(paying.Select(p => new WinningScatter { Payout = p, Symbols = positions }));
            }
            return winnings;
        }

        private static List<SymbolWithPosition> Positions(MachineSymbols window, Symbol symbol)
        {
            var positions = new List<SymbolWithPosition>();
            for (int reel = 0; reel < window.Count; reel++)
            {
                for (int row = 0; row < window[reel].Count; row++)
                {
                    if (window[reel][row] == symbol)
                    {
                        positions.Add(new SymbolWithPosition(symbol, reel, row));
                    }
                }
            }
            return positions;
        }

        /// <summary>
        /// Reels that stop slowly because the scatters before them are one short of a trigger, and
        /// the scatters that landed so far.
        /// </summary>
        protected AnticipationResults GetAnticipation(MachineSymbols window)
        {
            var anticipation = new AnticipationResults();
            foreach (var group in Config.Payouts.OfType<ScatterPayout>().GroupBy(p => p.Symbol))
            {
                int needed = group.Min(p => p.Count) - 1;
                int seen = 0;
                for (int reel = 0; reel < window.Count && needed > 0; reel++)
                {
                    if (seen >= needed && !anticipation.Reels.Contains(reel))
                    {
                        anticipation.Reels.Add(reel);
                    }
                    seen += window[reel].Count(s => s == group.Key);
                }
                if (seen >= needed && needed > 0)
                {
                    anticipation.RequiredSymbolCountForVFX = needed;
                    anticipation.Symbols.AddRange(Positions(window, group.Key).Select(p => new Point2(p.x, p.y)));
                }
            }
            anticipation.Reels.Sort();
            return anticipation;
        }
    }
}
