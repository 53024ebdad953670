using System;
using Talvirio.Api.Requests;

namespace Talvirio.Api.Responses
{
    /// <summary>
    /// This response is returned to the client if an error occurred that is not explicitly handled by another response type.
    /// </summary>
    public struct ErrorResponse : ITalvirioResponse
    {
        /// <summary>
        /// : this() lets the struct's auto-properties be assigned inside the constructor.
        /// </summary>
        public ErrorResponse(int code, string error) : this()
        {
            Code = code;
            Error = error;
        }


        /// <summary>
        /// The response code.
        /// </summary>
        public Int32 Code { get; set; }

        /// <summary>
        /// The response error.
        /// </summary>
        public String Error { get; set; }

        /// <summary>
        /// Read-only Helper property to indicate that a pending request was cancelled.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                // This must stay equal to TalvirioHandler.CancelledErrorCode.
                return Code == -100;
            }
        }
    }
}
