using System;
using System.Collections.Generic;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace Talvirio.Api
{
    /// <summary>
    /// Class to abstract the handling of any web responses from our server.  On a successful reponse, the <see cref="ITalvirioRequestWrapper"/> 's <see cref="ITalvirioRequestWrapper.Responses"/> 
    /// object is used to attempt to deserialize the response from the server.  The deserialized object is then 
    /// called back on the supplied successCallback function.  On failure, a special error object is deserialized and the failCallback function is called.  
    /// 
    /// Responses that cannot be deserialized or are otherwise malformed are sent to the failCallback function as well.
    /// </summary>
    public struct TalvirioHandler
    {
        private readonly Action<ITalvirioResponse> m_onSuccess;
        private readonly Action<ErrorResponse> m_onTimeout;
        private readonly Action<ErrorResponse> m_onError;

        /// <summary>
        /// int.MinValue cannot clash with any HTTP status or with the negative connection codes
        /// handled in OnResponse, so a timeout is always recognisable by its code.
        /// </summary>
        public const int TimeoutErrorCode = int.MinValue;
        /// <summary>
        /// This must stay equal to the literal checked by ErrorResponse.Cancelled, or cancelled
        /// requests will stop being recognised as cancelled.
        /// </summary>
        public const int CancelledErrorCode = -100;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="onSuccess">Success callback.</param>
        /// <param name="onError">Fail callback.</param>
        /// <param name="onTimeout">Timeout callback</param>
        public TalvirioHandler(Action<ITalvirioResponse> onSuccess, Action<ErrorResponse> onError, Action<ErrorResponse> onTimeout)
        {
            m_onSuccess = onSuccess;
            m_onError = onError;
            m_onTimeout = onTimeout;
        }


        /// <summary>
        /// Timeouts go to their own callback rather than the error callback, so callers can handle
        /// them separately, for example by retrying.
        /// </summary>
        public void Timeout()
        {
            var response = new ErrorResponse( TimeoutErrorCode, "Request timed out." );
            m_onTimeout(response);
        }


        /// <summary>
        /// Cancellation is reported through the error callback, and callers tell it apart with
        /// ErrorResponse.Cancelled.
        /// </summary>
        public void Cancelled()
        {
            var response = new ErrorResponse( CancelledErrorCode, "Request cancelled." );
            m_onError(response);
        }


        /// <summary>
        /// The last status code and raw body are passed on unchanged as the error text.
        /// </summary>
        public void ExceedRetries(UnityWebRequest connection)
        {
            var response = new ErrorResponse( (int) connection.responseCode, connection.downloadHandler.text );
            m_onError(response);
        }

        
        /// <summary>
        /// The handling of a request response, including parsing and deserialization of responses from the server.  This method is not intended for
        /// outside usage.  Calls the corresponding success, failure, or state-callback for the handler.
        /// </summary>
        /// <param name="request">The request containing the response dictionary.</param>
        /// <param name="connection">The underlying unity web request object.</param>
        public void OnResponse(ITalvirioRequestWrapper request, UnityWebRequest connection)
        {
            Dictionary<int, Type> responses = request.Responses;

            int responseCode = (int)connection.responseCode;

            // text is null when no body was downloaded. The error branches treat null like an
            // empty body, and the success branch as a failed parse unless NoContentResponse is
            // expected.
            string text = connection.downloadHandler.data == null ? null : connection.downloadHandler.text;

            TalvirioCore.Log("Response text length: " + (text == null ? 0 : text.Length));

            if (connection.isNetworkError)
            {
                var error = new ErrorResponse( 0, "System error." );
                m_onError(error);
                return;
            }

            // This covers 400 to 499, where the body is expected to be an ErrorResponse from the
            // server. Status codes of 500 and above fall through to the later branches.
            if (responseCode >= (int) System.Net.HttpStatusCode.BadRequest && responseCode < (int) System.Net.HttpStatusCode.InternalServerError)
            {
                try
                {
                    // An empty body gives a default ErrorResponse whose Error is null, so it drops
                    // into the generic message below.
                    ErrorResponse error = !string.IsNullOrEmpty( text ) ? JsonConvert.DeserializeObject<ErrorResponse>( text, TalvirioConfig.JsonSettings ) : default( ErrorResponse );

                    // JSON that parses but has no error text is treated the same as JSON that
                    // cannot be parsed.
                    if (string.IsNullOrEmpty(error.Error))
                    {
                        error = new ErrorResponse( responseCode, "Could not deserialize response object: " + text );
                        m_onError(error);
                        return;
                    }

                    m_onError( error );
                }
                catch (Exception)
                {
                    var error = new ErrorResponse( responseCode, "Could not deserialize response object: " + text );
                    m_onError(error);
                }
            }
            else if( responseCode < 0 )
            {
                string error = "Invalid response code";
                switch (responseCode)
                {
                    case -1200:
                        error = "Secure Connection Failed";
                        break;

                    case -1201:
                        error = "Server Certificate Has Bad Date";
                        break;

                    case -1202:
                        error = "Server Certificate Untrusted";
                        break;

                    case -1203:
                        error = "Server Certificate Has Unknown Root";
                        break;

                    case -1204:
                        error = "Server Certificate Not Yet Valid";
                        break;

                    case -1205:
                        error = "Client Certificate Rejected";
                        break;
                }

                var resultError = new ErrorResponse( responseCode, error );
                m_onError(resultError);
            }
            else if( !responses.ContainsKey( responseCode ) )
            {
                var error = new ErrorResponse( responseCode, "Invalid response code. Payload: " + (string.IsNullOrEmpty( text ) ? "null" : text) );

                if( !string.IsNullOrEmpty( text ) )
                {
                    try
                    {
                        ErrorResponse deserializedError = JsonConvert.DeserializeObject<ErrorResponse>( text, TalvirioConfig.JsonSettings );
                        m_onError(string.IsNullOrEmpty(deserializedError.Error) ? error : deserializedError);
                    }
                    catch (Exception)
                    {
                        m_onError(error);
                    }
                }
                else
                {
                    m_onError(error);
                }
            }
            else
            {
                // Check the response type to see if we have a null response.
                ITalvirioResponse resultObject = null;

                // Deserialize the json text into the corresponding response object.
                if ( text != null || responses[ responseCode ] == typeof( NoContentResponse ) )
                {
                    // This lookup cannot fail, because the key was already checked in the branch
                    // above.
                    Type responseType = responses[ responseCode ];
                    // A NoContentResponse is created without parsing, so any body, or none,
                    // counts as success.
                    if ( responseType == typeof( NoContentResponse ) )
                    {
                        resultObject = new NoContentResponse();
                    }
                    else
                    {
                        // Unlike the error paths, this uses Json.NET's default settings. A type
                        // that does not implement ITalvirioResponse becomes null through the as cast
                        // and is reported as a failed parse.
                        try
                        {
                            resultObject = JsonConvert.DeserializeObject( text, responseType ) as ITalvirioResponse;
                        }
                        catch (JsonException)
                        {
                            // A malformed body is reported as a failed parse below.
                        }
                    }

                }

                // deserialization failed.
                if ( resultObject == null )
                {
                    var error = new ErrorResponse( responseCode, "Could not deserialize response object: " + text );
                    m_onError(error);
                }
                else
                {
                    // Finally, we can call back on the original request object with our data.
                    m_onSuccess(resultObject);
                }
            }
        }
    }
}
