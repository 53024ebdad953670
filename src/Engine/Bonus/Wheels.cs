using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A slice of a wheel as the spinning wheel lays it out: SliceSize units of the wheel, its
    /// label (GetText) in TextColor ("r:g:b:a", 0-255).
    /// </summary>
    public class SpinningWheelSlice
    {
        public SpinningWheelSlice()
        {
            SliceSize = 1;
            TextColor = "255:255:255:255";
        }

        public double SliceSize { get; set; }
        public string TextColor { get; set; }

        public virtual string GetText()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A wheel slice paying BetMultiplier times the bet (a credit amount on the daily bonus
    /// wheel), drawn by Weight. A slice with a JackpotType pays that progressive jackpot.
    /// </summary>
    public class MegaWheelPayout : SpinningWheelSlice
    {
        public double BetMultiplier { get; set; }
        public double Weight { get; set; } = 1;
        public string WedgeColor { get; set; } = "255:255:255:255";
        public string JackpotType { get; set; }

        public override string GetText()
        {
            return BetMultiplier.ToString("#,0.##");
        }

        /// <summary>
        /// The index of a slice drawn by weight.
        /// </summary>
        public static int Spin(List<MegaWheelPayout> slices, LCG prng)
        {
            return slices.IndexOf(BonusDraw.Pick(prng, slices, s => s.Weight));
        }
    }

    /// <summary>
    /// The big wheel: one spin, its slice's pay times the WHEEL_MULTIPLIER resource when the user
    /// holds one; the jackpot slice pays the machine's grand jackpot at a bet that reaches its
    /// progressive minimum.
    /// </summary>
    public class MegaWheelConfig : MachineConfig
    {
        public const string WHEEL_MULTIPLIER_RESOURCE_NAME = "WheelMultiplier";
        public const string WHEEL_TOTAL_SPIN_RESOURCE_NAME = "WheelTotalSpins";

        public MegaWheelConfig(Stream stream) : base(stream)
        {
        }

        public static MegaWheelConfig FromFile(Stream stream)
        {
            return new MegaWheelConfig(stream);
        }

        public List<MegaWheelPayout> Payouts { get; set; } = new List<MegaWheelPayout>();

        public bool HasJackpot()
        {
            return Payouts.Any(p => !string.IsNullOrEmpty(p.JackpotType));
        }
    }

    /// <summary>
    /// A spin lands a slice (FinalPositions[0]), pays it (WinningResources, Winnings) and counts
    /// the spin in WHEEL_TOTAL_SPIN.
    /// </summary>
    public class MegaWheelBonusMachine : BonusRoundMachine<MegaWheelConfig>
    {
        public MegaWheelBonusMachine(MegaWheelConfig config) : base(config)
        {
        }

        /// <summary>
        /// What each slice pays at the bet, in slice order.
        /// </summary>
        public List<double> GetSlicePayouts(double bet)
        {
            return Config.Payouts.Select(p => p.BetMultiplier * bet).ToList();
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            int index = MegaWheelPayout.Spin(Config.Payouts, prng);
            MegaWheelPayout slice = Config.Payouts[index];
            double multiplier = user.GetResource(MegaWheelConfig.WHEEL_MULTIPLIER_RESOURCE_NAME).Count;
            double credits = slice.BetMultiplier * betAmount * (multiplier > 0 ? multiplier : 1);
            ProgressiveJackpotConfig progressive = GameConfig.Instance.GetProgressiveConfigForMachine(Config.Name);
            if (!string.IsNullOrEmpty(slice.JackpotType) && progressive != null && betAmount >= progressive.MinBet && user.GetJackpot(Config.Name, slice.JackpotType) > 0)
            {
                credits = user.GetJackpot(Config.Name, slice.JackpotType);
                user.ResetJackpot(Config.Name, slice.JackpotType);
            }
            WheelPaid(result, index, credits, betAmount, user);
            user.UpdateResource(new Resource { Name = MegaWheelConfig.WHEEL_TOTAL_SPIN_RESOURCE_NAME, Count = 1 });
        }

        internal static void WheelPaid(SpinResult result, int index, double credits, double betAmount, User user)
        {
            result.FinalPositions = new List<int> { index };
            result.WinningResources.Add(new Resource { Name = User.CreditsResource, Count = credits });
            result.Winnings.Add(new BonusWinning(credits) { BetAmount = betAmount });
            user.UpdateResource(new Resource { Name = User.CreditsResource, Count = credits });
        }
    }

    public class WheelConfig : MachineConfig
    {
        public WheelConfig(Stream stream) : base(stream)
        {
        }

        public List<MegaWheelPayout> Payouts { get; set; } = new List<MegaWheelPayout>();
    }

    /// <summary>
    /// A plain wheel: a spin lands a slice (FinalPositions[0]) and pays it.
    /// </summary>
    public class WheelBonusMachine : BonusRoundMachine<WheelConfig>
    {
        public WheelBonusMachine(WheelConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            int index = MegaWheelPayout.Spin(Config.Payouts, prng);
            MegaWheelBonusMachine.WheelPaid(result, index, Config.Payouts[index].BetMultiplier * betAmount, betAmount, user);
        }
    }

    public class TripleWheelConfig : MachineConfig
    {
        public TripleWheelConfig(Stream stream) : base(stream)
        {
        }

        public List<List<MegaWheelPayout>> Wheels { get; set; } = new List<List<MegaWheelPayout>>();
    }

    /// <summary>
    /// Three wheels spun together (FinalPositions, one per wheel); the win is the bet times the
    /// product of the slices landed.
    /// </summary>
    public class TripleWheelBonusMachine : BonusRoundMachine<TripleWheelConfig>
    {
        public TripleWheelBonusMachine(TripleWheelConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            List<int> stops = Config.Wheels.Select(w => MegaWheelPayout.Spin(w, prng)).ToList();
            double credits = betAmount;
            for (int i = 0; i < stops.Count; i++)
            {
                credits *= Config.Wheels[i][stops[i]].BetMultiplier;
            }
            MegaWheelBonusMachine.WheelPaid(result, stops[0], credits, betAmount, user);
            result.FinalPositions = stops;
        }
    }

    public class SimpleMemoryWheelConfig : MachineConfig
    {
        public SimpleMemoryWheelConfig(Stream stream) : base(stream)
        {
        }

        public List<MegaWheelPayout> Payouts { get; set; } = new List<MegaWheelPayout>();
    }

    /// <summary>
    /// A wheel that remembers: each spin lands one of the payouts not yet eliminated and pays it,
    /// then that payout is eliminated (at once, or at the next spin, so the view still shows it
    /// this spin). The jackpot is payout 0, or the last payout left; after it the wheel is whole
    /// again. The result's winnings hold the credits and, as an "IndexRemoved" payout, the index.
    /// </summary>
    public class SimpleMemoryWheelBonusMachine : BonusRoundMachine<SimpleMemoryWheelConfig>
    {
        private readonly bool eliminateAtOnce;
        private int pending = -1;
        private bool jackpotCaught;

        public SimpleMemoryWheelBonusMachine(SimpleMemoryWheelConfig config, bool eliminateAtOnce) : base(config)
        {
            this.eliminateAtOnce = eliminateAtOnce;
            EliminatedFish = new List<int>();
        }

        public List<int> EliminatedFish { get; private set; }

        public List<MegaWheelPayout> AvailablePayouts
        {
            get { return Config.Payouts.Where((p, i) => !EliminatedFish.Contains(i)).ToList(); }
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            if (pending >= 0)
            {
                EliminatedFish.Add(pending);
                pending = -1;
            }
            if (jackpotCaught)
            {
                EliminatedFish.Clear();
            }
            List<MegaWheelPayout> available = AvailablePayouts;
            int index = Config.Payouts.IndexOf(BonusDraw.Pick(prng, available, p => p.Weight));
            jackpotCaught = index == 0 || available.Count == 1;
            double credits = Config.Payouts[index].BetMultiplier * betAmount;
            result.Winnings.Add(new Winning { BetAmount = betAmount, Payout = new Payout { Type = "MemoryWheel", Amount = credits, StaticPayout = true } });
            result.Winnings.Add(new Winning { Payout = new Payout { Type = "MemoryWheel", RewardType = "IndexRemoved", Amount = index } });
            user.UpdateResource(new Resource { Name = User.CreditsResource, Count = credits });
            if (eliminateAtOnce)
            {
                EliminatedFish.Add(index);
            }
            else
            {
                pending = index;
            }
        }
    }

    /// <summary>
    /// A box of the pre-free-spin wheel: its index on the wheel and what each bonus symbol then
    /// pays in the free spins, as a multiple of the bet.
    /// </summary>
    public class PreFSWheelResult
    {
        public int Index { get; set; }
        public double BetMultiplier { get; set; }
        public double Weight { get; set; } = 1;
    }

    public class PreFSWheelConfig : MachineConfig
    {
        public PreFSWheelConfig(Stream stream) : base(stream)
        {
            for (int i = 0; i < Results.Count; i++)
            {
                Results[i].Index = i;
            }
        }

        /// <summary>
        /// The symbol whose landings pay what the wheel selected.
        /// </summary>
        public string SymbolName { get; set; }

        public List<PreFSWheelResult> Results { get; set; } = new List<PreFSWheelResult>();

        public int NumItems
        {
            get { return Results.Count; }
        }
    }

    public class PreFSWheelBonusResult : SpinResult
    {
        public List<PreFSWheelResult> Selected { get; set; } = new List<PreFSWheelResult>();
        public List<PreFSWheelResult> PreviouslyEliminated { get; set; } = new List<PreFSWheelResult>();
    }

    /// <summary>
    /// The wheel before free spins: a spin takes every one of its bet resource held and selects
    /// that many boxes, each by weight among those not selected yet in this free-spin session (a
    /// retrigger keeps the earlier ones, PreviouslyEliminated). The boxes' multipliers add up to
    /// SymbolName's value in the spin options' cross-feature states, which the free spins pay by.
    /// </summary>
    public class PreFSWheelBonusMachine : BonusRoundMachine<PreFSWheelConfig>
    {
        private readonly List<PreFSWheelResult> eliminated = new List<PreFSWheelResult>();

        public PreFSWheelBonusMachine(PreFSWheelConfig config) : base(config)
        {
        }

        protected override SpinResult CreateResult()
        {
            return new PreFSWheelBonusResult();
        }

        protected override void Play(SpinResult spinResult, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            var result = (PreFSWheelBonusResult)spinResult;
            double extra = user.GetResource(GetBetResourceName()).Count;
            user.UpdateResource(new Resource { Name = GetBetResourceName(), Count = -extra });
            result.SpinCost.Count -= extra;

            bool retrigger = spinOptions.CFStateContainer != null && spinOptions.CFStateContainer.GetStates<DynamicScatterCFState>().Any(s => s.Symbol == Config.SymbolName);
            if (!retrigger)
            {
                eliminated.Clear();
            }
            result.PreviouslyEliminated.AddRange(eliminated);
            for (int i = 0; i < 1 + extra; i++)
            {
                PreFSWheelResult box = BonusDraw.Pick(prng, Config.Results.Except(eliminated).ToList(), r => r.Weight);
                if (box == null)
                {
                    break;
                }
                result.Selected.Add(box);
                eliminated.Add(box);
            }
            if (spinOptions.CFStateContainer != null)
            {
                spinOptions.CFStateContainer.AddState(new DynamicScatterCFState { Symbol = Config.SymbolName, ScatterValue = eliminated.Sum(r => r.BetMultiplier) });
            }
        }
    }
}
