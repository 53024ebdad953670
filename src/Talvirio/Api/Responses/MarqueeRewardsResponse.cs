/*
 * Reward account state: PlayerId and Level as strings, tier-point and comp balances as integers,
 * and effective and expiration dates.
 */
using System;

namespace Talvirio.Api.Responses
{
    public struct MarqueeRewardsResponse : ITalvirioResponse
    {
        public String PlayerId { get; set; }
        public String Level { get; set; }
        public Int32 TierPointsBalance { get; set; }
        public Int32 CompsBalance { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime ExpirationDate { get; set; }
    }
}
