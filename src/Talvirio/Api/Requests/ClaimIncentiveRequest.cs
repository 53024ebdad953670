/*
 * Two requests without body fields, one for incentives and one for promo codes. Through
 * TalvirioHandler a 200 reply is parsed into ClaimIncentiveResponse or ClaimPromoCodeResponse, and
 * any other status goes to the error callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct ClaimIncentiveRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(ClaimIncentiveResponse)}
        };
    }

    public struct ClaimPromoCodeRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(ClaimPromoCodeResponse)}
        };
    }
}
