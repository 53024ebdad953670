/*
 * Fetching and linking both resolve a 200 reply into the same MarqueeRewardsResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct GetMarqueeRewardsRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(MarqueeRewardsResponse)}
        };
    }

    /// <summary>
    /// Carries PlayerId and Birthday as plain strings, and no format is checked in this struct.
    /// </summary>
    public struct LinkMarqueeRewardsRequest : ITalvirioRequest
    {
        public String PlayerId { get; set; }
        public String Birthday { get; set; }

        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>()
        {
            {(Int32)HttpStatusCode.OK, typeof(MarqueeRewardsResponse)}
        };
    }
}
