using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// Asks the admin API for the game versions that have a config.
    /// </summary>
    public struct AppConfigVersionListRequest : ITalvirioRequest
    {
        public static Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(AppConfigVersionListResponse)}
        };
    }
}
