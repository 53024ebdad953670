using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// A bonus round the game plays as a machine: it has no reels (Config is null, as for
    /// ConsumeOneResourceMachine), a spin takes one of its bet resource and plays the round from
    /// the spin options' PRNG; the views read the outcome from the spin's result.
    /// </summary>
    public abstract class BonusRoundMachine<TConfig> : ISlotMachine where TConfig : MachineConfig
    {
        private readonly List<ISlotFeature> features = new List<ISlotFeature>();

        protected BonusRoundMachine(TConfig config)
        {
            Config = config;
        }

        public TConfig Config { get; private set; }

        SlotConfig ISlotMachine.Config
        {
            get { return null; }
        }

        public virtual Spin Spin(double betAmount, User user, SpinOptions spinOptions)
        {
            spinOptions = spinOptions ?? new SpinOptions();
            SpinResult result = CreateResult();
            result.SpinCost = new Resource { Name = GetBetResourceName(), Count = -1 };
            user.UpdateResource(new Resource { Name = result.SpinCost.Name, Count = -1 });
            Play(result, betAmount, user, spinOptions, BonusDraw.Prng(spinOptions.PRNG));
            return new Spin(betAmount, spinOptions, result);
        }

        protected virtual SpinResult CreateResult()
        {
            return new SpinResult();
        }

        /// <summary>
        /// Plays the round of a spin into its result.
        /// </summary>
        protected virtual void Play(SpinResult result, double betAmount, User user, SpinOptions spinOptions, LCG prng)
        {
        }

        public bool CanSpin(double cost, User user)
        {
            return user.GetResource(GetBetResourceName()).Count >= 1;
        }

        public T GetFeature<T>() where T : class, ISlotFeature
        {
            return features.OfType<T>().FirstOrDefault();
        }

        public void AddFeature(ISlotFeature feature)
        {
            features.Add(feature);
        }

        public string GetMachineIdentifier()
        {
            return Config.MachineCategory;
        }

        public string GetSubmachineName()
        {
            return Config.MachineCategory;
        }

        public string GetBetResourceName()
        {
            return Config.BetResource;
        }

        /// <summary>
        /// A round hands on at once to the machine chosen after it: back to the reels, or on to the
        /// bonus it won.
        /// </summary>
        public virtual bool ShouldAutoSpinInTransition()
        {
            return true;
        }

        public Winning[] GetWinningsForStop(List<int> stops)
        {
            return new Winning[0];
        }
    }

    /// <summary>
    /// An outcome of a bonus table: Multiplier times the bet of RewardType (credits, or a count of
    /// another resource such as EndBonus or FreeSpin), drawn by Weight.
    /// </summary>
    public class BonusPrize
    {
        public BonusPrize()
        {
            RewardType = "Credits";
            Weight = 1;
        }

        public string Asset { get; set; }
        public string RewardType { get; set; }
        public double Multiplier { get; set; }
        public double Weight { get; set; }

        /// <summary>
        /// The prize at a bet: credits scale with the bet, other resources count Multiplier.
        /// </summary>
        public Resource ToResource(double bet)
        {
            return new Resource { Name = RewardType, Count = RewardType == "Credits" ? Multiplier * bet : Multiplier };
        }
    }

    public static class BonusDraw
    {
        /// <summary>
        /// The given PRNG, or one freshly seeded when the game gave none.
        /// </summary>
        public static LCG Prng(LCG given)
        {
            return given ?? new LCG((uint)Environment.TickCount ^ (uint)Guid.NewGuid().GetHashCode());
        }

        /// <summary>
        /// Draws one item by weight; null from an empty or weightless list.
        /// </summary>
        public static T Pick<T>(LCG prng, IList<T> items, Func<T, double> weight)
        {
            double total = items.Sum(weight);
            if (total <= 0)
            {
                return default(T);
            }
            double roll = prng.NextDouble() * total;
            foreach (T item in items)
            {
                roll -= weight(item);
                if (roll < 0)
                {
                    return item;
                }
            }
            return items.Last(i => weight(i) > 0);
        }
    }
}
