// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a sign-in service on this machine. Init and
// login answer on a later frame; login signs in a local player; Graph API calls answer from the
// in-memory graph below; the app link is the link the app was opened with (AppLinkUrl), if any, given once.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface IGraphResult : IResult { }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppRequestResult : IResult { }

    public interface IAccessTokenRefreshResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
    }

    class Result : IGraphResult, ILoginResult, IAppRequestResult, IAccessTokenRefreshResult, IAppLinkResult
    {
        public Result(Dictionary<string, object> result, string error = null)
        {
            ResultDictionary = result;
            Error = error;
            RawResult = global::MiniJSON.Json.Serialize(error == null ? result : new Dictionary<string, object> { { "error", error } });
            Cancelled = result != null && result.ContainsKey("cancelled");
            AccessToken = AccessToken.CurrentAccessToken;
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; private set; }
        public string Url { get; set; }
        public string TargetUrl { get; set; }
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            ExpirationTime = expirationTime;
            Permissions = new List<string>(permissions);
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public sealed class FB
    {
        /// <summary>The local player that login signs in.</summary>
        public static string LocalPlayerId = "10000000000001";
        public static string LocalPlayerFirstName = "Local";
        public static string LocalPlayerLastName = "Player";

        /// <summary>
        /// The graph the API answers from: a path without its leading slash or query, to its object.
        /// Login puts the local player at "me" and empty "data" lists at "me/friends",
        /// "me/apprequests" and "me/likes"; a test may add to them.
        /// </summary>
        public static readonly Dictionary<string, object> Graph = new Dictionary<string, object>();

        static int s_nextId = 1;

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(string appId, string clientToken = null, bool cookie = true, bool logging = true, bool status = true,
            bool xfbml = false, bool frictionlessRequests = true, string authResponse = null, string javascriptSDKLocale = "en_US",
            HideUnityDelegate onHideUnity = null, InitDelegate onInitComplete = null)
        {
            // Only onInitComplete is used; the app id, client token, onHideUnity and the other
            // options are ignored in this stub.
            VendorFrames.Later(() =>
            {
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>
        /// Empty in this stub; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogPurchase(float logPurchase)
        {
            // Only writes to the Unity log in this stub; the SDK sends the purchase as an app
            // event.
            UnityEngine.Debug.Log("FB.LogPurchase " + logPurchase);
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            VendorFrames.Later(() =>
            {
                string token = "local-" + Guid.NewGuid().ToString("N");
                AccessToken.CurrentAccessToken = new AccessToken(token, LocalPlayerId, DateTime.UtcNow.AddDays(60), permissions);
                Graph["me"] = new Dictionary<string, object>
                {
                    { "id", LocalPlayerId },
                    { "first_name", LocalPlayerFirstName },
                    { "last_name", LocalPlayerLastName },
                    { "name", LocalPlayerFirstName + " " + LocalPlayerLastName }
                };
                foreach (string edge in new[] { "me/friends", "me/apprequests", "me/likes" })
                {
                    if (!Graph.ContainsKey(edge))
                    {
                        Graph[edge] = new Dictionary<string, object> { { "data", new List<object>() } };
                    }
                }
                if (callback != null)
                {
                    callback(new Result(new Dictionary<string, object>
                    {
                        { "access_token", token },
                        { "user_id", LocalPlayerId },
                        { "granted_permissions", string.Join(",", permissions) }
                    }));
                }
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
        {
            // formData is ignored, so a POST carries no fields. The answer is computed at the
            // call, from the graph as it stands then, although the callback comes on a later
            // frame.
            Result result = Answer(query.TrimStart('/').Split('?')[0], method);
            VendorFrames.Later(() =>
            {
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        static Result Answer(string path, HttpMethod method)
        {
            if (!IsLoggedIn)
            {
                return new Result(null, "An active access token must be used to query information about the current user.");
            }
            object node;
            if (method == HttpMethod.GET && Graph.TryGetValue(path, out node))
            {
                return new Result((Dictionary<string, object>)node);
            }
            int slash = path.LastIndexOf('/');
            string id = path.Substring(slash + 1);
            if (method == HttpMethod.GET && slash > 0 && Graph.TryGetValue(path.Substring(0, slash), out node))
            {
                // An edge with an id after it: the edge's entries with that id.
                var list = (List<object>)((Dictionary<string, object>)node)["data"];
                // For example, GET "me/friends/42" is not itself a key, but "me/friends" is, so
                // the answer lists that edge's entries whose id is "42".
                return new Result(new Dictionary<string, object> { { "data", list.FindAll(e => Equals(Id(e), id)) } });
            }
            if (method == HttpMethod.DELETE)
            {
                // DELETE removes the path as a key and every list entry whose id equals the whole
                // path; it succeeds only if something was removed.
                int removed = Graph.Remove(path) ? 1 : 0;
                foreach (object value in Graph.Values)
                {
                    object data;
                    if (((Dictionary<string, object>)value).TryGetValue("data", out data) && data is List<object>)
                    {
                        removed += ((List<object>)data).RemoveAll(e => Equals(Id(e), path));
                    }
                }
                if (removed > 0)
                {
                    return new Result(new Dictionary<string, object> { { "success", true } });
                }
            }
            // Every POST ends here as an error in this stub, unlike the Graph API.
            return new Result(null, "Unsupported " + method + " request for " + path);
        }

        static object Id(object entry)
        {
            object id;
            ((Dictionary<string, object>)entry).TryGetValue("id", out id);
            return id;
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            // No dialog is shown here, so a request without recipients is a cancelled one.
            var recipients = to == null ? new List<object>() : new List<object>(to);
            var result = recipients.Count == 0
                ? new Result(new Dictionary<string, object> { { "cancelled", true } })
                : new Result(new Dictionary<string, object> { { "request", (s_nextId++).ToString() }, { "to", recipients } });
            VendorFrames.Later(() =>
            {
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        /// <summary>The link the app was opened with, null where it was not opened from a link.</summary>
        public static string AppLinkUrl;

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            // Given once: the app was opened by the link once.
            string url = AppLinkUrl;
            AppLinkUrl = null;
            VendorFrames.Later(() => callback(new Result(new Dictionary<string, object>()) { Url = url }));
        }

        public sealed class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                VendorFrames.Later(() => callback(new Result(new Dictionary<string, object>())));
            }

            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback)
            {
                // Gives back the stored token unchanged; the SDK asks the server for a refreshed
                // one.
                VendorFrames.Later(() => callback(IsLoggedIn
                    ? new Result(new Dictionary<string, object> { { "access_token", AccessToken.CurrentAccessToken.TokenString } })
                    : new Result(null, "No current access token")));
            }
        }
    }
}

namespace Facebook.Unity.Settings
{
    public class FacebookSettings
    {
        public static string ClientToken
        {
            // Always empty in this stub; the SDK returns the client token set in the Facebook
            // settings.
            get { return string.Empty; }
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }
    }
}
