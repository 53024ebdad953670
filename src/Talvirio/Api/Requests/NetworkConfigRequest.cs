using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// Request used to get Rocket network A/B tests.
    /// </summary>
    public struct NetworkConfigRequest : ITalvirioRequest
    {
        /// <summary>
        /// Only status 200 counts as success.
        /// </summary>
        public static Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(NetworkConfigResponse)}
        };
    }
}
