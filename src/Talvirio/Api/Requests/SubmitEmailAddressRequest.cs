/*
 * Submits one email address. Success is a 204, answered with a NoContentResponse that is built
 * without reading the body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Talvirio.Api.Responses;

namespace Talvirio.Api.Requests
{
    public struct SubmitEmailAddressRequest : ITalvirioRequest
    {
        public String Email { get; set; }

        public static readonly Dictionary<Int32, Type> Responses = new Dictionary<Int32, Type>
        {
            {(Int32)HttpStatusCode.NoContent, typeof(NoContentResponse)}
        };
    }
}
