using Talvirio.Api.Responses;
using System;
using System.Collections.Generic;
using System.Net;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// This request is used to link multiple ids created by the same user.  If any of the supplied authentication data does not resolve to
    /// an existing user, a new user will be created and linked with the data.
    /// </summary>
    public struct RocketIdentifyRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(RocketNetworkResponse)}
        };

        /// <summary>
        /// Each entry is one network identity to link to the same user.
        /// </summary>
        public NetworkData[] Ids { get; set; }

        public struct NetworkData : INetworkData
        {
            public Int32 AuthNetwork { get; set; }
            public NetworkAuthData AuthData { get; set; }
        }
    }
}
