using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// This request is used to receive the global json configuration file used to dictate the game's configuration.
    /// </summary>
    public struct AppConfigRequest : ITalvirioRequest
    {
        /// <summary>
        /// Only status 200 counts as success, and any other status is reported as an error.
        /// </summary>
        public static Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(AppConfigResponse)}
        };
    }
}
