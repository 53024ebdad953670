/*
 * Sends platform requests through one lazily created shared connector, which reads the application
 * and platform keys from config when it is first constructed. SendRequest is a coroutine: it
 * stamps identifying headers onto the request, posts it with all of the request's headers, waits
 * for the response and passes the finished web request back through SetResults.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

namespace BelveTec
{
	public class RPConnector
	{
		protected static RPConnector instance;
		public static RPConnector Instance
		{
			get
			{
				if (instance == null) instance = new RPConnector();
				return instance;
			}
		}

		protected string applicationID;
		protected string platformKey;

		public RPConnector()
		{
			// Get our config settings
			ParseConfig config = PlatformConstants.GetConfig<ParseConfig>();
			// When no config is found, both keys stay null.
			if (config != null)
			{
				applicationID = config.ApplicationKey;
				platformKey = config.DotNetKey;
			}
		}

		public IEnumerator SendRequest(RPRequest request)
		{
			request.SetHeader("X-Parse-Application-Id", applicationID);
            
            string platformHeader = "X-Parse-Windows-Key";
            request.SetHeader(platformHeader, platformKey);

			// The session header is added only when a user is signed in and has a non-empty token.
			if (RPUser.CurrentUser != null && !String.IsNullOrEmpty(RPUser.CurrentUser.SessionToken))
			{
				request.SetHeader("X-Parse-Session-Token", RPUser.CurrentUser.SessionToken);
			}
			
			UnityWebRequest www = UnityWebRequest.Post(request.URL, request.PostData);
            www.downloadHandler = new DownloadHandlerBuffer();
            foreach (KeyValuePair<string, string> header in request.Headers)
			{
                www.SetRequestHeader(header.Key, header.Value);
			}

            yield return www.Send();
			
			request.SetResults(www);
		}
	}

	public class RPCloud
	{
	}
}
