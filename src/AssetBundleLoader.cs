/*
 * Downloads one versioned asset bundle through Unity's cache, retries downloads that fail or come
 * back empty, and then either unloads the bundle again or keeps it along with one asset from it.
 * LoadBundle drives the whole process. It starts StartLoadTimer so that LoadTime counts whole
 * seconds for the analytics events. It can also start UpdateDownloadProgress and
 * UpdateLoadAssetBundleProgress, which fill the first and second halves of a loading bar. It stops
 * the timer on every exit. On success the loader registers itself as SlotLoader.LatestLoader, and
 * Cleanup later unloads its Bundle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

public class AssetBundleLoader {
    public UnityEngine.Object Machine;
    public AssetBundle Bundle;
    /// <summary>
    /// Holds the request in flight. Each retry disposes it and replaces it, and a successful load
    /// disposes it and sets it back to null.
    /// </summary>
    public UnityWebRequest m_WWW = null;
    /// <summary>
    /// Whole seconds since StartLoadTimer last reset it; only that coroutine writes it.
    /// </summary>
    protected int LoadTime;
    /// <summary>
    /// When true, a version that is already cached ends LoadBundle at once, and a fresh download is
    /// unloaded again instead of being kept.
    /// </summary>
    public bool warmCache;

	/// <summary>
	/// Resets LoadTime to zero and then adds one after each full second until the coroutine is
	/// stopped, so a load finishing after 2.4 seconds reports 2.
	/// </summary>
	public IEnumerator StartLoadTimer() {
		this.LoadTime = 0;
		while (true) {
			yield return new WaitForSeconds(1.0f);
			this.LoadTime++;
		}
	}

    public IEnumerator LoadBundle(string url, int version, string machineName, LoadingBar progressBar = null) {
        // Cleared first so that a failed load leaves Machine null rather than still holding an
        // earlier asset.
        Machine = null;
        StatsManager.Instance.LogEvent("MachineLoadStart", new Dictionary<string, object>() { { "machine", machineName } });

		IEnumerator timer = StartLoadTimer ();
		// Runs on UnityRunner rather than inside this iterator, so it keeps ticking while this
		// method yields and has to be stopped explicitly.
		UnityRunner.Instance.StartCoroutine(timer);

        while (!Caching.ready) {
            yield return null;
        }

        // Captured before any download, so the final event reports cache versus network based on
        // the state at the start.
        bool cached = Caching.IsVersionCached(url, version);
        if (cached && warmCache) {
            UnityRunner.Instance.StopCoroutine(timer);
            yield break;
        }

        // A CRC of 0 requests the bundle without a checksum check.
        m_WWW = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, 0);

        if (progressBar != null) {
            UnityRunner.Instance.StartCoroutine(UpdateDownloadProgress(m_WWW, progressBar));
        }

        yield return m_WWW.Send();

		int retryCount = 0;
        bool success = true;
        // A request counts as failed if it reported an error or returned no bundle. If the first
        // request succeeds the loop never runs and success stays true.
        while (!m_WWW.IsSuccessfulRequest() || ((DownloadHandlerAssetBundle)m_WWW.downloadHandler).assetBundle == null) {
			// Trace: on the first pass retryCount is 0, so no retry event is sent. Counts 0, 1 and
			// 2 each lead to one more request. At count 3 the fail event is logged and the loop
			// ends with success false, so at most three retries follow the first request.
			if (retryCount != 0) {
				StatsManager.Instance.LogEvent("MachineLoadRetry", new Dictionary<string, object>() { { "machine", machineName }, { "load_time", LoadTime } });
                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0){
                    PivStatManager.Instance.LogEvent("gameplay", "load_time", new Dictionary<string, object>() {
				        {"domain", "MachineLoadRetry"},
				        {"value1", LoadTime}
			        });
                }
			}
            success = false;

            if (retryCount > 2) {
				StatsManager.Instance.LogEvent("MachineLoadFail", new Dictionary<string, object>() { { "machine", machineName }, { "load_time", LoadTime } });
                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0){
                    PivStatManager.Instance.LogEvent("gameplay", "load_time", new Dictionary<string, object>() {
				        {"domain", "MachineLoadFail"},
				        {"value1", LoadTime}
			        });
                }
                break; // give up
            }
            retryCount++;

            Debug.Log("[HTTP FAIL] ATTEMPTING RELOAD " + url + m_WWW.error);

            bool suspectCorrupt = false;
            // An empty bundle with no error is treated as a corrupt cached copy and requested
            // again.
            if (m_WWW.error == null) {
                Debug.LogError("[HTTP FAIL] EMPTY BUNDLE, SUSPECT CORRUPT " + url);

                // consider corrupt
                m_WWW.Dispose();
                suspectCorrupt = true;
                m_WWW = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, 0); // break the cache by requesting without passing CRC
            } else {
                Debug.LogWarning("[HTTP FAIL] RETRYING ON ERROR" + url + ":" + m_WWW.error);

                // get the correct CRC from the WWW error and try again
                if(m_WWW.error.Contains("CRC")) {
                    string[] errortext = m_WWW.error.Split(' ');
                    uint newcrc = 0;

                    // Takes the sixth space-separated word of the error text, strips its periods
                    // and parses it as hexadecimal, giving the checksum passed to the next
                    // request.
                    newcrc = Convert.ToUInt32(errortext[5].Replace(".", string.Empty), 16);
                    Debug.Log("NEW CRC2 IS " + newcrc);
                    m_WWW.Dispose();
                    m_WWW = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, newcrc);
                } else {
                    // destroy and try again
                    m_WWW.Dispose();
                    m_WWW = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, 0);
                }
            }

            yield return m_WWW.Send();
            Debug.Log("[HTTP FAIL] RETRYING COMPLETED " + url);

            // Only a retry that was already suspected corrupt and then fails on CRC gets an
            // immediate extra request using the checksum read from the error. Other errors fall
            // through to the next pass of the loop.
            if (m_WWW.error != null) {
                if (suspectCorrupt && m_WWW.error.Contains("CRC")) {
                    Debug.LogError("[HTTP FAIL] CRC CHECK " + url + m_WWW.error);

                    // get the correct CRC from the WWW error and try again, bypassing the cache
                    string[] parts = m_WWW.error.Split(' ');
                    uint crc = 0;

                    crc = Convert.ToUInt32(parts[5].Replace(".", string.Empty), 16);
                    m_WWW.Dispose();
                    m_WWW = UnityWebRequestAssetBundle.GetAssetBundle(url, (uint)version, crc);
                    yield return m_WWW.Send();
                    // This extra request counts as a success only when it has no error and a
                    // bundle is present.
                    if (m_WWW.error == null && ((DownloadHandlerAssetBundle)m_WWW.downloadHandler).assetBundle != null) {
                        success = true;
                        break;
                    }
                } else {
                    Debug.LogWarning("[HTTP FAIL] RETRY HIT ERROR " + url + m_WWW.error);
                }
            } else {
                if (((DownloadHandlerAssetBundle)m_WWW.downloadHandler).assetBundle != null) {
                    Debug.Log("[HTTP FAIL] RETRY SUCCEEDED " + ((DownloadHandlerAssetBundle)m_WWW.downloadHandler).assetBundle);
                    success = true;
                    break;
                }
            }
        }

        // When the loop gave up, success stays false, so neither Machine nor Bundle is assigned.
        if (success) {
            // Log successful load time
            if (cached) {
                StatsManager.Instance.LogEvent("MachineLoadedFromCache", new Dictionary<string, object>() {
                { "machine", machineName },
                { "load_time", LoadTime }
            });
                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0){
                    PivStatManager.Instance.LogEvent("gameplay", "load_time", new Dictionary<string, object>() {
				        {"domain", "MachineLoadedFromCache"},
				        {"value1", LoadTime}
			        });
                }
            } else {
                StatsManager.Instance.LogEvent("MachineLoadedFromNet", new Dictionary<string, object>() {
                { "machine", machineName },
                { "load_time", LoadTime }
            });
                if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0){
                    PivStatManager.Instance.LogEvent("gameplay", "load_time", new Dictionary<string, object>() {
				        {"domain", "MachineLoadedFromNet"},
				        {"value1", LoadTime}
			        });
                }
            }

            // Unload(true) also unloads any objects loaded from the bundle, so a cache-warming
            // call keeps nothing in memory.
            if (warmCache) {
                Debug.Log("Request was only to warm the cache. Unloading assetBundle");
                ((DownloadHandlerAssetBundle)m_WWW.downloadHandler).assetBundle.Unload(true);
            } else {
				AssetBundle assetBundle = ((DownloadHandlerAssetBundle)m_WWW.downloadHandler).assetBundle;

				// With no name, the bundle's mainAsset is taken at once and the bar jumps to full.
				// Otherwise the named asset loads asynchronously while the bar covers the second
				// half.
				if (machineName == string.Empty || machineName == null) {
					Machine = assetBundle.mainAsset;

					if (progressBar != null) {
						progressBar.Value = 1.0f;
					}
				} else {
					AssetBundleRequest machineLoadRequest = assetBundle.LoadAssetAsync(machineName);

					if (progressBar != null) {
						UnityRunner.Instance.StartCoroutine(UpdateLoadAssetBundleProgress(machineLoadRequest, progressBar));
					}

					yield return machineLoadRequest;

					Machine = machineLoadRequest.asset;
				}

                Bundle = assetBundle;
                // Lets SlotLoader call Cleanup on this loader before the next machine loads.
                SlotLoader.LatestLoader = this;
            }

            m_WWW.Dispose();
            m_WWW = null;
        }

		UnityRunner.Instance.StopCoroutine(timer);
    }

    /// <summary>
    /// Maps download progress onto the first half of the bar; for example, 60% downloaded shows as
    /// 0.3.
    /// </summary>
    public IEnumerator UpdateDownloadProgress(UnityWebRequest www, LoadingBar progressBar) {
        while (!www.isDone) {
            progressBar.Value = www.downloadProgress * 0.5f;
            yield return null;
        }
    }

    /// <summary>
    /// Maps asset loading onto the second half of the bar; for example, a request progress of 0.4
    /// shows as 0.7.
    /// </summary>
    public IEnumerator UpdateLoadAssetBundleProgress(AssetBundleRequest request, LoadingBar progressBar) {
        while (!request.isDone) {
            progressBar.Value = 0.5f + (request.progress * 0.5f);
            yield return null;
        }
    }

    /// <summary>
    /// Bundle must already be set. Unload(true) also unloads assets taken from it, such as Machine.
    /// </summary>
    public void Cleanup() {
        Bundle.Unload(true);
    }    
}
