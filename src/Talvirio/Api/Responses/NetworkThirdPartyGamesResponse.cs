/*
 * Response payloads for listing third-party games; the by-source fetch and the general fetch both
 * return a list of entries with an id, URL and token.
 */
using System.Collections.Generic;

namespace Talvirio.Api.Responses
{
    public struct ThirdPartyGameData
    {
        public string id { get; set; }
        public string url { get; set; }
        public string token { get; set; }
    }

    public struct GetGamesFromSourceResponse : ITalvirioResponse
    {
        public List<ThirdPartyGameData> games { get; set; }
    }

    public struct GetThirdPartyGamesResponse : ITalvirioResponse
    {
        public List<ThirdPartyGameData> games { get; set; }
    }
}
