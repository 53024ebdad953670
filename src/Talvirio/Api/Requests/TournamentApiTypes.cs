/*
 * Request shapes for reading and changing a player's credits and for listing games, each with its
 * own map from HTTP status to response type. Only the three write requests carry fields, all with
 * lowercase names, a double credits value and a gameId. The rest are reads without body fields
 * that expect a 200.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// AddCreditsRequest and SetCreditsRequest share the same three fields and differ only in the
    /// response type a 200 is parsed into.
    /// </summary>
    public struct AddCreditsRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(AddCreditsResponse)}
        };
        
        public double credits { get; set; }
        public string gameId { get; set; }
        public string token { get; set; }
    }

    public struct GetCreditsRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(GetCreditsResponse)}
        };
    }

    public struct GetGamesFromSourceRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(GetGamesFromSourceResponse)}
        };
    }

    public struct GetThirdPartyGamesRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(GetThirdPartyGamesResponse)}
        };
    }

    public struct SetCreditsRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(SetCreditsResponse)}
        };

        public double credits { get; set; }
        public string gameId { get; set; }
        public string token { get; set; }
    }

    /// <summary>
    /// A 200 reply here is parsed into SetCreditsResponse, the same type SetCreditsRequest uses.
    /// This request names the customer by customerId instead of sending a token.
    /// </summary>
    public struct CreateCustomerRequest : ITalvirioRequest
    {
        public static readonly Dictionary<int, Type> Responses = new Dictionary<int, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(SetCreditsResponse)}
        };

        public string customerId { get; set; }
        public double credits { get; set; }
        public string gameId { get; set; }
    }
}
