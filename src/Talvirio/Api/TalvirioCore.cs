using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talvirio.Api.Requests;
using Engine;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using ICSharpCode.SharpZipLib.Zip;

namespace Talvirio.Api
{
    /// <summary>
    /// The public facing API for Talvirio. API calls to the server should all be made here.
    /// </summary>
    public static class TalvirioCore
    {
        private static Runner s_requestRunner;

        /// <summary>
        /// Constant describing the client version.
        /// </summary>
        public const string ClientVersion = "1.0";

        private static readonly System.Text.Encoding s_jsonEncoding = System.Text.Encoding.UTF8;

        private const string Platform = "Android";

        private static readonly string s_userAgent = "Talvirio Unity " + Application.unityVersion + " Client " + PlatformConstants.GAME_VERSION + "/" + ClientVersion + " " + Platform;

        /// <summary>
        /// The cache manager for files stored on the device
        /// </summary>
        public static LocalFileCache Cache { get; private set; }

        /// <summary>
        /// The configuration for APIs
        /// </summary>
        public static TalvirioConfig Config
        {
            get
            {
                TalvirioConfig config = PlatformConstants.GetConfig<TalvirioConfig>();
                if (config == null)
                {
                    throw new Exception("TalvirioConfig not defined in PlatformConstants!");
                }

                return config;
            }
        }

        /// <summary>
        /// Start up the Talvirio Core system
        /// </summary>
        public static void Start()
        {
            Log("Starting Talvirio Core");

            var obj = new GameObject("TalvirioRunner");
            s_requestRunner = obj.AddComponent<Runner>();

            if (Application.isPlaying)
            {
                UnityEngine.Object.DontDestroyOnLoad(s_requestRunner);
            }

            // Set up the file caches
            Cache = new LocalFileCache();
        }

        /// <summary>
        /// Logs the given string
        /// </summary>
        /// <param name="log"></param>
        public static void Log(string log)
        {
#if UNITY_EDITOR
            Debug.Log(log);
#endif
        }

        /// <summary>
        /// Gets the default headers for all requests
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> GetHeaders()
        {
            var headers = new Dictionary<string, string>
            {
                {"Content-Type", "application/json"},
                {"x-user-agent", s_userAgent},
                {"x-rocket-app-id", TalvirioCore.Config.AppId},
            };

            if (UserManager.Instance.User != null)
            {
                headers.Add("x-rocket-support-id", UserManager.Instance.User.UserID);
            }

            if (RocketNetwork.SessionToken != null)
            {
                headers.Add("x-rocket-session-id", RocketNetwork.SessionToken);
            }

            return headers;
        }

        /// <summary>
        /// Sends the given Type/URL (with optional request object as a query params if needed)
        /// </summary>
        public static TalvirioCancelable SendRequest(string url, ITalvirioRequestWrapper requestWrapperData, TalvirioHandler handler)
        {
            var requestGenerator = new WebRequestGenerator(url, requestWrapperData);

            if (requestWrapperData.IsAuthenticated)
            {
                return s_requestRunner.QueueAuthenticated(requestGenerator, handler);
            }
            else
            {
                return s_requestRunner.Queue(requestGenerator, handler);
            }
        }

        /// <summary>
        /// Calculates the appropriate exponential backoff count (time in seconds to back off) for a retry.
        /// </summary>
        /// <param name="retries"></param>
        /// <param name="cap"></param>
        /// <returns></returns>
        public static int CalculateExponentialBackoff(int retries, int cap = Int32.MaxValue)
        {
            return Math.Min(1 << Math.Max(Math.Min(retries - 1, 31), 0), cap);
        }

        /// <summary>
        /// Object containing access to various API definitions
        /// </summary>
        public static class Api
        {
            /// <summary>
            /// Tells the server to identify an account
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable IdentifyRocketAccount(RocketIdentifyRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/accounts/identify";

                return SendInternal(url, TalvirioVerb.Post, request, RocketIdentifyRequest.Responses, handler, timeout, false);
            }

