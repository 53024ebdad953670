/*
 * Server record for a promo code and the shape of its content. PromoCodeResponse keeps payload as
 * a raw string, with integer claimed and available values and string timestamps. PromoCodePayload
 * lists the content fields, holding every number as a double, SchemaVersion and Claimable
 * included, and every time as a string.
 */
using System;

namespace Talvirio.Api.Responses
{
    public struct PromoCodeResponse
    {
        public String id { get; set; }
        public String promoName { get; set; }
        public String promoCode { get; set; }
        public String payload { get; set; }

        public Int32 schemaVersion { get; set; }
        public Int32 claimed { get; set; }
        public Int32 available { get; set; }

        public String startTime { get; set; }
        public String endTime { get; set; }

        public String createdAt { get; set; }
        public String updatedAt { get; set; }
    }

    public struct PromoCodePayload
    {
        public Double SchemaVersion { get; set; }
        public String PromoCode { get; set; }
        public String Type { get; set; }
        public Double Quantity { get; set; }
        public String RewardMessage { get; set; }
        public String LimitTime { get; set; }
        public String LimitUserType { get; set; }
        public String ConsolType { get; set; }
        public Double ConsolQuantity { get; set; }
        public String ConsolMessage { get; set; }
        public Double Claimable { get; set; }

        public String StartTime { get; set; }
        public String EndTime { get; set; }
    }
}
