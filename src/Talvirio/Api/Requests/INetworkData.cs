using System;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// One network identity: the network's number and the player's credentials on it.
    /// </summary>
    public interface INetworkData
    {
        Int32 AuthNetwork { get; }
        NetworkAuthData AuthData { get; }
    }
}
