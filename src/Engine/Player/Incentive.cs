using System;
using System.Collections.Generic;

namespace Engine
{
    /// <summary>
    /// A reward the player can collect between its target time and its expiry (UTC), once.
    /// </summary>
    public class Incentive
    {
        public bool Collected;
        public List<Resource> Reward;
        public DateTime CreationTime = DateTime.UtcNow;
        public DateTime TargetTime;
        public DateTime ExpireTime;

        public bool IsExpired
        {
            get { return ExpireTime < DateTime.UtcNow; }
        }

        /// <summary>
        /// An expired incentive can no longer be collected: it is marked collected so that the
        /// pending list drops it.
        /// </summary>
        public virtual void Refresh()
        {
            if (IsExpired)
            {
                Collected = true;
            }
        }

        /// <summary>
        /// Withdraws what the incentive has scheduled (a subclass's notification); the caller marks
        /// it collected or drops it.
        /// </summary>
        public virtual void Clear()
        {
        }

        public virtual Incentive DeepCopy()
        {
            return new Incentive
            {
                Collected = Collected,
                Reward = Reward == null ? null : Reward.DeepCopy(),
                CreationTime = CreationTime,
                TargetTime = TargetTime,
                ExpireTime = ExpireTime,
            };
        }
    }

    /// <summary>
    /// A reward link the player opened: claimed from the server once, with the player's state at
    /// the time.
    /// </summary>
    public class LinkIncentive
    {
        public string LinkId;
        public bool Collected;
        public int DaysSinceLastPlayed;
        public int DaysTenure;
        public bool PayerStatus;
    }
}
