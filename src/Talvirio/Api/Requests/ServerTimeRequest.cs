/*
 * A request with no body fields, where only a 200 reply is mapped, into ServerTimeResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct ServerTimeRequest : ITalvirioRequest
    {
        public static Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(ServerTimeResponse)}
        };
    }
}
