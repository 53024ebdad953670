using System.Collections.Generic;
using UnityEngine.Networking;

namespace BelveTec
{
    /// <summary>
    /// A request to the cloud backend: where it goes, what it posts, its headers, and the reply once
    /// RPConnector has sent it.
    /// </summary>
    public class RPRequest
    {
        public RPRequest(string url, string postData)
        {
            URL = url;
            PostData = postData;
            Headers = new Dictionary<string, string>();
        }

        public string URL { get; private set; }
        public string PostData { get; private set; }
        public Dictionary<string, string> Headers { get; private set; }

        public long ResponseCode { get; private set; }
        public string ResponseText { get; private set; }
        public string Error { get; private set; }

        public void SetHeader(string name, string value)
        {
            Headers[name] = value;
        }

        public void SetResults(UnityWebRequest request)
        {
            ResponseCode = request.responseCode;
            ResponseText = request.downloadHandler != null ? request.downloadHandler.text : null;
            Error = request.error;
        }
    }

    /// <summary>
    /// The signed-in backend user, whose session token RPConnector sends.
    /// </summary>
    public class RPUser
    {
        public static RPUser CurrentUser { get; set; }

        public string SessionToken { get; set; }
    }
}
