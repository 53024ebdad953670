using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// A lobby card whose machine may have to be downloaded first: while its bundle downloads the card
/// shows the progress. Downloads are kept by machine for every card, so a card built again during
/// a download picks its progress up.
/// </summary>
public class DownloadableLobbyCard : MonoBehaviour
{
    public static Dictionary<string, AssetBundleLoader> loaders = new Dictionary<string, AssetBundleLoader>();

    public string MachineName;

    /// <summary>
    /// The player level that opens the machine.
    /// </summary>
    public int MachineLevel;

    public tk2dUIProgressBar DownloadProgressBar;

    protected AssetBundleLoader loader;

    public bool IsRemoteDownloading()
    {
        return loader != null;
    }

    public void ShowDownloadProgress(AssetBundleLoader bundleLoader)
    {
        loader = bundleLoader;
        loaders[MachineName] = bundleLoader;
        DownloadProgressBar.Value = 0f;
        DownloadProgressBar.gameObject.SetActive(true);
    }

    public void EndDownloadProgress(string machineName)
    {
        loaders.Remove(machineName);
        if (machineName == MachineName)
        {
            loader = null;
            DownloadProgressBar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the card's machine through the lobby, downloading it first when it is remote.
    /// </summary>
    public virtual void LaunchMachine()
    {
        LobbyBaseBehaviour lobby = FindObjectOfType<LobbyBaseBehaviour>();
        BundleDescription bundle = ConfigManager.Instance.Bundles.Find(b => b.Name == MachineName);
        if (lobby != null && bundle != null)
        {
            lobby.TransitionToSlot(bundle, this);
        }
    }

    protected void Update()
    {
        if (loader != null && loader.m_WWW != null)
        {
            DownloadProgressBar.Value = loader.m_WWW.downloadProgress;
        }
    }
}
