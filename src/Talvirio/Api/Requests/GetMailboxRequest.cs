/*
 * Four mailbox requests without body fields. Only GetMailboxRequest expects a parsed body, turning
 * a 200 into GetMailboxResponse. Claiming, hiding and marking all as read expect 204, which
 * TalvirioHandler turns into a NoContentResponse without parsing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// A 200 reply here would not match the map and would be reported as an invalid response code.
    /// </summary>
    public struct ClaimMailRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }

    public struct GetMailboxRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.OK, typeof(GetMailboxResponse)}
        };
    }

    public struct HideMailRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }

    public struct ReadAllMailRequest : ITalvirioRequest
    {
        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }
}