            /// <summary>
            /// Saves a secure account to the server via the API
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable SaveRocketAccount(RocketSaveRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/accounts/save";

                return SendInternal(url, TalvirioVerb.Post, request, RocketSaveRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable GetRocketAccount(TalvirioHandler handler)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/accounts/me";

                return SendInternal(url, TalvirioVerb.Get, new RocketGetRequest(), RocketGetRequest.Responses, handler, -1.0f, true);
            }

            public static TalvirioCancelable SubmitEmailAddress(SubmitEmailAddressRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/accounts/email";

                return SendInternal(url, TalvirioVerb.Post, request, SubmitEmailAddressRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to register this device with the server
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable RegisterDevice(DeviceRegisterRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                // If this device is already registered, then we should use a put.
                var verb = TalvirioVerb.Post;
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/devices";
                string installationId = TalvirioCore.Cache.Data.InstallationId;

                if (!string.IsNullOrEmpty(installationId))
                {
                    verb = TalvirioVerb.Put;
                    url += "/" + installationId;
                }

                return SendInternal(url, verb, request, DeviceRegisterRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to claim an incentive for this user
            /// </summary>
            /// <param name="linkId"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable ClaimIncentive(string linkId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/incentives/links/" + linkId;
                return SendInternal(url, TalvirioVerb.Put, new ClaimIncentiveRequest(), ClaimIncentiveRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable LinkMarqueeRewards(LinkMarqueeRewardsRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/marquee/link";
                return SendInternal(url, TalvirioVerb.Post, request, LinkMarqueeRewardsRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable GetMarqueeRewards(string playerId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/marquee/info/" + playerId;
                return SendInternal(url, TalvirioVerb.Get, new GetMarqueeRewardsRequest(), GetMarqueeRewardsRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to get the leaderboard for the given bracket
            /// </summary>
            /// <param name="bracket"></param>
            /// <param name="gameUserId"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable GetTournamentLeaderboard(string bracket, string gameUserId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/tournaments/" + bracket + "/" + gameUserId;
                return SendInternal(url, TalvirioVerb.Get, new GetTournamentLeaderboardRequest(), GetTournamentLeaderboardRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Updates the given bracket score
            /// </summary>
            /// <param name="bracket"></param>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable UpdateTournamentScore(string bracket, UpdateTournamentScoreRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/tournaments/" + bracket + "/results";
                return SendInternal(url, TalvirioVerb.Post, request, UpdateTournamentScoreRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to get a tournament player for a given user id... AKA gameUserId.
            /// </summary>
            /// <param name="gameUserId"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable GetTournamentPlayer(string gameUserId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/tournaments/players/" + gameUserId;
                return SendInternal(url, TalvirioVerb.Get, new GetTournamentPlayerRequest(), GetTournamentPlayerRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to create a tournament player
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable CreateTournamentPlayer(CreateTournamentPlayerRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/tournaments/players";
                return SendInternal(url, TalvirioVerb.Post, request, CreateTournamentPlayerRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Updates a tournament player
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable UpdateTournamentPlayer(UpdateTournamentPlayerRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                var userId = request.TournamentPlayer.GameUserId;
                var playerParams = request.TournamentPlayer;
                playerParams.GameUserId = null;
                request.TournamentPlayer = playerParams;
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/tournaments/players/" + userId;
                return SendInternal(url, TalvirioVerb.Put, request, UpdateTournamentPlayerRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to the server to get a User from a provided user ID, from the Talvirio accounts server.
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable GetRemoteUser(RocketUserLoadRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/login";

                return SendInternal(url, TalvirioVerb.Post, request, RocketUserLoadRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to create a remote User from the provided user ID, from the Talvirio accounts server.
            /// </summary>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable CreateRemoteUser(RocketUserLoadRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/users";

                return SendInternal(url, TalvirioVerb.Post, request, RocketUserLoadRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to update a remote User from the provided user ID, from the Talvirio accounts server.
            /// </summary>
            /// <param name="userId"></param>
            /// <param name="request"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable SaveRemoteUser(string userId, RocketUserSaveRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/users/" + userId;

                return SendInternal(url, TalvirioVerb.Put, request, RocketUserSaveRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to get mail for this player
            /// </summary>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable GetMailbox(TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/messages";
                return SendInternal(url, TalvirioVerb.Get, new GetMailboxRequest(), GetMailboxRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to mark all current mail as read
            /// </summary>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable ReadAllMail(TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/messages/readAll";
                return SendInternal(url, TalvirioVerb.Post, new ReadAllMailRequest(), ReadAllMailRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to claim the attachment of this mail
            /// </summary>
            /// <param name="id"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable ClaimMail(string id, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/messages/" + id + "/claim";
                return SendInternal(url, TalvirioVerb.Post, new ClaimMailRequest(), ClaimMailRequest.Responses, handler, timeout, true);
            }

            /// <summary>
            /// Sends a request to mark mail as hidden.
            /// </summary>
            /// <param name="id"></param>
            /// <param name="handler"></param>
            /// <param name="timeout"></param>
            /// <returns>returns an optional <see cref="TalvirioCancelable"/> which represents the pending request</returns>
            public static TalvirioCancelable HideMail(string id, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/messages/" + id + "/hide";
                return SendInternal(url, TalvirioVerb.Post, new HideMailRequest(), HideMailRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable GetThirdPartyGames(string customerServiceId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/games/" + customerServiceId;
                return SendInternal(url, TalvirioVerb.Get, new GetThirdPartyGamesRequest(), GetThirdPartyGamesRequest.Responses, handler, timeout, false);
            }

            public static TalvirioCancelable GetGamesFromSource(string source, string customerServiceId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/games/" + source + "/" + customerServiceId;
                return SendInternal(url, TalvirioVerb.Get, new GetGamesFromSourceRequest(), GetGamesFromSourceRequest.Responses, handler, timeout, false);
            }

            public static TalvirioCancelable GetCredits(string userId, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/customers/" + userId;
                return SendInternal(url, TalvirioVerb.Get, new GetCreditsRequest(), GetCreditsRequest.Responses, handler, timeout, false);
            }

            public static TalvirioCancelable SetCredits(string userId, string specificGameId, double amount, string genToken, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/customers/" + userId + "/setCredits";
                Debug.Log("SetCredits url " + url);
                return SendInternal(url, TalvirioVerb.Put, new SetCreditsRequest() { credits = amount, gameId = specificGameId, token = genToken }, SetCreditsRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable InitCustomer(string userId, string specificGameId, double amount, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/customers/initCustomer";
                Debug.Log("InitCustomer url " + url);
                return SendInternal(url, TalvirioVerb.Put, new CreateCustomerRequest() { customerId = userId, credits = amount, gameId = specificGameId }, SetCreditsRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable AddCredits(string userId, string specificGameId, double amount, string genToken, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/customers/" + userId + "/addCredits";
                return SendInternal(url, TalvirioVerb.Put, new AddCreditsRequest() { credits = amount, gameId = specificGameId, token = genToken }, AddCreditsRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable ClaimPromo(string promoCode, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/promoCodes/" + promoCode + "/claim";
                return SendInternal(url, TalvirioVerb.Get, new ClaimPromoCodeRequest(), ClaimPromoCodeRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable GetAppConfig(int lastRevision, string version, TalvirioHandler handler, string source = "", float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/config/" + version + "?lastRevision=" + lastRevision;
                return SendInternal(url, TalvirioVerb.Get, new AppConfigRequest(), AppConfigRequest.Responses, handler, timeout, false);
            }
			
			public static TalvirioCancelable GetAppConfigList(TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/admin/config/getVersionList";
                return SendInternal(url, TalvirioVerb.Get, new AppConfigVersionListRequest(), AppConfigVersionListRequest.Responses, handler, timeout, false);
            }

            public static TalvirioCancelable GetServerTime(TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/1/time/current";
                return SendInternal(url, TalvirioVerb.Get, new ServerTimeRequest(), ServerTimeRequest.Responses, handler, timeout, false);
            }

            public static TalvirioCancelable GetNetworkConfig(TalvirioHandler handler)
            {
                string url = FormatS3LinkForCacheBusting(PlatformConstants.REMOTE_BASE + "/CrossGameConfig/1/CrossGameConfig.txt");
                return SendInternal(url, TalvirioVerb.Get, new NetworkConfigRequest(), NetworkConfigRequest.Responses, handler, -1.0f, false);
            }

            public static TalvirioCancelable VerifyApplePurchase(VerifyApplePurchaseRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/2/purchases/verify/apple";

                return SendInternal(url, TalvirioVerb.Post, request, VerifyApplePurchaseRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable VerifyGooglePurchase(VerifyGooglePurchaseRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/2/purchases/verify/google";

                return SendInternal(url, TalvirioVerb.Post, request, VerifyGooglePurchaseRequest.Responses, handler, timeout, true);
            }

            public static TalvirioCancelable VerifyAmazonPurchase(VerifyAmazonPurchaseRequest request, TalvirioHandler handler, float timeout = -1.0f)
            {
                string url = TalvirioCore.Config.ServerBaseUrl + "/2/purchases/verify/amazon";

                return SendInternal(url, TalvirioVerb.Post, request, VerifyAmazonPurchaseRequest.Responses, handler, timeout, true);
            }

            private static string FormatS3LinkForCacheBusting(string url)
            {
                // Add a timestamp to the request to ensure no dirty caching occurs.
                var timestamp = (int) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                return url + "?t=" + timestamp;
            }

            private static TalvirioCancelable SendInternal(string url, TalvirioVerb verb, ITalvirioRequest request, Dictionary<int, Type> responses, TalvirioHandler handler, float timeout, bool authenticated)
            {
                bool network = !Util.NetworkAvailable();
                bool talvirioCutoff = UserManager.Instance.GetExperiment("TalvirioShutoff") == 1;

                if (network || talvirioCutoff)
                {
                    handler.Cancelled();
                    return new TalvirioCancelable((s) => { });
                }

                timeout = timeout <= 0.0f ? TalvirioCore.Config.DefaultTimeout : timeout;
                var wrapper = new TalvirioStandardWrapper(verb, request, responses, authenticated, timeout);

                return SendRequest(url, wrapper, handler);
            }
        }

        /// <summary>
        /// Generates a <see cref="UnityWebRequest"/> and associated data for that request. By doing this
        /// we ensure that we have a fresh connection ready for each retry attempt.
        /// </summary>
        private struct WebRequestGenerator
        {
            private ITalvirioRequestWrapper m_requestWrapperData;
            private byte[] m_bytes;
            private string m_url;

            public WebRequestGenerator(string url, ITalvirioRequestWrapper requestWrapperData) : this()
            {
                Url = url;
                RequestWrapperData = requestWrapperData;

                if (requestWrapperData.Verb == TalvirioVerb.Get)
                {
                    BuildGetUrl();
                }
                else
                {
                    SerializeJson();
                }
            }

            public UnityWebRequest WebConnection
            {
                get
                {
                    UnityWebRequest webRequest;
                    switch (RequestWrapperData.Verb)
                    {
                        case TalvirioVerb.Get:
                            webRequest = UnityWebRequest.Get(Url);
                            webRequest.SetRequestHeader("Content-Type", "application/json");
                            break;
                        case TalvirioVerb.Post:
                            webRequest = new UnityWebRequest(Url)
                            {
                                uploadHandler = new UploadHandlerRaw(m_bytes),
                                downloadHandler = new DownloadHandlerBuffer(),
                                method = "POST"
                            };
                            webRequest.SetRequestHeader("Content-Type", "application/json");
                            break;
                        case TalvirioVerb.Put:
                            webRequest = UnityWebRequest.Put(Url, m_bytes);
                            webRequest.SetRequestHeader("Content-Type", "application/json");
                            break;
                        case TalvirioVerb.Delete:
                            webRequest = UnityWebRequest.Delete(Url);
                            webRequest.SetRequestHeader("Content-Type", "application/json");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    foreach (var kvp in GetHeaders())
                    {
                        webRequest.SetRequestHeader(kvp.Key, kvp.Value);
                    }

                    return webRequest;
                }
            }

            public ITalvirioRequestWrapper RequestWrapperData
            {
                get { return m_requestWrapperData; }
                private set { m_requestWrapperData = value; }
            }

            public string Url
            {
                get { return m_url; }
                private set { m_url = value; }
            }

            private void SerializeJson()
            {
                var json = JsonConvert.SerializeObject(RequestWrapperData.Request, Formatting.None, TalvirioConfig.JsonSettings);

                Log("Json request: " + json);
                m_bytes = s_jsonEncoding.GetBytes(json);
                Log("Request payload size: " + (m_bytes.Length > 1024 ?
                    m_bytes.Length / 1024.0f + " kilobytes" :
                    m_bytes.Length + " bytes"));
            }

            private void BuildGetUrl()
            {
                var request = RequestWrapperData.Request;
                var builder = new StringBuilder(Url);

                bool isFirst = true;
                foreach (var propertyInfo in request.GetType().GetProperties())
                {
                    if (isFirst)
                    {
                        builder.Append("?");
                        isFirst = false;
                    }
                    else
                    {
                        builder.Append("&");
                    }

                    builder.Append(WWW.EscapeURL(propertyInfo.Name));
                    builder.Append("=");

                    // first get the value....
                    object val = propertyInfo.GetValue(request, null);
                    string str;

                    // ...so we can customize how its converted to string
                    if (val is DateTime)
                    {
                        var date = (DateTime) val;

                        if (date.Kind == DateTimeKind.Unspecified)
                        {
                            throw new Exception("DateTimeKind must be specified when sending to the server.");
                        }

                        str = date.ToString("o");
                    }
                    else
                    {
                        str = val.ToString();
                    }

                    builder.Append(WWW.EscapeURL(str));
                }

                Url = builder.ToString();
                Log("GET Url: " + Url);
            }
        }

        /// <summary>
        /// Runner used to send most requests
        /// </summary>
        private class Runner : MonoBehaviour
        {
            /// <summary>
            /// Max number of requests that can be pending authentication.
            /// </summary>
            private static int MaxPendingAuthenticationRequests = 10;

            public Runner()
            {
            }

            /// <summary>
            /// Holds a request and its state
            /// </summary>
            private class Request
            {
                private readonly WebRequestGenerator m_webConnectionGenerator;
                private TalvirioHandler m_handler;

                private DateTime StartRequestTime;

                public Request(WebRequestGenerator webConnectionGenerator, TalvirioHandler handler)
                {
                    m_webConnectionGenerator = webConnectionGenerator;
                    m_handler = handler;
                    Timer = 0.0f;
                    State = RequestState.Pending;
                }

                /// <summary>
                /// The current timer
                /// </summary>
                public float Timer { get; set; }

                /// <summary>
                /// How many times this connection has been retried
                /// </summary>
                public int Retries { get; set; }

                /// <summary>
                /// What state this request is in
                /// </summary>
                public RequestState State { get; set; }

                /// <summary>
                /// Generates a new connection based off the read-only web connection
                /// </summary>
                public UnityWebRequest NewConnection
                {
                    get
                    {
                        LastConnection = m_webConnectionGenerator.WebConnection;
                        return LastConnection;
                    }
                }

                /// <summary>
                /// Keeps a reference to the last connection to query for information
                /// </summary>
                public UnityWebRequest LastConnection { get; private set; }

                /// <summary>
                /// Gets the appropriate time in seconds we should retry at based upon the count we have
                /// </summary>
                public int RetryTime
                {
                    get { return CalculateExponentialBackoff(Retries, TalvirioCore.Config.RetryTimeCap); }
                }

                /// <summary>
                /// Gets the URL
                /// </summary>
                public string Url
                {
                    get { return m_webConnectionGenerator.Url; }
                }

                /// <summary>
                /// Gets the timeout in seconds associated with this request
                /// </summary>
                public float TimeOut
                {
                    get { return m_webConnectionGenerator.RequestWrapperData.TimeOut; }
                }

                /// <summary>
                /// Custom On Send Event
                /// </summary>
                public void OnSent()
                {
                    StartRequestTime = DateTime.Now;
                }

                /// <summary>
                /// Custom Timeout event
                /// </summary>
                public void Timeout()
                {
                    Log(String.Format("{0} exceeded timeout of {1}", m_webConnectionGenerator.Url, m_webConnectionGenerator.RequestWrapperData.TimeOut));

                    if (LastConnection != null)
                    {
                        LastConnection.Abort();
                    }

                    m_handler.Timeout();
                }

                /// <summary>
                /// Custom Retries exceeded event
                /// </summary>
                public void ExceedeRetries()
                {
                    Log(String.Format("{0} exceeded max retries count of {1}", m_webConnectionGenerator.Url, TalvirioCore.Config.MaxRetriesPerRequest));

                    m_handler.ExceedRetries(LastConnection);
                }

                /// <summary>
                /// Response event handler
                /// </summary>
                public void OnResponse()
                {
                    var timeToRespond = DateTime.Now - StartRequestTime;

                    if (UserManager.Instance.User != null && UserManager.Instance.User.Stats.PayerStatus && UserManager.Instance.GetExperiment("InstrumentTalvirioNetwork") > 0)
                    {
	                    StatsManager.Instance.LogEvent("TalvirioResponseTime", new Dictionary<string, object>{
		                    {"seconds", timeToRespond.TotalSeconds}
	                    });

	                    if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
	                    {
		                    PivStatManager.Instance.LogEvent("gameplay", "load_time", new Dictionary<string, object>()
		                    {
			                    {"domain", "TalvirioResponseTime"},
			                    {"value1", timeToRespond.TotalSeconds}
		                    });
	                    }
                    }

                    Log(String.Format("{0} responded with {1}", m_webConnectionGenerator.Url, LastConnection.responseCode));
                    m_handler.OnResponse(m_webConnectionGenerator.RequestWrapperData, LastConnection);
                }
            }

            /// <summary>
            /// Represents the state of a request
            /// </summary>
            private enum RequestState
            {
                /// <summary>
                /// Pending processing
                /// </summary>
                Pending,

                /// <summary>
                /// Pending, but already in flight on a TalvirioCore
                /// </summary>
                InFlight,

                /// <summary>
                /// Timed Out before responding
                /// </summary>
                TimedOut,

                /// <summary>
                /// Pending for retry after a failure
                /// </summary>
                PendingRetry,

                /// <summary>
                /// Ultimate failure, exceeded retries or received a non-retryable response
                /// </summary>
                Fault,

                /// <summary>
                /// Completed Successfully
                /// </summary>
                Complete,

                /// <summary>
                /// Canceled via call to <see cref="TalvirioCancelable"/>
                /// </summary>
                Canceled
            }

            private LinkedList<Request> m_pending;

            /// <summary>
            /// List of all pending authenticated requests. These requests will be added to the pending requests list once authenticated.
            /// </summary>
            private LinkedList<Request> m_pendingAuthentication;

            private HashSet<Request> m_inFlight;
            private HashSet<Request> m_awaitingRetry;

            private void Awake()
            {
                m_pending = new LinkedList<Request>();
                m_pendingAuthentication = new LinkedList<Request>();
                m_inFlight = new HashSet<Request>();
                m_awaitingRetry = new HashSet<Request>();
            }

            private void OnEnable()
            {
                RocketNetwork.OnAuthenticated += FlushPendingAuthenticatedRequests;
            }

            private void Start()
            {
                Log("TalvirioRunner started");
            }

            private void Update()
            {
                CheckForTimeouts();
                CheckForRetries();
                PumpQueue();
            }

            private void OnDisable()
            {
                RocketNetwork.OnAuthenticated -= FlushPendingAuthenticatedRequests;
            }

            private void FlushPendingAuthenticatedRequests()
            {
                if (m_pendingAuthentication.Count == 0) return;

                Log("Flushing " + m_pendingAuthentication.Count + " pending authenticated requests");

                foreach (var request in m_pendingAuthentication)
                {
                    m_pending.AddLast(request);
                }

                m_pendingAuthentication = new LinkedList<Request>();
            }

            public TalvirioCancelable Queue(WebRequestGenerator generator, TalvirioHandler handler)
            {
                Log("Queueing request to " + generator.Url);
                var request = new Request(generator, handler);
                m_pending.AddLast(request);

                return MakeCancelable(request);
            }

            public TalvirioCancelable QueueAuthenticated(WebRequestGenerator generator, TalvirioHandler handler)
            {
                if (RocketNetwork.AuthenticationState == RocketNetwork.State.Authenticated)
                {
                    return Queue(generator, handler);
                }

                var request = new Request(generator, handler);
                AddPendingAuthenticationRequest(request);

                return MakeCancelable(request);
            }

            private void AddPendingAuthenticationRequest(Request request)
            {
                if (m_pendingAuthentication.Count >= MaxPendingAuthenticationRequests)
                {
                    TalvirioCancelable cancelable = MakeCancelable(m_pendingAuthentication.First.Value);
                    cancelable.Invoke("too many requests pending authentication!");
                }

                m_pendingAuthentication.AddLast(request);
            }

            private TalvirioCancelable MakeCancelable(Request request)
            {
                return new TalvirioCancelable((reason) =>
                {
                    // don't do anything if the request is already canceled
                    if (request.State == RequestState.Canceled)
                        return;

                    switch (request.State)
                    {
                        case RequestState.Pending:
                            m_pending.Remove(request);
                            m_pendingAuthentication.Remove(request);
                            break;
                        case RequestState.PendingRetry:
                            m_awaitingRetry.Remove(request);
                            break;
                        case RequestState.InFlight:
                            m_inFlight.Remove(request);

                            // make sure we don't leave the coroutine hanging, abort the request
                            if (request.LastConnection != null)
                                request.LastConnection.Abort();

                            break;
                    }

                    request.State = RequestState.Canceled;

                    Log("Call to " + request.Url + " canceled by client. Reason: " + (!String.IsNullOrEmpty(reason) ? reason : "unspecified"));
                });
            }

            private void CheckForTimeouts()
            {
                foreach (var request in new List<Request>(m_inFlight))
                {
                    request.Timer += Time.deltaTime;
                    if (request.Timer <= request.TimeOut) continue;

                    m_inFlight.Remove(request);
                    request.State = RequestState.TimedOut;
                    request.Timeout();
                }
            }

            private void CheckForRetries()
            {
                foreach (var request in new List<Request>(m_awaitingRetry))
                {
                    request.Timer += Time.deltaTime;
                    if (request.Timer <= request.RetryTime) continue;

                    m_awaitingRetry.Remove(request);
                    request.State = RequestState.Pending;
                    m_pending.AddFirst(request);
                }
            }

            private void PumpQueue()
            {
                int amountPumped = 0;

                while (m_pending.First != null && amountPumped < TalvirioCore.Config.MaxRequestsPerFrame)
                {
                    var request = m_pending.First.Value;
                    m_pending.RemoveFirst();
                    if (request.State != RequestState.Pending)
                        continue;

                    m_inFlight.Add(request);
                    request.State = RequestState.InFlight;
                    request.Timer = 0.0f;
                    request.OnSent();

                    StartCoroutine(Run(request));
                    ++amountPumped;
                }
            }

            private IEnumerator Run(Request request)
            {
                using (var connection = request.NewConnection)
                {
                    Log("Sending request to " + connection.url + " method: " + connection.method);
                    yield return connection.Send();

                    m_inFlight.Remove(request);

                    //Request canceled.
                    if (request.State != RequestState.InFlight)
                    {
                        yield break;
                    }

                    var code = connection.responseCode;
                    var error = Util.CheckRequestForError(connection);

                    // first check protocol or data processing errors
                    if (error && request.Retries >= TalvirioCore.Config.MaxRetriesPerRequest)
                    {
                        request.State = RequestState.Fault;
                        request.ExceedeRetries();
                    }
                    else if (error)
                    {
                        request.Retries++;
                        Log(connection.url + " error: " + connection.error + " code: " + code + ", queuing for retry in " + request.RetryTime);
                        request.State = RequestState.PendingRetry;
                        request.Timer = 0.0f;
                        m_awaitingRetry.Add(request);
                    }
						// next check that we are getting an actual response (a 500 level = 100% failure response, which means
						// we don't want to deserialize that response into valid data...
                    else if (code >= 500 && code < 600)
                    {
                        if (request.Retries < TalvirioCore.Config.MaxRetriesPerRequest)
                        {
                            request.Retries++;
                            Log(connection.url + " returned a 500, queuing for retry in " + request.RetryTime);
                            request.State = RequestState.PendingRetry;
                            request.Timer = 0.0f;
                            m_awaitingRetry.Add(request);
                        }
                        else
                        {
                            request.State = RequestState.Fault;
                            request.ExceedeRetries();
                        }
                    }
                    else
                    {
                        request.State = RequestState.Complete;
                        request.OnResponse();
	                    try
	                    {
		                    if (request.LastConnection.GetResponseHeader("Date") != null)
		                    {
			                    var header = request.LastConnection.GetResponseHeader("Date");

			                    DateTime serverTime;
			                    if (DateTime.TryParse(header, out serverTime))
			                    {
				                    if (UserManager.Instance.User != null)
				                    {
					                    if (UserManager.Instance.User.Stats == null)
						                    UserManager.Instance.User.Stats = new Stats();

					                    UserManager.Instance.User.Stats.ServerTime = serverTime;
                                        
                                        if (UserManager.Instance.User.HasFlag("Server_Not_Sync"))
                                        {
                                            UserManager.Instance.User.UnsetFlag("Server_Not_Sync");
                                        }
				                    }

			                    }
		                    }
	                    }
	                    catch (NullReferenceException ex)
	                    {
		                    Debug.LogError("Error: " + ex.StackTrace);
	                    }
                    }
                }
            }
        }
    }
}
