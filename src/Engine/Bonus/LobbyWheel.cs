using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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

    /// <summary>
    /// The lobby wheel's screen: a tap on SpinButton raises OnSpinClick; StartSpin winds the
    /// wheel up (IsStarting), StopAtReward lands it on a reward's slice; IsIdle once it stopped.
    /// </summary>
    public class LobbyWheel : MonoBehaviour
    {
        public SpinningWheel Wheel;
        public tk2dUIItem SpinButton;
        public tk2dUIItem BackToLobbyButton;
        public CreditView CreditView;
        public float StartSeconds = 0.5f;

        private readonly List<string> rewardTypes = new List<string>();

        public event Action<LobbyWheel> OnSpinClick;

        public bool IsIdle { get; private set; } = true;
        public bool IsStarting { get; private set; }

        private void Start()
        {
            if (SpinButton != null)
            {
                SpinButton.OnClick += () =>
                {
                    if (OnSpinClick != null)
                    {
                        OnSpinClick(this);
                    }
                };
            }
        }

        public void UpdatePayouts(Dictionary<string, double> payouts)
        {
            rewardTypes.Clear();
            rewardTypes.AddRange(payouts.Keys);
            if (Wheel != null)
            {
                Wheel.PopulateWheel(payouts.Values.Select(p => (SpinningWheelSlice)new MegaWheelPayout { BetMultiplier = p }).ToList());
            }
        }

        public void StartSpin()
        {
            IsIdle = false;
            IsStarting = true;
            StartCoroutine(WindUp());
        }

        private IEnumerator WindUp()
        {
            yield return new WaitForSeconds(StartSeconds);
            IsStarting = false;
        }

        public void StopAtReward(string rewardType)
        {
            int index = rewardTypes.IndexOf(rewardType);
            if (Wheel == null || index < 0)
            {
                IsIdle = true;
                return;
            }
            Wheel.SpinWheel(index, () => IsIdle = true);
        }
    }
}
