/*
 * Response payload carrying the server's current time as a DateTime.
 */
using System;

namespace Talvirio.Api.Responses
{
    public struct ServerTimeResponse : ITalvirioResponse
    {
        public DateTime currentTime { get; set; }
    }
}
