/*
 * Outcomes of claiming an incentive or a promo code. Reward amounts and experiment names and
 * values arrive as strings, and a promo claim nests the full PromoCodeResponse record.
 */
using System;

namespace Talvirio.Api.Responses
{
    public struct ClaimIncentiveResponse : ITalvirioResponse
    {
        public String Response { get; set; }
        public String Text { get; set; }
        public String RewardResource { get; set; }
        public String RewardAmount { get; set; }
        public String ExperimentNames { get; set; }
        public String ExperimentValues { get; set; }
    }

    public struct ClaimPromoCodeResponse : ITalvirioResponse
    {
        public String Response { get; set; }
        public PromoCodeResponse PromoCode { get; set; }
    }
}
