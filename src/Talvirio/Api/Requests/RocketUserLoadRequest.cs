/*
 * Loads a user by one network's credentials, carried through the INetworkData properties. A 200
 * reply is parsed into RocketUserLoadResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct RocketUserLoadRequest : ITalvirioRequest, INetworkData
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(RocketUserLoadResponse)}
        };

        public Int32 AuthNetwork { get; set; }
        public NetworkAuthData AuthData { get; set; }
    }
}
