using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// Request used to get the user's Rocket object.
    /// </summary>
    public struct RocketGetRequest : ITalvirioRequest
    {
        /// <summary>
        /// Only status 200 counts as success.
        /// </summary>
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(RocketNetworkResponse)}
        };   
    }
}
