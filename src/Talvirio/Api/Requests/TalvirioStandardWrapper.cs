using System;
using System.Collections.Generic;

namespace Talvirio.Api.Requests
{
    /// <summary>
    /// Wrapper to be used for all new generic API requests going forward.  
    /// </summary>
    public struct TalvirioStandardWrapper : ITalvirioRequestWrapper
    {
        /// <summary>
        /// : this() is needed because a struct's auto-properties must be initialised before their
        /// setters can be called.
        /// </summary>
        public TalvirioStandardWrapper( TalvirioVerb verb, ITalvirioRequest request, Dictionary<int, Type> responses, bool authenticated, float timeOut)
            : this()
        {
            Verb = verb;
            Request = request;
            // The dictionary is kept by reference, and the request types share static instances,
            // so changing it affects every request of that type.
            Responses = responses;
            IsAuthenticated = authenticated;
            TimeOut = timeOut;
        }

        /// <summary>
        /// The http verb assigned to the request.
        /// </summary>
        public TalvirioVerb Verb { get; private set; }

        /// <summary>
        /// Is the request authenticated using the Access token.
        /// </summary>
        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// The timeout for the request.
        /// </summary>
        public float TimeOut { get; private set; }

        /// <summary>
        /// The request interface.
        /// </summary>
        public ITalvirioRequest Request { get; private set; }

        /// <summary>
        /// Response that maps response codes to a deserialized type.
        /// </summary>
        public Dictionary<int, Type> Responses { get; private set; }
    }
}
