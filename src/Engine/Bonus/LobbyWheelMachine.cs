using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Machine
{
    /// <summary>
    /// The result of a lobby wheel spin: the slice landed (its RewardType names it, Amount is its
    /// pay) and the credits granted.
    /// </summary>
    public class LobbyWheelResult
    {
        public Payout WheelReward { get; set; }
        public double CreditGain { get; set; }
    }

    /// <summary>
    /// The lobby's wheel: rewards[i] is slice i (Name its reward type, Count its weight),
    /// payouts[i] its credits. A spin takes one of the user's wheel spins (SpinAmountKey).
    /// </summary>
    public class LobbyWheelMachine
    {
        public const string SpinAmountKey = "LobbyWheelSpins";

        private readonly List<Payout> slices;
        private readonly List<double> weights;
        private readonly LCG prng;

        public LobbyWheelMachine(List<Resource> rewards, List<double> payouts, LCG prng, User user)
        {
            User = user;
            this.prng = BonusDraw.Prng(prng);
            payouts = payouts ?? new List<double>();
            slices = rewards.Select((r, i) => new Payout { Type = "Wheel", RewardType = r.Name, Amount = i < payouts.Count ? payouts[i] : 0 }).ToList();
            weights = rewards.Select(r => r.Count).ToList();
        }

        protected User User { get; private set; }

        /// <summary>
        /// Each slice's credits by reward type, in slice order.
        /// </summary>
        public Dictionary<string, double> GetPayoutMap()
        {
            var map = new Dictionary<string, double>();
            foreach (Payout slice in slices)
            {
                map[slice.RewardType] = slice.Amount;
            }
            return map;
        }

        public virtual bool CanSpin()
        {
            return User.GetResource(SpinAmountKey).Count >= 1;
        }

        /// <summary>
        /// Lands a slice by weight and grants its credits; null when the wheel cannot spin.
        /// </summary>
        public LobbyWheelResult Spin()
        {
            if (!CanSpin() || slices.Count == 0)
            {
                return null;
            }
            UseSpin();
            int index = BonusDraw.Pick(prng, Enumerable.Range(0, slices.Count).ToList(), i => weights[i]);
            Payout slice = slices[index];
            User.UpdateResource(new Resource { Name = User.CreditsResource, Count = slice.Amount });
            return new LobbyWheelResult { WheelReward = slice, CreditGain = slice.Amount };
        }

        protected virtual void UseSpin()
        {
            User.UpdateResource(new Resource { Name = SpinAmountKey, Count = -1 });
        }
    }

    /// <summary>
    /// The wheel that stands for the timed bonus: it spins when the bonus is due (which it
    /// collects), or on a wheel spin the user holds.
    /// </summary>
    public class LobbyDailyBonusWheelMachine : LobbyWheelMachine
    {
        public LobbyDailyBonusWheelMachine(List<Resource> rewards, List<double> payouts, LCG prng, User user)
            : base(rewards, payouts, prng, user)
        {
        }

        private bool BonusDue
        {
            get { return DateTime.Now - User.LastCollection > TimeSpan.FromMinutes(User.DailyBonusMinuteDuration); }
        }

        public override bool CanSpin()
        {
            return BonusDue || base.CanSpin();
        }

        protected override void UseSpin()
        {
            if (BonusDue)
            {
                User.LastCollection = DateTime.Now;
            }
            else
            {
                base.UseSpin();
            }
        }
    }
}
