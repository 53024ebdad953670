using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches remote files (images, JSON) with UnityWebRequest and keeps a copy of each in the app's
/// data folder: a copy younger than the asset's expiry is used without fetching, and an older one
/// stands in when the fetch fails.
/// </summary>
public class RemoteAssetManager
{
    private const string CacheFolder = "RemoteAssets";

    /// <summary>
    /// The file's address in this platform's content folder.
    /// </summary>
    public static string GetPlatformUrl(string fileName)
    {
        return PlatformConstants.REMOTE_GAME_BASE + "/Android/" + fileName;
    }

    /// <summary>
    /// Starts fetching the url into a new T; expiresIn is how many minutes a copy on disk stays
    /// fresh.
    /// </summary>
    public T Load<T>(string url, double expiresIn = 24 * 60) where T : RemoteAsset, new()
    {
        var asset = new T { Url = url };
        UnityRunner.Instance.StartCoroutine(Fetch(asset, TimeSpan.FromMinutes(expiresIn)));
        return asset;
    }

    private IEnumerator Fetch(RemoteAsset asset, TimeSpan expiresIn)
    {
        string path = CachePath(asset.Url);
        if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < expiresIn)
        {
            yield return null;
            asset.Complete(File.ReadAllBytes(path));
            yield break;
        }
        using (UnityWebRequest request = UnityWebRequest.Get(asset.Url))
        {
            yield return request.SendWebRequest();
            byte[] bytes = null;
            if (request.IsSuccessfulRequest() && request.downloadHandler.data != null)
            {
                bytes = request.downloadHandler.data;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, bytes);
            }
            else if (File.Exists(path))
            {
                bytes = File.ReadAllBytes(path);
            }
            asset.Complete(bytes);
        }
    }

    private static string CachePath(string url)
    {
        using (SHA1 sha = SHA1.Create())
        {
            string name = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", string.Empty);
            return Path.Combine(Path.Combine(Application.persistentDataPath, CacheFolder), name);
        }
    }
}
