using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Lazily created singleton for the player's Facebook side through the Facebook SDK: the profile
/// and friends (kept on disk for when Facebook cannot answer), gift requests received, sent and
/// deleted.
/// </summary>
public class FacebookManager
{
    private const string CacheFileName = "fb_user.json";

    private static FacebookManager instance;

    public static FacebookManager Instance
    {
        get { return instance ?? (instance = new FacebookManager()); }
    }

    public FBUser LocalUser { get; private set; }

    public static string GenerateFBImageURL(string facebookId)
    {
        return "https://graph.facebook.com/" + facebookId + "/picture?width=128&height=128";
    }

    private static string CachePath
    {
        get { return Path.Combine(Application.persistentDataPath, CacheFileName); }
    }

    /// <summary>
    /// Loads the profile and friends from Facebook when logged in and keeps them on disk; when
    /// Facebook is not logged in or fails, the copy on disk. The callback gets LocalUser, null if
    /// neither.
    /// </summary>
    public void LoadRemoteOrCachedUser(Action<FBUser> callback = null)
    {
        if (!FB.IsLoggedIn)
        {
            LoadCachedUser(callback);
            return;
        }
        FB.API("me?fields=id,name,first_name,last_name,gender,email,age_range", HttpMethod.GET, profile =>
        {
            if (!string.IsNullOrEmpty(profile.Error))
            {
                LoadCachedUser(callback);
                return;
            }
            var user = new FBUser(profile.ResultDictionary);
            FB.API("me/friends?fields=id,name,first_name,last_name,gender,installed", HttpMethod.GET, friends =>
            {
                object data;
                if (string.IsNullOrEmpty(friends.Error) && friends.ResultDictionary.TryGetValue("data", out data))
                {
                    user.Friends = ((List<object>)data).Select(f => new FBUser((IDictionary<string, object>)f)).ToList();
                }
                LocalUser = user;
                File.WriteAllText(CachePath, JsonConvert.SerializeObject(user));
                if (callback != null)
                {
                    callback(user);
                }
            });
        });
    }

    /// <summary>
    /// The requests received; null when Facebook is not logged in or fails.
    /// </summary>
    public void GetRequests(Action<List<FBRequest>> callback, bool refresh = false)
    {
        if (!FB.IsLoggedIn)
        {
            callback(null);
            return;
        }
        FB.API("me/apprequests", HttpMethod.GET, result =>
        {
            object data;
            if (!string.IsNullOrEmpty(result.Error) || !result.ResultDictionary.TryGetValue("data", out data))
            {
                callback(null);
                return;
            }
            callback(((List<object>)data).Select(r => new FBRequest((IDictionary<string, object>)r)).ToList());
        });
    }

    /// <summary>
    /// The friends who play the game; null without a profile.
    /// </summary>
    public void GetAppFriends(Action<List<FBUser>> callback)
    {
        WithLocalUser(user => callback(user == null ? null : user.Friends.FindAll(f => f.Installed)));
    }

    /// <summary>
    /// The friends who do not play yet, to invite; null without a profile.
    /// </summary>
    public void GetNonAppFriends(Action<List<FBUser>> callback)
    {
        WithLocalUser(user => callback(user == null ? null : user.Friends.FindAll(f => !f.Installed)));
    }

    /// <summary>
    /// Sends the gift as an app request to the friends; onSuccess runs once it is sent.
    /// </summary>
    public void SendGift(string objectId, string message, string[] to, string title, string data, Action onSuccess)
    {
        FB.AppRequest(message, to, null, null, null, data, title, result =>
        {
            StatsManager.Instance.LogEvent("sendGift", new Dictionary<string, object> { { "objectId", objectId }, { "recipients", to.Length }, { "sent", string.IsNullOrEmpty(result.Error) && !result.Cancelled } });
            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled && onSuccess != null)
            {
                onSuccess();
            }
        });
    }

    public void DeleteRequest(string requestId)
    {
        FB.API(requestId, HttpMethod.DELETE, result =>
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogError("Failed to delete request " + requestId + ": " + result.Error);
            }
        });
    }

    private void WithLocalUser(Action<FBUser> action)
    {
        if (LocalUser != null)
        {
            action(LocalUser);
        }
        else
        {
            LoadRemoteOrCachedUser(action);
        }
    }

    private void LoadCachedUser(Action<FBUser> callback)
    {
        if (LocalUser == null && File.Exists(CachePath))
        {
            LocalUser = JsonConvert.DeserializeObject<FBUser>(File.ReadAllText(CachePath));
        }
        if (callback != null)
        {
            callback(LocalUser);
        }
    }
}
