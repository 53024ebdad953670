using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// An offer round: up to NumPicks offers, each taken or passed; the last one is taken.
    /// </summary>
    public abstract class OfferConfig : MachineConfig
    {
        protected OfferConfig(Stream stream) : base(stream)
        {
        }

        public int NumPicks { get; set; } = 3;
    }

    /// <summary>
    /// Begin (a spin calls it) starts a round at a bet; NextOffer makes an offer, one of the tries;
    /// TakeOffer pays the current offer and ends the round.
    /// </summary>
    public abstract class OfferRoundMachine<TConfig> : BonusRoundMachine<TConfig> where TConfig : OfferConfig
    {
        private LCG prng = BonusDraw.Prng(null);
        private double bet;

        protected OfferRoundMachine(TConfig config) : base(config)
        {
        }

        public int TriesLeft { get; private set; }

        /// <summary>
        /// The current offer's multiple of the bet.
        /// </summary>
        public double CurrentPrize { get; private set; }

        public double CurrentOffer
        {
            get { return CurrentPrize * bet; }
        }

        public void Begin(double betAmount, LCG random)
        {
            bet = betAmount;
            prng = BonusDraw.Prng(random);
            TriesLeft = Config.NumPicks;
            CurrentPrize = 0;
        }

        public double NextOffer()
        {
            if (TriesLeft > 0)
            {
                TriesLeft--;
                CurrentPrize = DrawPrize(prng);
            }
            return CurrentOffer;
        }

        public double TakeOffer(User user)
        {
            double amount = CurrentOffer;
            user.UpdateResource(new Resource { Name = User.CreditsResource, Count = amount });
            TriesLeft = 0;
            return amount;
        }

        protected abstract double DrawPrize(LCG random);

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG random)
        {
            Begin(betAmount, random);
        }
    }

    /// <summary>
    /// Offers drawn by weight from Offers (multiples of the bet).
    /// </summary>
    public class DealNoDealConfig : OfferConfig
    {
        public DealNoDealConfig(Stream stream) : base(stream)
        {
        }

        public List<BonusPrize> Offers { get; set; } = new List<BonusPrize>();
    }

    public class DealNoDealBonusMachine : OfferRoundMachine<DealNoDealConfig>
    {
        public DealNoDealBonusMachine(DealNoDealConfig config) : base(config)
        {
        }

        public double GetLowOffer(double betAmount)
        {
            return Config.Offers.Min(o => o.Multiplier) * betAmount;
        }

        public double GetHighOffer(double betAmount)
        {
            return Config.Offers.Max(o => o.Multiplier) * betAmount;
        }

        protected override double DrawPrize(LCG random)
        {
            return BonusDraw.Pick(random, Config.Offers, o => o.Weight).Multiplier;
        }
    }

    /// <summary>
    /// Bags of BagValues (multiples of the bet); an offer is the sum of two or three of them.
    /// </summary>
    public class MoneyBagsConfig : OfferConfig
    {
        public MoneyBagsConfig(Stream stream) : base(stream)
        {
        }

        public List<double> BagValues { get; set; } = new List<double>();
    }

    public class MoneyBagsBonusMachine : OfferRoundMachine<MoneyBagsConfig>
    {
        public MoneyBagsBonusMachine(MoneyBagsConfig config) : base(config)
        {
        }

        protected override double DrawPrize(LCG random)
        {
            var bags = Config.BagValues.ToList();
            double prize = 0;
            for (int i = 2 + random.Next(2); i > 0 && bags.Count > 0; i--)
            {
                int bag = random.Next(bags.Count);
                prize += bags[bag];
                bags.RemoveAt(bag);
            }
            return prize;
        }
    }

    public enum HiLoChoice
    {
        None,
        Hi,
        Lo
    }

    /// <summary>
    /// How the next card is drawn: None for the first card, Normal at random, OverrideOnce so the
    /// choice is right, OverrideEnd so it is wrong.
    /// </summary>
    public enum HiLoNextFilter
    {
        None,
        Normal,
        OverrideOnce,
        OverrideEnd
    }

    /// <summary>
    /// Higher or lower on cards MinValue to MaxValue: StepMultipliers[n] is the pay, as a multiple
    /// of the bet, of n right choices; TotalPicks weighs how many choices a round lasts.
    /// </summary>
    public class HiLoConfig : MachineConfig
    {
        public HiLoConfig(Stream stream) : base(stream)
        {
        }

        public int MinValue { get; set; } = 2;
        public int MaxValue { get; set; } = 14;
        public List<double> StepMultipliers { get; set; } = new List<double>();
        public Dictionary<int, double> TotalPicks { get; set; } = new Dictionary<int, double>();
    }

    /// <summary>
    /// A choice is right when the next card is strictly higher (Hi) or lower (Lo); a tie is wrong.
    /// </summary>
    public class HiLoBonusMachine : BonusRoundMachine<HiLoConfig>
    {
        private LCG prng = BonusDraw.Prng(null);

        public HiLoBonusMachine(HiLoConfig config) : base(config)
        {
        }

        public List<double> GetRewards(double bet)
        {
            return Config.StepMultipliers.Select(m => m * bet).ToList();
        }

        public double GetReward(int steps, double bet)
        {
            return Config.StepMultipliers.Count == 0 ? 0 : Config.StepMultipliers[Math.Min(steps, Config.StepMultipliers.Count - 1)] * bet;
        }

        /// <summary>
        /// The number of choices of the round; the PRNG given draws the rest of the round.
        /// </summary>
        public int GetTotalPicks(LCG random)
        {
            prng = BonusDraw.Prng(random);
            return BonusDraw.Pick(prng, Config.TotalPicks.ToList(), p => p.Value).Key;
        }

        public bool GetNextValue(int current, HiLoChoice choice, HiLoNextFilter filter, out int next)
        {
            var values = Enumerable.Range(Config.MinValue, Config.MaxValue - Config.MinValue + 1).ToList();
            var right = values.Where(v => IsRight(current, choice, v)).ToList();
            var wrong = values.Except(right).ToList();
            List<int> drawn = filter == HiLoNextFilter.OverrideOnce && right.Count > 0 ? right
                : filter == HiLoNextFilter.OverrideEnd && wrong.Count > 0 ? wrong
                : values;
            next = drawn[prng.Next(drawn.Count)];
            return choice == HiLoChoice.None || IsRight(current, choice, next);
        }

        private static bool IsRight(int current, HiLoChoice choice, int next)
        {
            return choice == HiLoChoice.Hi ? next > current : choice == HiLoChoice.Lo && next < current;
        }
    }

    public class PachinkoReward
    {
        public int Bucket { get; set; }
        public Resource Reward { get; set; }
    }

    /// <summary>
    /// BallCount balls dropped; each bucket a ball falls in grants its prize.
    /// </summary>
    public class PachinkoConfig : MachineConfig
    {
        public PachinkoConfig(Stream stream) : base(stream)
        {
        }

        public int BallCount { get; set; } = 5;
        public List<BonusPrize> Buckets { get; set; } = new List<BonusPrize>();
    }

    public class PachinkoBonusMachine : BonusRoundMachine<PachinkoConfig>
    {
        public PachinkoBonusMachine(PachinkoConfig config) : base(config)
        {
        }

        public int GetBallCount()
        {
            return Config.BallCount;
        }

        /// <summary>
        /// The prize of a ball landing in the bucket, times the ball's multiplier.
        /// </summary>
        public PachinkoReward GetReward(int bucket, double bet, int multiplier)
        {
            Resource reward = Config.Buckets[bucket].ToResource(bet);
            reward.Count *= Math.Max(1, multiplier);
            return new PachinkoReward { Bucket = bucket, Reward = reward };
        }
    }

    /// <summary>
    /// A pyramid climbed level by level: on each level a pick draws one of its prizes; an
    /// EndBonus prize ends the climb. Reaching the top pays the machine's JackpotName progressive
    /// (or JackpotMultiplier times the bet when it holds nothing).
    /// </summary>
    public class PyramidProgressiveConfig : MachineConfig
    {
        public PyramidProgressiveConfig(Stream stream) : base(stream)
        {
        }

        public List<List<BonusPrize>> Levels { get; set; } = new List<List<BonusPrize>>();
        public string JackpotName { get; set; } = "GrandJackpot";
        public double JackpotMultiplier { get; set; }
    }

    /// <summary>
    /// A spin climbs the pyramid: TotalPicks holds each level's pick, WinningResources what was
    /// won, paid to the user.
    /// </summary>
    public class PyramidProgressiveMachine : BonusRoundMachine<PyramidProgressiveConfig>
    {
        public PyramidProgressiveMachine(PyramidProgressiveConfig config) : base(config)
        {
        }

        protected override void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
            result.TotalPicks = new List<object>();
            bool top = true;
            foreach (List<BonusPrize> level in Config.Levels)
            {
                BonusPrize prize = BonusDraw.Pick(prng, level, p => p.Weight);
                Resource reward = prize.ToResource(betAmount);
                result.TotalPicks.Add(new PickRandomResult { Asset = prize.Asset, Reward = reward });
                if (prize.RewardType == "EndBonus")
                {
                    top = false;
                    break;
                }
                result.WinningResources.Add(reward);
            }
            if (top)
            {
                double jackpot = user.GetJackpot(Config.Name, Config.JackpotName);
                user.ResetJackpot(Config.Name, Config.JackpotName);
                result.WinningResources.Add(new Resource { Name = User.CreditsResource, Count = jackpot > 0 ? jackpot : Config.JackpotMultiplier * betAmount });
            }
            user.UpdateResources(result.WinningResources.Select(r => r.DeepCopy()));
        }
    }
}
