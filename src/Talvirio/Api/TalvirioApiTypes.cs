using System;
using System.Collections.Generic;

namespace Talvirio.Api
{
    /// <summary>
    /// The http verb a request is sent with.
    /// </summary>
    public enum TalvirioVerb
    {
        Get,
        Post,
        Put,
        Delete
    }

    /// <summary>
    /// Cancels the pending request it was made for; the reason is logged.
    /// </summary>
    public delegate void TalvirioCancelable(string reason);

    /// <summary>
    /// A request body: a GET sends its properties as query parameters, the other verbs as JSON.
    /// </summary>
    public interface ITalvirioRequest
    {
    }

    /// <summary>
    /// A request with everything needed to send it and to read its reply.
    /// </summary>
    public interface ITalvirioRequestWrapper
    {
        TalvirioVerb Verb { get; }
        bool IsAuthenticated { get; }
        float TimeOut { get; }
        ITalvirioRequest Request { get; }
        Dictionary<int, Type> Responses { get; }
    }

    /// <summary>
    /// The analytics fields a game shares with the rest of the network.
    /// </summary>
    public interface INetworkGameData
    {
        Single TotalSpend { get; }
        Int32 VipTier { get; }
        Int32 Level { get; }
        Double PayerChurnProbability { get; }
        Double MedianWallet { get; }
    }
}
