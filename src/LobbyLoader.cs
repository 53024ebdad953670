using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// All the functionality for a Lobby.
/// </summary>
public class LobbyLoader
{
	/// <summary>
	/// Load the lobby BG asset.
	/// </summary>
	public IEnumerator Load()
	{
		// Cache queries and versioned bundle downloads wait until the Unity cache is ready.
		while (!Caching.ready)
		{
			yield return null;
		}
		
		// The config version is passed as the cache version, so a higher version downloads again
		// instead of reusing the cached bundle.
		Request =
			UnityWebRequestAssetBundle.GetAssetBundle(GetAssetUrl(), (uint)this.LobbyConfig.Version);
		yield return Request.Send();
		// The bundle is null when the download or decoding failed; LobbyBG then stays null.
		Asset = ((DownloadHandlerAssetBundle)Request.downloadHandler).assetBundle;
		if (Asset != null)
		{
			// The prefab name is the file name up to its first dot; a file name with no dot makes
			// IndexOf return -1 and Substring throw.
			string prefabName = LobbyConfig.Filename.Substring(0, LobbyConfig.Filename.IndexOf("."));
			AssetBundleRequest prefabRequest = Asset.LoadAssetAsync(prefabName) as AssetBundleRequest;
			yield return prefabRequest;
			LobbyBG = prefabRequest.asset as GameObject;
			// Passing false unloads only the bundle data, so the loaded LobbyBG prefab stays
			// usable.
			Asset.Unload(false);
		}
	}

    /// <summary>
    /// Is this lobby cached?
    /// </summary>
    public bool IsCached()
    {
        string assetUrl = GetAssetUrl();

        return assetUrl == null ? false : Caching.IsVersionCached(assetUrl, LobbyConfig.Version);
    }

    /// <summary>
    /// Get the abolute path to the prefab on the server for the lobby
    /// </summary>
    public string GetAssetUrl()
	{
		// The URL depends on game version and promo platform, so the same file name maps to a
		// different cache entry on each.
		return PlatformConstants.REMOTE_GAME_BASE
			+ "/Content/"
			+ PlatformConstants.GAME_VERSION + "/"
			+ Util.GetPromoPlatform() + "/Lobbies/"
			+ LobbyConfig.Filename;
	}
	
	public LobbyLoader(LobbyConfig lobbyConfig)
	{
		LobbyConfig = lobbyConfig;
	}
	
	public UnityWebRequest Request { get; private set; }
	public GameObject LobbyBG { get; private set; }
	public LobbyConfig LobbyConfig { get; private set; }
	public AssetBundle Asset { get; private set; }
}
