/*
 * One network's login: its id, its access token and an expiry that may be null.
 */
using System;

namespace Talvirio.Api.Requests
{
    public struct NetworkAuthData
    {
        public String NetworkId { get; set; }
        public String AccessToken { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
