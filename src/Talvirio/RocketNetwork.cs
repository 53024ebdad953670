/*
 * Keeps the player's account on the shared Rocket network server in step with this game. It
 * authenticates with a device id, plus a Facebook token for Facebook users, and holds the server's
 * per-game rows, this game's own row and a merged cross-game view in static state. Authenticate
 * starts a coroutine that waits for the local user and Facebook login, then ConnectInternal sends
 * the identify request, whose success callback fills that state through UpdateNetworkData and
 * writes it to the cache. The TotalSpend, VipTier and Level setters raise this game's row and send
 * save requests, whose responses refresh the same state. A 401 or 403 drops back to
 * NotAuthenticated and authenticates again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Talvirio;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using Facebook.Unity;
using UnityEngine;
using RocketIdentifyRequest = Talvirio.Api.Requests.RocketIdentifyRequest;

namespace Talvirio
{
    public static class RocketNetwork
    {
        // hardcoding the network ids on the server
        private const int FacebookNetworkId = 1;
        private const int DeviceNetworkId = 2;
        private static bool s_holdingSaveForInit;
        private const int MaxSavesPending = 4;
        /// <summary>
        /// Non-null while an identify request is in flight; each identify callback clears it.
        /// </summary>
        private static TalvirioCancelable s_authenticationHandle;
        /// <summary>
        /// Non-null while a refresh is in flight; Refresh uses it to allow only one at a time.
        /// </summary>
        private static TalvirioCancelable s_refreshRequest;

        /// <summary>
        /// Pairs one save's request handle with the caller's callbacks, so each response removes
        /// its own handle from s_pendingSaves and reaches the right caller.
        /// </summary>
        private class SaveHandleContainer
        {
            public TalvirioCancelable SaveHandle { get; set; }
            public Action OnSuccess { get; set; }
            public Action OnFail { get; set; }

            public SaveHandleContainer()
            {
            }
        }

        public static event Action OnAuthenticated;

        public enum State
        {
            NotAuthenticated,
            Authenticating,
            Authenticated,
            /// <summary>
            /// Set when identify fails with code 400; the stat setters ignore values in this state
            /// and CheckAuthenticationAndSave does nothing.
            /// </summary>
            Invalid
        }

        public static State AuthenticationState = State.NotAuthenticated;

        /// <summary>
        /// Handles of save requests still in flight, oldest first; Refresh waits until this is
        /// empty.
        /// </summary>
        private static readonly LinkedList<TalvirioCancelable> s_pendingSaves = new LinkedList<TalvirioCancelable>();

        public static List<string> EmailAddresses { get; private set; }

        /// <summary>
        /// This game's own row, built by InitializeGameData from local stats and the server row;
        /// the setters compare against and write to it.
        /// </summary>
        public static NetworkGameData GameData { get; private set; }

        /// <summary>
        /// Merged view across all games from MergeNetworkData; the public getters read from it.
        /// </summary>
        public static NetworkGameData NetworkData { get; private set; }

        /// <summary>
        /// Raw per-game rows from the last server response, keyed by network code.
        /// </summary>
        public static Dictionary<string, NetworkGameData> AllGameData { get; private set; }

        public static string SessionToken { get; private set; }
        public static string Id { get; private set; }
        public static string InstalationId { get; private set; }

        static bool s_authenticatingWithFacebook = false;
        /// <summary>
        /// Returns an empty dictionary when there is no Id, and only RocketId when there is an Id
        /// but no merged data.
        /// </summary>
        public static Dictionary<string, object> GetNetworkStats()
        {
            Dictionary<string, object> networkStats = new Dictionary<string, object> ();
            if (string.IsNullOrEmpty (Id)) {
                return networkStats;
            }
            networkStats ["RocketId"] = Id;
            if (NetworkData == null) {
                return networkStats;
            }
            networkStats ["NetworkTotalSpend"] = NetworkData.TotalSpend;
            networkStats ["NetworkVipTier"] = NetworkData.VipTier;
            networkStats ["NetworkLevel"] = NetworkData.Level;
            networkStats ["NetworkPayerChurnProbability"] = NetworkData.PayerChurnProbability;
            networkStats ["NetworkMedianWallet"] = NetworkData.MedianWallet;
            return networkStats;
        }

        public static bool HasPlayedGame(string name)
        {
            if (String.IsNullOrEmpty(name) || AllGameData == null)
            {
                return false;
            }
            var network_name = name;
            // A game name is translated through GameToNetworkCodes when it has an entry; otherwise
            // the raw name is used as the key.
            if (TalvirioConfig.GameToNetworkCodes.ContainsKey(name))
            {
                network_name = TalvirioConfig.GameToNetworkCodes[name];
            }
            return AllGameData.ContainsKey(network_name);
        }

        public static NetworkGameData GetGameData(string name)
        {
            if (String.IsNullOrEmpty(name) || AllGameData == null)
            {
                return null;
            }
            var network_name = name;
            if (TalvirioConfig.GameToNetworkCodes.ContainsKey(name))
            {
                network_name = TalvirioConfig.GameToNetworkCodes[name];
            }
            return AllGameData.ContainsKey(network_name) ? AllGameData[network_name] : null;
        }

        public static void Authenticate()
        {
            // Proceeds when NotAuthenticated, or when a Facebook user is not yet being authed with
            // Facebook; that second case lets a device-only session upgrade to Facebook.
            if (AuthenticationState != State.NotAuthenticated && (!UserManager.Instance.User.IsFBUser || s_authenticatingWithFacebook))
            {
                TalvirioCore.Log("Attempting to reauth when already authed. (" + AuthenticationState + ", " + UserManager.Instance.User.IsFBUser + ", " + s_authenticatingWithFacebook + ")");
                return;
            }

            // The handle is a delegate taking a reason string; calling it here targets the
            // identify request still in flight before a new one starts.
            if(s_authenticationHandle != null)
            {
                s_authenticationHandle("Reauthenticating with new ids.");
            }

            TalvirioCore.Log("Authenticating with the Rocket Network");

            AuthenticationState = State.Authenticating;
            UnityRunner.Instance.StartCoroutine(WaitForUserInitialization());

        }

        // load whatever we saved from the last run
        public static void InitFromCache()
        {
            if (!string.IsNullOrEmpty(TalvirioCore.Cache.Data.RocketId))
            {
                Id = TalvirioCore.Cache.Data.RocketId;
            }

            if (!string.IsNullOrEmpty(TalvirioCore.Cache.Data.InstallationId))
            {
                InstalationId = TalvirioCore.Cache.Data.InstallationId;
            }

            if (TalvirioCore.Cache.Data.NetworkData != null)
            {
                NetworkData = NetworkGameData.Copy(TalvirioCore.Cache.Data.NetworkData);
            }

            if (TalvirioCore.Cache.Data.EmailAddresses != null)
            {
                EmailAddresses = new List<string>(TalvirioCore.Cache.Data.EmailAddresses);
            }
        }
        
        public static IEnumerator WaitForUserInitialization()
        {
            // Only get the network stats once the user has been logged in for at least some time 
            while(true)
            {
                // Polls once a second until a local user exists and, for Facebook users, until
                // Facebook reports a login.
                if(UserManager.Instance.User == null)
                {
                    TalvirioCore.Log("Waiting for user initialization");
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                s_authenticatingWithFacebook = UserManager.Instance.User.IsFBUser;

                if(s_authenticatingWithFacebook) {
                    TalvirioCore.Log("Authing with Facebook");
                }

                if(UserManager.Instance.User.IsFBUser && !FB.IsLoggedIn)
                {
                    TalvirioCore.Log("Waiting for Facebook connect");
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                break;
            }

            // A Facebook user whose profile is not loaded yet connects from the load callback
            // instead of right away.
            if(UserManager.Instance.User.IsFBUser && FacebookManager.Instance.LocalUser == null)
            {
                FacebookManager.Instance.LoadRemoteOrCachedUser(OnFacebookConnect);
            }
            else
            {
                ConnectInternal();
            }

            // Id may already hold a value from the cache or an earlier run here, since the
            // identify response has not arrived yet.
            if (!string.IsNullOrEmpty(Id))
            {
                AppboyManager.Instance.SetCustomUserAttribute("RocketId", Id);
            }

            LogRocketIdState();
        }

        private static void OnFacebookConnect(FBUser obj)
        {
            // If the profile still did not load, the whole wait loop starts again.
            if (FacebookManager.Instance.LocalUser == null) {
                UnityRunner.Instance.StartCoroutine(WaitForUserInitialization());
                return;
            }

            ConnectInternal();
        }
        
        private static void ConnectInternal()
        {
            var deviceId = RocketAmplitude.Instance.getDeviceId();
            // Without a device id no request is sent and the state returns to NotAuthenticated, so
            // a later Authenticate call can try again.
            if (string.IsNullOrEmpty(deviceId)) {
                TalvirioCore.Log("Device id is null.");
                AuthenticationState = State.NotAuthenticated;
                return;
            }

            var device_auth = new RocketIdentifyRequest.NetworkData
            {
                AuthNetwork = DeviceNetworkId,  
                AuthData = new NetworkAuthData
                {
                    NetworkId = deviceId,
                    AccessToken = null,
                    ExpirationDate = null
                }
            };


            RocketIdentifyRequest.NetworkData[] ids;
            
            // Facebook credentials are added only when there is a Facebook profile and a non-empty
            // token; the Facebook entry goes first, then the device entry.
            if ((UserManager.Instance.User == null || UserManager.Instance.User.IsFBUser) && FacebookManager.Instance.LocalUser != null && AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))
            {
                TalvirioCore.Log("Got Facebook data");
                var fb_user = FacebookManager.Instance.LocalUser;
                // Force the expiration time to UTC when passing it off to the server, if it has no timezone
                    var expirationTime = AccessToken.CurrentAccessToken.ExpirationTime;
                // SpecifyKind relabels the time as UTC without shifting the clock value.
                if(expirationTime.Kind == DateTimeKind.Unspecified) {
                    expirationTime = DateTime.SpecifyKind(expirationTime, DateTimeKind.Utc);
                }
                var fb_auth = new RocketIdentifyRequest.NetworkData
                {   
                    AuthNetwork = FacebookNetworkId,
                    AuthData = new NetworkAuthData
                    {
                        NetworkId = fb_user.Id,
                        AccessToken = AccessToken.CurrentAccessToken.TokenString,
                        ExpirationDate = expirationTime
                    }
                };
                ids = new[] { fb_auth, device_auth };            
            }
            else
            {
                ids = new[] { device_auth };                        
            }
            

            var req = new RocketIdentifyRequest
            {
                Ids = ids
            };
            s_authenticationHandle = TalvirioCore.Api.IdentifyRocketAccount(req, new TalvirioHandler(OnIdentifySuccess, OnIdentifyError, OnIdentifyTimeout));
        }

        /// <summary>
        /// A timeout leaves the state at Authenticating and restarts the wait coroutine, which ends
        /// in a fresh identify request.
        /// </summary>
        private static void OnIdentifyTimeout(ErrorResponse obj)
        {
            s_authenticationHandle = null;
            UnityRunner.Instance.StartCoroutine(WaitForUserInitialization());
        }

        private static void OnIdentifyError(ErrorResponse obj)
        {
            s_authenticationHandle = null;
            // Errors with code -100 are not logged.
            if(obj.Code != -100)
            {
                Debug.LogError("OnIdentifyError: " + obj.Code + " " + obj.Error);
            }
            AuthenticationState = obj.Code == 400 ? State.Invalid : State.NotAuthenticated;
        }

        /// <summary>
        /// The state is set to Authenticated before UpdateNetworkData because InitializeGameData
        /// may call CheckAuthenticationAndSave, which sends a save only in that state.
        /// </summary>
        private static void OnIdentifySuccess(ITalvirioResponse obj)
        {
            s_authenticationHandle = null;
            var response = obj as RocketNetworkResponse;
            if (response == null)
            {
                Debug.LogError("Unrecognized response to RocketIdentify: " + obj.GetType());
                AuthenticationState = State.NotAuthenticated;
                return;
            }
            AuthenticationState = State.Authenticated;
            
            UpdateNetworkData(response);
            
            AuthenticationState = State.Authenticated;

            if (OnAuthenticated != null) {
                OnAuthenticated ();
            }
            // Push registration runs only after a successful identify and only when a push token
            // exists.
            SendDeviceRegistration();
        }

        static void SendDeviceRegistration() {
            if (PushHandler.Instance == null) {
                return;
            }
            var pushToken = PushHandler.Instance.DeviceToken;
            if (string.IsNullOrEmpty (pushToken)) {
                return;
            }

            var req = new DeviceRegisterRequest
            {
                PushToken = pushToken,
                AppVersion = PlatformConstants.GAME_VERSION,
                AppPlatform = "android"
            };

            // Errors and timeouts share one handler.
            TalvirioCore.Api.RegisterDevice(req, new TalvirioHandler(OnRegisterSuccess, OnRegisterError, OnRegisterError));

        }

        static void OnRegisterError(ErrorResponse obj)
        {
            // Codes equal to int.MinValue are not logged.
            if(obj.Code != int.MinValue)
            {
                Debug.LogError("RocketNetwork.cs OnRegisterError: " + obj.Code + " " + obj.Error);
            }
        }

        private static void OnRegisterSuccess(ITalvirioResponse obj)
        {
            // The push stat is recorded before the response type is checked.
            PushHandler.Instance.RecordStatsPushRegistered ();
            var response = obj as DeviceRegisterResponse;
            if (response == null)
            {
                Debug.LogError("Unrecognized response to DeviceRegister: " + obj.GetType());
                return;
            }

            InstalationId = response.Id;

            TalvirioCore.Log ("Registered device token: " + response.PushToken + " to installation id: " + InstalationId);

            // The installation id is written to the cache so InitFromCache can restore it next
            // run.
            TalvirioCore.Cache.UpdateInstallationId(InstalationId);
        }

        /// <summary>
        /// True once the merged network spend is above zero.
        /// </summary>
        public static bool PayerStatus {
            get {
                return TotalSpend > 0.0f;
            }
        }

        /// <summary>
        /// Getter reads the merged network total; setter writes this game's row only when the value
        /// exceeds this game's stored spend, then saves. Before auth it only starts authentication and the value
        /// is dropped.
        /// </summary>
        public static float TotalSpend
        {
            get
            {
                return NetworkData != null ? NetworkData.TotalSpend : 0;
            }
            set
            {
                if (AuthenticationState == State.Invalid)
                {
                    return;
                }
                
                if (AuthenticationState != State.Authenticated)
                {
                    CheckAuthenticationAndSave();
                    return;
                }
                
                // Compares against this game's row, not the merged total: with this game at 10,
                // network total 50 and a new value of 20, the row becomes 20 and a save goes out,
                // while the getter keeps returning 50 until the save response rebuilds
                // NetworkData.
                if (value > GameData.TotalSpend)
                {
                    GameData.TotalSpend = value;
                    CheckAuthenticationAndSave();
                }
            }
        }

        public static int VipTier
        {
            get
            {
                return NetworkData != null ? NetworkData.VipTier : 0;
            }
            set
            {
                if (AuthenticationState == State.Invalid)
                {
                    return;
                }

                // Before authentication the value is not stored; the call only starts
                // authentication when NotAuthenticated.
                if (AuthenticationState != State.Authenticated)
                {
                    CheckAuthenticationAndSave();
                    return;
                }
                
                if (value > GameData.VipTier)
                {
                    GameData.VipTier = value;
                    CheckAuthenticationAndSave();
                }
            }
        }

        public static int Level
        {
            get
            {
                // Defaults to 1 without network data, where TotalSpend and VipTier default to 0.
                return NetworkData != null ? NetworkData.Level: 1;
            }
            set
            {
                if (AuthenticationState == State.Invalid)
                {
                    return;
                }

                if (AuthenticationState != State.Authenticated)
                {
                    CheckAuthenticationAndSave();
                    return;
                }
                
                // Only increases are kept; a lower or equal value leaves the row unchanged and
                // sends nothing.
                if (value > GameData.Level)
                {
                    GameData.Level = value;
                    CheckAuthenticationAndSave();
                }
            }
        }

        public static double PayerChurnProbability
        {
            get
            {
                return NetworkData != null ? NetworkData.PayerChurnProbability : 0;
            }
        }

        public static double MedianWallet
        {
            get
            {
                return NetworkData != null ? NetworkData.MedianWallet : 0;
            }
        }

        /// <summary>
        /// Public entry that lets callers learn the outcome of the save; callbacks are dropped when
        /// the state is not Authenticated.
        /// </summary>
        public static void CheckAuthenticationAndSaveWithCallback(Action callbackSuccess = null, Action callbackFail = null){
            CheckAuthenticationAndSave (callbackSuccess, callbackFail);
        }
        
        private static void CheckAuthenticationAndSave(Action callbackSuccess = null, Action callbackFail = null)
        {
            // make sure there is a user to attach to
            switch (AuthenticationState)
            {
                case State.NotAuthenticated:
                    Authenticate();
                    break;
                case State.Authenticated:
                    // With MaxSavesPending at 4, the oldest pending save is targeted only when 5
                    // are pending; removing it and adding the new one keeps the count at 5.
                    if (s_pendingSaves.Count > MaxSavesPending)
                    {
		                s_pendingSaves.First.Value("too many saves pending!");
                        s_pendingSaves.RemoveFirst();
                    }
                    // Each save sends the whole GameData row plus the user's id and credits, not
                    // just the field that changed.
                    var save_request = new RocketSaveRequest
                    {
                        TotalSpend = GameData.TotalSpend,
                        Level = GameData.Level,
                        VipTier = GameData.VipTier,
                        PayerChurnProbability = GameData.PayerChurnProbability,
                        MedianWallet = GameData.MedianWallet,
                        CurrentCustomerServiceId = UserManager.Instance.User.UserID,
                        PlayerCredits = UserManager.Instance.User.Credits
                    };
                    var saveContainer = new SaveHandleContainer();
                    saveContainer.OnSuccess = callbackSuccess;
                    saveContainer.OnFail = callbackFail;
                    Action<ITalvirioResponse> success = response =>
                    {
                        OnSaveSuccess(saveContainer, response);
                    };
                    Action<ErrorResponse> fail = error =>
                    {
                        OnSaveFailure(saveContainer, error);
                    };
                    // Timeouts go to the same failure path as errors.
                    saveContainer.SaveHandle = TalvirioCore.Api.SaveRocketAccount(save_request,
                        new TalvirioHandler(success, fail, fail));
                    s_pendingSaves.AddLast(saveContainer.SaveHandle);
                    break;
            }
        }

        private static void OnSaveFailure(SaveHandleContainer container, ErrorResponse obj)
        {
            // The failure callback runs on every error, including auth errors that lead to
            // re-authentication.
            s_pendingSaves.Remove(container.SaveHandle);

            if (container.OnFail != null) {
                container.OnFail ();
            }

            // On 401 or 403 every other pending save and any refresh in flight are called with a
            // reason, the list is cleared, and an authenticated session drops to NotAuthenticated
            // and authenticates again.
            if (obj.Code == 401 || obj.Code == 403)
            {
                TalvirioCore.Log(obj.Error);
                foreach (var s in s_pendingSaves)
                {
                    s("authentication error");
                }
                s_pendingSaves.Clear();

                if (s_refreshRequest != null)
                {
                    s_refreshRequest("authentication error");
                }

                if (AuthenticationState != State.Authenticated)
                {
                    return;
                }
                AuthenticationState = State.NotAuthenticated;
                Authenticate();
            }
            else 
            {
                if(obj.Code != int.MinValue)
                {
                    Debug.LogError("OnSaveFailure: " + obj.Code + " " + obj.Error);
                }
            }
        }

        private static void OnSaveSuccess(SaveHandleContainer container, ITalvirioResponse obj)
        {
            s_pendingSaves.Remove(container.SaveHandle);
            // A response of the wrong type is logged and the success callback is not called.
            var response = obj as RocketNetworkResponse;
            if (response == null)
            {
                Debug.LogError("Unrecognized response to RocketSave: " + obj.GetType());
                return;
            }

            // Rebuilds all state from the response, and InitializeGameData may send a further save
            // if local stats exceed the server row.
            UpdateNetworkData(response);

            if(container.OnSuccess != null){
                container.OnSuccess();
            }
            
        }

        public static void Refresh()
        {
            // Skipped while saves are pending, since each save response already runs
            // UpdateNetworkData.
            if (AuthenticationState != State.Authenticated || s_refreshRequest != null || s_pendingSaves.Count > 0)
            {
                return;
            }

            s_refreshRequest = TalvirioCore.Api.GetRocketAccount(new TalvirioHandler(OnRefreshSuccess, OnRefreshFailure, OnRefreshFailure));
        }

        private static void OnRefreshFailure(ErrorResponse obj)
        {
            s_refreshRequest = null;

            // Only 401 starts re-authentication here; 403 is logged as an ordinary failure.
            if (obj.Code == 401)
            {
                TalvirioCore.Log(obj.Error);
                foreach (var s in s_pendingSaves)
                {
                    s("authentication error");
                }
                s_pendingSaves.Clear();

                if (AuthenticationState != State.Authenticated)
                {
                    return;
                }
                
                AuthenticationState = State.NotAuthenticated;
                Authenticate();
            }
            else if(obj.Code != int.MinValue)
            {
                Debug.LogError("OnRefreshFailure: " + obj.Code + " " + obj.Error);
                var kingdom = obj.Error;
                // The error text is cut to its first 255 characters for the stat event, so a
                // 300-character error logs 255.
                if (obj.Error.Length > 255)
                {
                    kingdom = obj.Error.Substring(0, 255);
                }
                PivStatManager.Instance.LogEvent("gameplay", "rocket_id", new Dictionary<string, object> {{"domain", "refresh_failure"}, {"kingdom", kingdom}});
            }
        }

        private static void OnRefreshSuccess(ITalvirioResponse obj)
        {
            s_refreshRequest = null;
            var response = obj as RocketNetworkResponse;
            if(response == null)
            {
                Debug.LogError("Unrecognized response to RocketSave: " + obj.GetType());
                return;
            }
            
            UpdateNetworkData(response);
        }

        private static void UpdateNetworkData(RocketNetworkResponse response)
        {
            SessionToken = response.SessionToken;
            Id = response.Id;
            UpdateNetworkGameData(response.NetworkData);
            
            // Email addresses are the network ids whose Network value is 0.
            EmailAddresses = response.NetworkIds.Where(nid => nid.Network == 0)
                .Select(nid => nid.Id).ToList();
            
            TalvirioCore.Cache.UpdateRocketId(Id);
            TalvirioCore.Cache.UpdateNetworkData(NetworkData);
            TalvirioCore.Cache.UpdateEmailAddresses(EmailAddresses);

            LogRocketIdState();
        }

        private static void UpdateNetworkGameData(Dictionary<string, NetworkGameData> networkGameData)
        {
            AllGameData = networkGameData;

            InitializeGameData();
            
            MergeNetworkData();
        }

        /// <summary>
        /// Builds this game's row from local stats; with no local user every field starts at zero.
        /// </summary>
        private static void InitializeGameData()
        {
            // Initialize state with user's actual saved data
            var localUser = UserManager.Instance.User;
            var newGameData = new NetworkGameData
                {
                    TotalSpend = localUser != null ? localUser.Stats != null ? (float)localUser.Stats.TotalSpend : 0 : 0,
                    VipTier = localUser != null ? localUser.GetVIPTierIndex() : 0,
                    Level = localUser != null ? localUser.Level.LevelNum : 0,
                    PayerChurnProbability = 0,
                    MedianWallet = 0
                };

            // Check if we're in the network list
            if (AllGameData.ContainsKey(TalvirioCore.Config.AppId))
            {
                // If we are, start with that as the initial state
                var networkData = AllGameData[TalvirioCore.Config.AppId];
                // Each field takes the larger of local and server values: local level 12 against
                // server level 10 gives 12.
                newGameData = new NetworkGameData
                {
                    //Copy stats from local or network storage, whichever is higher, might be out of sync if changed locally out of the rocket network, unlikley
                    TotalSpend = Math.Max(newGameData.TotalSpend, networkData.TotalSpend),
                    Level = Math.Max(newGameData.Level, networkData.Level),
                    VipTier = Math.Max(newGameData.VipTier, networkData.VipTier),
                    PayerChurnProbability = Math.Max(newGameData.PayerChurnProbability, networkData.PayerChurnProbability),
                    MedianWallet = Math.Max(newGameData.MedianWallet, networkData.MedianWallet)
                };

                GameData = newGameData;
                // Save changes from the consolidation of game stats for this game, that we will push to the network
                if(GameData.TotalSpend > networkData.TotalSpend || GameData.Level > networkData.Level || GameData.VipTier > networkData.VipTier)
                {
                    CheckAuthenticationAndSave();
                }
            }
            else
            {
                // Otherwise, initialize and save
                GameData = newGameData;
                // This game has no server row yet, so the local row is saved to create one.
                CheckAuthenticationAndSave();
            }
        }

        /// <summary>
        /// Combines the raw server rows, not the local GameData, so unsaved local increases are not
        /// reflected until a response arrives.
        /// </summary>
        private static void MergeNetworkData()
        {
            // Initialize state with empty game data sans model field
            var newNetworkData = new NetworkGameData();
            // Stays empty when APP_PREFIX has no network code, so the model fields are copied only
            // from a row with an empty key.
            var appPrefixString = string.Empty;

            if (TalvirioConfig.GameToNetworkCodes.ContainsKey(PlatformConstants.APP_PREFIX))
            {
                // Set app prefix string for comparison
                appPrefixString = TalvirioConfig.GameToNetworkCodes[PlatformConstants.APP_PREFIX];
            }

            // Merge game data from other games
            foreach (var gameData in AllGameData)
            {
                var networkData = gameData.Value;
                // Spend is summed across games while level and VIP tier take the maximum: rows
                // with spend 5 and 7 and levels 3 and 9 merge to spend 12 and level 9.
                newNetworkData.TotalSpend += networkData.TotalSpend;
                newNetworkData.Level = Math.Max(networkData.Level, newNetworkData.Level);
                newNetworkData.VipTier = Math.Max(networkData.VipTier, newNetworkData.VipTier);

                // Save model from current game round to local game data
                if (gameData.Key == appPrefixString)
                {
                    newNetworkData.PayerChurnProbability = networkData.PayerChurnProbability;
                    newNetworkData.MedianWallet = networkData.MedianWallet;
                }
            }

            NetworkData = newNetworkData;
        }

        /// <summary>
        /// Copies the network Id onto the local user when the user has none or has a different set,
        /// and logs a stat event when the Id is blank or changes.
        /// </summary>
        static void LogRocketIdState() {
            if (UserManager.Instance.User == null) {
                return;
            }
            if (string.IsNullOrEmpty (UserManager.Instance.User.RocketID)) {
                if (!string.IsNullOrEmpty (Id)) {
                    UserManager.Instance.User.RocketID = Id;
                } else {
                    PivStatManager.Instance.LogEvent ("gameplay", "rocket_id", new Dictionary<string, object> {{"domain", "blank"}});
                }
            } else {
                // A user can hold several ids; the stored id is replaced only when the network Id
                // is not among them.
                var rocketIDs = UserManager.Instance.User.GetRocketIDs();
                if(!string.IsNullOrEmpty(Id) && !rocketIDs.Contains(Id)){
                    UserManager.Instance.User.RocketID = Id;
                    PivStatManager.Instance.LogEvent ("gameplay", "rocket_id", new Dictionary<string, object> {{"domain", "changed"}, {"kingdom", UserManager.Instance.User.RocketID}});
                } else if(string.IsNullOrEmpty (Id)){
                    PivStatManager.Instance.LogEvent ("gameplay", "rocket_id", new Dictionary<string, object> {{"domain", "blank"}});
                }
            }
        }
    }
}
