/*
 * Sends the game state as one opaque string together with a session identifier and a Migrated
 * flag. A 200 reply becomes RocketUserSaveResponse.
 */
using Talvirio.Api.Responses;
using System;
using System.Collections.Generic;
using System.Net;

namespace Talvirio.Api.Requests
{
    public struct RocketUserSaveRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(RocketUserSaveResponse)}
        };

        public string GameData { get; set; }
        public string SessionIdentifier { get; set; }
        public bool Migrated { get; set; }
    }
}
