/*
 * User record that RocketGetRequest, RocketIdentifyRequest and RocketSaveRequest map a 200 reply
 * to. It holds ids, a session token, an app list, timestamps, NetworkGameData keyed by string and
 * the linked network ids.
 */
using System;
using System.Collections.Generic;
using Talvirio.Api.Requests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talvirio.Api.Responses
{
    // Rocket network response
    public class RocketNetworkResponse : ITalvirioResponse
    {
        public string Id { get; set; }
        public string CannonicalId { get; set; }
        public string SessionToken { get; set; }

        public string[] Apps { get; set; }
        public Dictionary<string, NetworkGameData> NetworkData { get; set; }
        public NetworkId[] NetworkIds { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }


        /// <summary>
        /// Pairs a Network number with that network's Id, and EMAIL is the constant 0 to compare
        /// Network against.
        /// </summary>
        public struct NetworkId
        {
            public const Int32 EMAIL = 0;
            public Int32 Network { get; set; }
            public string Id { get; set; }
        }
    }
}
