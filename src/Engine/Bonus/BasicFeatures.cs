using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A bonus feature an event adds to a machine's spins: each spin it hits with HitRate, or
    /// else teases (anticipates) with AnticipationRate. A hit anticipates too, so the view plays
    /// it after its anticipation.
    /// </summary>
    public abstract class BasicBonusFeature
    {
        public string FeatureName { get; set; }
        public double AnticipationRate { get; set; }
        public double HitRate { get; set; }
        public Dictionary<string, object> RemoteImageURLs { get; set; }

        public BasicFeatureResult Play(LCG prng)
        {
            var result = new BasicFeatureResult { Feature = this };
            result.IsHit = prng.NextDouble() < HitRate;
            result.IsAnticipating = result.IsHit || prng.NextDouble() < AnticipationRate;
            if (result.IsAnticipating)
            {
                result.AnticipationIndex = ChooseAnticipation(prng);
            }
            return result;
        }

        /// <summary>
        /// Which of the feature's anticipation effects plays.
        /// </summary>
        protected virtual int ChooseAnticipation(LCG prng)
        {
            return 0;
        }
    }

    public class BasicFeatureResult
    {
        public BasicBonusFeature Feature { get; set; }
        public bool IsHit { get; set; }
        public bool IsAnticipating { get; set; }
        public int AnticipationIndex { get; set; }
    }

    /// <summary>
    /// The watermark event: marks on the reels; a hit pays (the event's modifier draws and pays
    /// its result).
    /// </summary>
    public class WatermarkFeature : BasicBonusFeature
    {
    }

    /// <summary>
    /// An anticipation effect of the match pick, drawn by Weight.
    /// </summary>
    public class MatchXPickFeatureAnticipation
    {
        public int Index { get; set; }
        public int Weight { get; set; }
    }

    /// <summary>
    /// The match pick event: a hit opens a match pick round played from Config.
    /// </summary>
    public class MatchXPickFeature : BasicBonusFeature
    {
        private readonly LCG prng = BonusDraw.Prng(null);

        public MatchXPickFeature(PickMatchThreeBonusConfig config, List<MatchXPickFeatureAnticipation> anticipations)
        {
            Config = config;
            Anticipations = anticipations ?? new List<MatchXPickFeatureAnticipation>();
        }

        public PickMatchThreeBonusConfig Config { get; private set; }
        public List<MatchXPickFeatureAnticipation> Anticipations { get; private set; }

        protected override int ChooseAnticipation(LCG random)
        {
            MatchXPickFeatureAnticipation chosen = BonusDraw.Pick(random, Anticipations, a => a.Weight);
            return chosen == null ? 0 : chosen.Index;
        }

        /// <summary>
        /// Plays the round and pays what it won. Credits of 0 stand for the top progressive, which
        /// the view awards.
        /// </summary>
        public Spin Pick(double betAmount, User user)
        {
            var result = new SpinResult();
            Config.Draw(result, betAmount, prng);
            user.UpdateResources(result.WinningResources.Select(r => r.DeepCopy()));
            return new Spin(betAmount, null, result);
        }
    }

    /// <summary>
    /// Jackpots paid for landing MatchCounts[i] of Symbol anywhere: Jackpots[i] credits, scaled by
    /// the bet over MinBet when EnableScale and the bet reaches MinBet.
    /// </summary>
    public class MultiScatterJackpotConfig
    {
        public string Machine { get; set; }
        public string Symbol { get; set; }
        public List<int> MatchCounts { get; set; } = new List<int>();
        public List<double> Jackpots { get; set; } = new List<double>();
        public bool EnableScale { get; set; }
        public double MinBet { get; set; }

        public double GetJackpot(int index, double bet)
        {
            return EnableScale && MinBet > 0 && bet >= MinBet ? Jackpots[index] * (bet / MinBet) : Jackpots[index];
        }
    }

    public class MultiScatterJackpotResult
    {
        public int MatchCount { get; set; }
        public int JackpotIndex { get; set; }
        public double Amount { get; set; }
    }

    public partial class SlotConfig
    {
        public List<MultiScatterJackpotConfig> MultiScatterJackpots { get; set; } = new List<MultiScatterJackpotConfig>();

        public MultiScatterJackpotConfig GetMultiScatterJackpotConfigForMachine(string machineName)
        {
            return MultiScatterJackpots.FirstOrDefault(c => string.IsNullOrEmpty(c.Machine) || c.Machine == machineName);
        }
    }

    public partial class SpinOptions
    {
        public List<BasicBonusFeature> ActiveBasicFeatures { get; set; }
    }

    public partial class SpinResult
    {
        public List<BasicFeatureResult> BasicFeatureResults { get; set; } = new List<BasicFeatureResult>();
        public MultiScatterJackpotResult MultiScatterJackpotResult { get; set; }

        public bool AnyBasicFeaturesHit
        {
            get { return BasicFeatureResults.Any(f => f.IsHit); }
        }

        public bool AnyBasicFeaturesAnticipating
        {
            get { return BasicFeatureResults.Any(f => f.IsAnticipating); }
        }
    }

    public partial class SlotMachine
    {
        /// <summary>
        /// Rolls each active basic feature, and pays the machine's multi-scatter jackpot: the
        /// highest match count that the symbol's count reaches.
        /// </summary>
        partial void PlayBasicFeatures(SpinResult result, double betAmount, User user, SpinOptions spinOptions)
        {
            if (spinOptions.ActiveBasicFeatures != null && spinOptions.ActiveBasicFeatures.Count > 0)
            {
                LCG prng = BonusDraw.Prng(spinOptions.PRNG);
                result.BasicFeatureResults.AddRange(spinOptions.ActiveBasicFeatures.Where(f => f != null).Select(f => f.Play(prng)));
            }

            MultiScatterJackpotConfig jackpots = Config.GetMultiScatterJackpotConfigForMachine(Config.Name);
            if (jackpots == null)
            {
                return;
            }
            int count = result.MachineSymbols.Sum(reel => reel.Count(s => s.Name == jackpots.Symbol));
            int index = -1;
            for (int i = 0; i < jackpots.MatchCounts.Count && i < jackpots.Jackpots.Count; i++)
            {
                if (jackpots.MatchCounts[i] <= count && (index < 0 || jackpots.MatchCounts[i] > jackpots.MatchCounts[index]))
                {
                    index = i;
                }
            }
            if (index < 0)
            {
                return;
            }
            double amount = jackpots.GetJackpot(index, betAmount);
            result.MultiScatterJackpotResult = new MultiScatterJackpotResult { MatchCount = jackpots.MatchCounts[index], JackpotIndex = index, Amount = amount };
            result.Winnings.Add(new WinningJackpot { BetAmount = betAmount, Payout = new Payout { Type = "MultiScatterJackpot", Amount = amount, StaticPayout = true } });
        }
    }
}
