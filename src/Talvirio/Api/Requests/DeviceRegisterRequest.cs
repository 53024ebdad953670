using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct DeviceRegisterRequest : ITalvirioRequest
    {
        /// <summary>
        /// Only status 200 counts as success, and its body must parse as a DeviceRegisterResponse.
        /// </summary>
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>()
        {
            {(Int32)HttpStatusCode.OK, typeof(DeviceRegisterResponse)}
        };

        /// <summary>
        /// The player's push token for notifications.
        /// </summary>
        public String PushToken { get; set; }

        /// <summary>
        /// The build version.
        /// </summary>
        public String AppVersion { get; set; }

        /// <summary>
        /// The build platform.
        /// </summary>
        public String AppPlatform { get; set; }
    }
}
