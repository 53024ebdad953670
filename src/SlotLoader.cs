/*
 * Runs a machine load when its scene starts. It tidies the UI, may show an interstitial ad,
 * unloads the previous machine's bundle and then loads the new one. LoadSceneWithFallbacks first
 * tries a bundle in StreamingAssets for local targets and otherwise downloads it, making up to
 * three attempts. It then loads the scene named after the machine. The static LatestLoader and
 * LatestMachine carry the current bundle and machine name into later scenes, and if no bundle is
 * obtained the player is sent to LobbyLoader.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class SlotLoader : MonoBehaviour {
	public LoadingBar Progress;
	public Camera LoadCam;
	const float ANIMATION_SPEED_SEC = 1.0f;
	private GameObject LoadingScreen { get; set; }
	/// <summary>
	/// Cleared in Start and set only when a bundle loads, so a null value after the load attempts
	/// means every path failed.
	/// </summary>
	public static AssetBundleLoader LatestLoader;
	public static string LatestMachine = null;
    public GameObject ReelPrefab;

    IEnumerator Start() {
		StatsManager.Instance.QuickEvent("MachineLoad_Started", false);
		UILogic ui = GameObject.FindObjectOfType<UILogic>();
		if (ui != null) {
			ui.DialogManager.CloseForTransition();
			ui.HideModalBG();
		}

		if (this.LoadCam != null) {
		    this.LoadCam.transparencySortMode = TransparencySortMode.Orthographic;
		}

		UILogic UI = (UILogic)FindObjectOfType(typeof(UILogic));
		if (UI != null) {
			UI.Camera.clearFlags = CameraClearFlags.SolidColor;
		}

		// The target must already be set by whoever triggered this scene, since its fields are
		// read without a null check.
		LoadTarget target = Util.LevelLoadTarget;		
		Progress.Value = 0f;

		if (this.ShouldShowAd(target)) {
			AdManager.Instance.TriggerInterstitialAd("slot_machine_load");
		}

        // This will work because all things that receive LatestLoader should NOT be destroyed on load. Also we just need to store one single reference at a time
        LatestMachine = target.MachineName;
        MultiSlotLoader.TargetMachine = target.MachineName;
        // Any LoadType other than exactly "Local" counts as remote.
        bool remote = target.LoadType == "Local" ? false : true;

		StatsManager.Instance.FTUEMilestone("ftue_load_" + target.MachineName);
        // The previous machine's bundle and its assets are unloaded, and the reference is dropped,
        // so the null check after loading reflects only this load.
        if (LatestLoader != null) {
			LatestLoader.Cleanup();
            LatestLoader = null;
        }

        yield return StartCoroutine(LoadSceneWithFallbacks(target.MachineName, remote));
    }

	/// <summary>
	/// A machine name containing "Hourly", or a user with pending mailFreespins, gets no ad.
	/// </summary>
	bool ShouldShowAd(LoadTarget target) {
		if (target.MachineName.Contains("Hourly")) {
			return false;
		}

		if (UserManager.Instance.User.GetResource("mailFreespins").Count > 0) {
			return false;
		}

		return true;
	}

	private IEnumerator LoadSceneWithFallbacks(string machineName, bool remote) {
        // Aggressive GC
        System.GC.Collect();

        // First try loading the local AssetBundle
        bool attemptRemote = true;
        if (!remote) {
            // Looks for a file named after the machine inside StreamingAssets; its load progress
            // fills the first half of the bar.
            AssetBundleCreateRequest assetBundleRequest = AssetBundle.LoadFromFileAsync(Application.streamingAssetsPath + "/" + machineName);
            while (!assetBundleRequest.isDone) {
                Progress.Value = (assetBundleRequest.progress * 0.5f);
                yield return null;
            }
		
            if (assetBundleRequest.assetBundle != null) {
                // Only Bundle is set and Machine stays null, because the scene itself is loaded
                // afterwards by name.
                LatestLoader = new AssetBundleLoader { Bundle = assetBundleRequest.assetBundle };
                attemptRemote = false;
            }
        }

        // If that fails, try loading the remote AssetBundle.
        if (attemptRemote) {
            string url = AssetBundleManager.GetMachineBundleUrl(machineName);
            uint version = AssetBundleManager.GetMachineBundleVersion(machineName);
      
            const int MAX_RETRIES = 3;

            // Each try builds a fresh request with CRC 0, and the loop stops at the first one that
            // yields a bundle. Three failures leave LatestLoader null.
            for (int i = 0; i < MAX_RETRIES; i++) {
                using (UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url, version, 0)) {
                    request.disposeDownloadHandlerOnDispose = true;
                    request.Send();
                    // Also exits on a network error, so a dropped connection does not keep the
                    // loop waiting.
                    while (!request.isDone && !request.isNetworkError) {
                        Progress.Value = request.downloadProgress * 0.5f;
                        yield return null;
                    }

                    if (request.IsSuccessfulRequest()) {
                        DownloadHandlerAssetBundle handler = request.downloadHandler as DownloadHandlerAssetBundle;

                        if (handler != null && handler.assetBundle != null) {
                            LatestLoader = new AssetBundleLoader {
                                Bundle = handler.assetBundle
                            };
                            break;
                        }
                    }
                }
            }
        }

        // No luck finding the machine, fallback to lobby loader.
        if (LatestLoader == null) {
            SceneManager.LoadScene("LobbyLoader");

            // The lost-connection dialog is queued only when the experiment value is exactly 1.
            if (UserManager.Instance.GetExperiment("NoInternetDialog") == 1) {
                UILogic ui = GameObject.FindObjectOfType<UILogic>();
                if (ui != null) {
                    SimpleDialog dialog = ui.DialogManager.CreateDialog<SimpleDialog>("LostConnectionDialog", "DialogPrefabs/");
                    ui.DialogManager.Queue(dialog, false);
                }
            }
            yield break;
        }

		StatsManager.Instance.QuickEvent("MachineLoad_Completing", false);

		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
			PivStatManager.Instance.LogEvent("gameplay", "machine", new Dictionary<string, object>() {
				{"domain", machineName},
				{"value5", UserManager.Instance.User.Credits}
			});
		}

		// Actually instantiate this sucker
		AsyncOperation sceneLoader = SceneManager.LoadSceneAsync(machineName);

		// A null result means no scene with the machine's name was available after the bundle
		// loaded.
		if (sceneLoader == null) {
			Debug.LogError("Found assetBundle but it didnt contain the machine scene. Did you make sure the bundle name matches the filename in bundles.bytes?");
			SceneManager.LoadScene("LobbyLoader");
			yield break;
		}

        while (!sceneLoader.isDone) {
            // Scene loading fills the second half of the bar.
            Progress.Value = 0.5f + (sceneLoader.progress * 0.5f);
			yield return null;
		}

		// LatestMachine was set in Start to this same machine name.
		ChallengeManager.Instance.OnEnterMachine(SlotLoader.LatestMachine);
        StatsManager.Instance.QuickEvent("MachineLoad_Instantiated", false);
    }
}
