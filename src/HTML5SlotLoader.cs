/*
 * Runs a partner's HTML5 slot game inside an in-app web view. Start prepares the scene and the
 * shared UI, sends the player's balance to the server, starts a three-second read-back loop, then
 * waits on LoadWebview. LoadWebview creates the web view and starts LoadThirdPartyURL, which
 * requests the game's URL; three seconds later DestroyLoader swaps the loading screen for the top
 * UI. After that, dialog events, app pauses and a network observer decide whether the web view is
 * shown. GoToLobby removes the web view, syncs once more and loads the lobby scene. The
 * webViewVisible flag, kept by the dialog handlers, is the state that RefreshVisibility and resume
 * rely on.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HTML5SlotLoader : SlotLoader
{
    public WebViewObject webViewObject;
    private string machineName;
    /// <summary>
    /// Whether the web view should be shown when nothing else hides it; set false while a dialog is
    /// shown and recomputed when dialogs close.
    /// </summary>
    private bool webViewVisible;
    /// <summary>
    /// Set in DestroyLoader; until then OnApplicationPause does nothing, so pausing during loading
    /// neither mutes nor hides the web view.
    /// </summary>
    private bool loaded;
    public List<GameObject> DestroyOnLoad;
    public GameObject TopUI;
    public GameObject TopUIV2;
    public GameObject ModalBG;

    /// <summary>
    /// Fraction of the screen height left above the web view as its top margin.
    /// </summary>
    public float topPercentage = 0.2f;
    private string CurrentThirdPartyLoaderUrl;
    public BundleDescription CurrentBundle;
    /// <summary>
    /// Credits the last partner spin appears to have cost; it is stored as a user resource so it
    /// survives between sessions, and CheckOOC compares the balance with it.
    /// </summary>
    private double LatestThirdPartyBetSize;
    /// <summary>
    /// Balance seen on the previous CheckOOC tick, used to measure how much a spin took.
    /// </summary>
    private double LastUserCredits;

    public UILogic UI { get; set; }

    /// <summary>
    /// Attaches itself to the network manager when built in Start; it is detached in OnDestroy and
    /// when the disconnect dialog is confirmed.
    /// </summary>
    private NetworkManagerObserver NMObserver;

    /// <summary>
    /// Called by the network observer on each notification. While online it does nothing; offline
    /// it queues a dialog whose OK button closes dialogs, detaches the observer and returns to the
    /// lobby.
    /// </summary>
    public void CheckInternetConnection()
    {
      if (!NetworkManager.Instance.IsInternetAvailable())
      {
        string age = "Oh, no! It appears you have been disconnected from the internet. You must be connected in order to play Spin Games. You will be returned to the lobby now, and your level & coins will be restored to the most recent, saved amounts. We apologize for this inconvenience!";
        System.Action okAction = delegate
        {
          DialogManager_OnCloseDialogs();
          NetworkManager.Instance.Detach(this.NMObserver);
          StopCoroutine(CheckOOC());
          GoToLobby();
        };
        var dialog = UI.DialogManager.CreateDialog<GenericDialog>("GenericDialog", "DialogPrefabs/");

        dialog.Init(string.Empty, age, okAction, false, true);
        UI.DialogManager.Queue(dialog, false);
      }
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for LoadWebview; the steps before that set up the UI and
    /// balance state that later code reads.
    /// </summary>
    private IEnumerator Start()
    {
        if (ModalBG != null)
        {
            ModalBG.gameObject.SetActive(false);
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        StatsManager.Instance.QuickEvent("MachineLoad_Started");

        // The shared UILogic is found by type; its open dialogs are closed for the scene change
        // and its modal background is hidden.
        UI = FindObjectOfType<UILogic>();
        if (UI != null)
        {
            UI.DialogManager.CloseForTransition();
            UI.HideModalBG();
        }

        if (LoadCam != null)
        {
            LoadCam.transparencySortMode = TransparencySortMode.Orthographic;
        }

        if (UI != null)
        {
            UI.Camera.clearFlags = CameraClearFlags.SolidColor;
        }

        LoadTarget target = Util.LevelLoadTarget;
        Progress.Value = 0;

        // Machines whose name contains "Hourly" skip the interstitial ad; every other machine load
        // triggers it.
        if (!target.MachineName.Contains("Hourly"))
        {
            AdManager.Instance.TriggerInterstitialAd("slot_machine_load");
        }

        LatestMachine = target.MachineName;
        // Any load type other than exactly "Local" counts as remote.
        bool remote = target.LoadType != "Local";

        // A loader left registered from an earlier machine is cleaned up and unregistered before
        // this one starts.
        if (LatestLoader != null)
        {
            LatestLoader.Cleanup();
            LatestLoader = null;
        }

        HTML5SpecificUI machineUI = FindObjectOfType<HTML5SpecificUI>();
        UI.CurrentSlotMachineUI = machineUI;

        NMObserver = new NetworkManagerObserver(this);
        // Restores the last measured partner bet size, so the out-of-credits check has a threshold
        // before any spin is measured this session.
        LatestThirdPartyBetSize = UserManager.Instance.User.GetResource("LatestThirdPartyBetSize").Count;
        // The player's balance goes to the server before the partner's game plays on it and it is
        // read back from there.
        UserManager.Instance.SyncCustomerWithServer(true, result => StartCoroutine(PeriodicCustomerSync()));
        yield return StartCoroutine(LoadWebview(target.MachineName, remote));
    }

    /// <summary>
    /// Finds the bundle whose name matches the machine; with no match the coroutine ends, no web
    /// view is created and loading never completes.
    /// </summary>
    private IEnumerator LoadWebview(string machineName, bool remote)
    {
        CurrentBundle = ConfigManager.Instance.Bundles.Find(b => b.Name == machineName);
        if (CurrentBundle != null)
        {
            this.machineName = machineName;
            // Moves the progress bar toward half over ten seconds; DestroyLoader kills this tween
            // once loading is treated as finished.
            HOTween.To(Progress, 10f, new TweenParms().Prop("Value", 0.5f));
            UserManager.Instance.User.SetString("CurrentThirdPartyGame", machineName);

            bool useCrosswalk = false;

            // Removed again in OnDestroy; each dialog shown hides the web view, and closing
            // dialogs may show it again.
            UI.DialogManager.OnShowDialogs += DialogManager_OnShowDialogs;
            UI.DialogManager.OnCloseDialogs += DialogManager_OnCloseDialogs;
            UI.OnGotoLobby += UI_OnGotoLobby;

            PersistedLogicManager.Instance.SetLoadingMusicOutputGroup();
            PersistedLogicManager.Instance.SetAmbienceMusicOutputGroup();
            SlotsAudioManager.Instance.ChangeMixerSnapshot("Normal play mode", 1f);

            // The web view lives on its own new GameObject rather than on this one.
            webViewObject = (new GameObject("WebViewObject")).AddComponent<WebViewObject>();
            
            // Reads the Android build version class through JNI; the using block disposes the Java
            // handle.
            using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
            {
              int apiLevel = version.GetStatic<int>("SDK_INT"); ;
              useCrosswalk = apiLevel < 21;
            }

            // Any load error sends the player back to the lobby; messages from the page are
            // ignored.
            webViewObject.Init(
                cb: msg => { },
                transparent: false,
                ua: string.Empty,
                err: (msg) =>
                {
                    GoToLobby();
                },
                httpErr: null,
                started: (msg) =>
                {
                  StatsManager.Instance.QuickEvent("Machine_Started");
                  AppboyManager.Instance.LogCustomEvent("Machine_Started");
                  // When a page starts loading, it is given a window.Unity.call function that
                  // navigates to a unity: URL carrying the message, so the page can signal the app
                  // by navigation.
                  webViewObject.EvaluateJS(
                    "\n" +
                    "                      window.Unity = {\n" +
                    "                        call: function(msg) {\n" +
                    "                          window.location = 'unity:' + msg;\n" +
                    "                        }\n" +
                    "                      }\n" +
                    "                    ");
                  }, 
                hooked: true, 
                cookies: null);

            // Example: with topPercentage 0.2 on a 1920-pixel-tall screen, the web view starts 384
            // pixels from the top.
            int topMargin = (int)(topPercentage * Screen.height);
            webViewObject.SetMargins(0, topMargin, 0, 0);            
            // Started without waiting, so LoadWebview ends on the next frame while the URL load
            // runs on its own.
            StartCoroutine(LoadThirdPartyURL());
            yield return null;
        }
    }

    /// <summary>
    /// Looks up the game's URL the same way LoadThirdPartyURL does and loads it into the existing
    /// web view; CurrentBundle and webViewObject must already be set by LoadWebview.
    /// </summary>
    public void ReloadGame()
    {
        string game_url = ThirdPartyManager.Instance.GetDataByGameId(CurrentBundle.ProviderData[Engine.Provider.Synergy2]).url;
        webViewObject.LoadURL(game_url);
    }

    /// <summary>
    /// Offers the lobby or more credits; choosing more credits opens the purchase dialog and
    /// restarts the out-of-credits polling.
    /// </summary>
    void ShowOOCDialog()
    {
      System.Action gotoLobby = () =>
      {
        GoToLobby();
      };

      System.Action addCreditsAction = () =>
      {
        UI.ShowPurchaseDialog("ThirdPartyOOC", string.Empty, null, "MainPage");
        StopCoroutine(CheckOOC());
        StartCoroutine(CheckOOC());
      };
      UI.ShowGenericYesNoDialog("Hey, High Roller! Would you like to add more credits or go back to the lobby?", gotoLobby, addCreditsAction, false, "Lobby", "More Credits");
    }

    /// <summary>
    /// Loading counts as complete three seconds after the URL is requested; no event from the page
    /// is awaited before the loader is removed.
    /// </summary>
    private IEnumerator LoadThirdPartyURL()
    {
        string url = ThirdPartyManager.Instance.GetDataByGameId(CurrentBundle.ProviderData[Engine.Provider.Synergy2]).url;
        Debug.Log("ThirdParty URL: " + url);
        webViewObject.LoadURL(url);
        yield return new WaitForSeconds(3);
        HTML5Callbacks_OnLoadComplete();
    }

    /// <summary>
    /// Polls the balance every two seconds. A drop between ticks is taken as the latest bet: 1000
    /// credits last tick and 950 now makes the bet 50, which is saved. If the balance then falls
    /// below that bet, for example 30 under 50, and no dialog is open, the out-of-credits dialog is
    /// shown.
    /// </summary>
    private IEnumerator CheckOOC()
    {
      int tick = 0;
      while(true)
      {      
        tick += 1;
        // A rise, such as a win or a purchase, leaves the stored bet unchanged.
        if (LastUserCredits > UserManager.Instance.User.Credits)
        {
            LatestThirdPartyBetSize = (LastUserCredits - UserManager.Instance.User.Credits);
            UserManager.Instance.User.SetResource("LatestThirdPartyBetSize", LatestThirdPartyBetSize);
        }

        Debug.Log("LatestThirdPartyBetSize " + LatestThirdPartyBetSize + " tick: " + tick);
        if (UserManager.Instance.User.Credits < LatestThirdPartyBetSize && UI.DialogManager.GetCurrentDialogs().Count <= 0)
        {
            ShowOOCDialog();
            StopCoroutine(CheckOOC());
            Debug.Log("showing OOC ");
        }
        LastUserCredits = UserManager.Instance.User.Credits;
        yield return new WaitForSeconds(2);
      }
    }

    
    /// <summary>
    /// Reads the balance the partner's game leaves on the server every three seconds for as long as
    /// this object is alive.
    /// </summary>
    private IEnumerator PeriodicCustomerSync()
    {
            while (true)
            {
                    UserManager.Instance.SyncUserWithCustomer(null, false);
                    yield return new WaitForSeconds(3);
            }
    }
    

    /// <summary>
    /// Copies a local wrapper page and its script from streaming assets to persistent storage, then
    /// opens the copied page from disk. URL is a fixed file name, so the http branch is never
    /// taken. The loader is marked complete before copying starts.
    /// </summary>
    IEnumerator GenerateAndLoadWrapperURL()
    {

      HTML5Callbacks_OnLoadComplete();
      string URL = "WebViewWrapper.html";
        if (URL.StartsWith("http"))
        {
            webViewObject.LoadURL(URL.Replace(" ", "%20"));
        }
        else
        {
            // The .js copy comes first because the loop stops after loading the .html, so the
            // script is on disk before the page opens.
            string[] exts = new string[]{".js", ".html"};
            foreach(var ext in exts) {
                var url = URL.Replace(".html", ext);
                var src = System.IO.Path.Combine(Application.streamingAssetsPath, url);
                var dst = System.IO.Path.Combine(Application.persistentDataPath, url);
                byte[] result = null;
                // On Android the streaming assets path carries a scheme and sits inside the
                // package, so it is read through WWW rather than the file system.
                if (src.Contains("://"))
                {  // for Android
                    var www = new WWW(src);
                    yield return www;
                    result = www.bytes;
                }
                else
                {
                    result = System.IO.File.ReadAllBytes(src);
                }
                System.IO.File.WriteAllBytes(dst, result);
                if (ext == ".html")
                {
                    // Spaces in the path are encoded as %20 so the file URL stays valid.
                    webViewObject.LoadURL("file://" + dst.Replace(" ", "%20"));
                    break;
                }
            }
        }
    }

    private void HTML5Callbacks_OnLoadComplete()
    {
        StatsManager.Instance.QuickEvent("Machine_StartComplete");

        StartCoroutine(DestroyLoader());
    }

    /// <summary>
    /// Switches from loading to play: sets loaded, stops the progress tween and activates the top
    /// UI, which becomes the current machine UI.
    /// </summary>
    private IEnumerator DestroyLoader()
    {
        loaded = true;

        HOTween.Kill(Progress);

        // For these two link schemes the second top UI is used when it is assigned; otherwise
        // TopUI is used and must be assigned.
        if ((PlatformConstants.LINK_SCHEME == "TripleDouble" || PlatformConstants.LINK_SCHEME == "HollywoodJackpot") && TopUIV2 != null)
        {
            TopUIV2.gameObject.SetActive(true);
            UI.CurrentSlotMachineUI = TopUIV2.GetComponent<BaseMachineSpecificUI>();
        }
        else
        {
            TopUI.gameObject.SetActive(true);
            UI.CurrentSlotMachineUI = TopUI.GetComponent<BaseMachineSpecificUI>();
        }

        // Waits for the end of the frame so the top UI is active before the loading objects are
        // destroyed.
        yield return new WaitForEndOfFrame();

        if (DestroyOnLoad != null)
        {
            foreach (GameObject obj in DestroyOnLoad)
            {
                Destroy(obj);
            }
        }

        // Reusing the close handler closes any dialogs and sets the first web view visibility from
        // whether any remain.
        DialogManager_OnCloseDialogs();
        yield return null;
    }

    /// <summary>
    /// After closing all dialogs, the web view is shown only if no dialog is still queued or
    /// current, so a queued dialog keeps it hidden.
    /// </summary>
    private void DialogManager_OnCloseDialogs()
    {
        UI.DialogManager.CloseAllDialogs();
        webViewVisible = UI.DialogManager.GetQueuedDialogs().Count == 0 && UI.DialogManager.GetCurrentDialogs().Count == 0;
        RefreshVisibility();
        if (ModalBG != null)
        {
            ModalBG.gameObject.SetActive(false);
        }
    }

    private void DialogManager_OnShowDialogs()
    {
        webViewVisible = false;
        RefreshVisibility();
        if (ModalBG != null)
        {
            ModalBG.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Applies the last decided visibility; used after dialogs close and when the app resumes.
    /// </summary>
    private void RefreshVisibility()
    {
        setWebViewVisilibity(webViewVisible);
    }

    /// <summary>
    /// Restores 60 fps, unsubscribes from UI events and the network manager, and destroys the web
    /// view component if it still exists.
    /// </summary>
    private void OnDestroy()
    {
        Application.targetFrameRate = 60;

        if (UI != null)
        {
            UI.DialogManager.OnShowDialogs -= DialogManager_OnShowDialogs;
            UI.DialogManager.OnCloseDialogs -= DialogManager_OnCloseDialogs;
            UI.OnGotoLobby -= UI_OnGotoLobby;
        }
        NetworkManager.Instance.Detach(NMObserver);
        
        if (webViewObject != null && webViewObject.gameObject != null)
        {
            Destroy(webViewObject);
        }
    }


  public void UI_OnGotoLobby(object sender, System.EventArgs e)
  {
    GoToLobby();
  }

  /// <summary>
  /// Removes the web view first, then syncs the user. The lobby scene loads only in the sync
  /// callback, after the third-party session flag, the mixer override and the stored game name are
  /// cleared.
  /// </summary>
  public void GoToLobby()
  {
    if (webViewObject != null && webViewObject.gameObject != null)
    {
        Destroy(webViewObject);
    }

    UserManager.Instance.SyncUserWithCustomer(() =>
    {
      UserManager.Instance.User.InThirdPartySession = false;
      SlotsAudioManager.Instance.UnsetOverrideMixer();
      UserManager.Instance.User.SetString("CurrentThirdPartyGame", string.Empty);
      SceneManager.LoadScene("LobbyLoader");
    }, true);
  }

    private void UI_OnSoundSettingsChanged()
    {
        // Passes the current sound settings to the page through the web view.
        HTML5Callbacks.OnSoundSettingsChanged(webViewObject);
    }

    /// <summary>
    /// Appends device details as query parameters, each starting with &amp;, so the URL must
    /// already carry a query string; every value except the deviceType enum name is URL-escaped.
    /// </summary>
    private string appendDeviceInfo(string url)
    {
        url += "&deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel);
        url += "&deviceName=" + WWW.EscapeURL(SystemInfo.deviceName);
        url += "&deviceType=" + SystemInfo.deviceType;
        url += "&graphicsDeviceVersion=" + WWW.EscapeURL(SystemInfo.graphicsDeviceVersion);
        url += "&operatingSystem=" + WWW.EscapeURL(SystemInfo.operatingSystem);
        url += "&platform=" + WWW.EscapeURL(Application.platform.ToString());

        return url;
    }

    /// <summary>
    /// Builds a comma list of bet amounts for the player's level on this machine: bets 100, 500 and
    /// 1000 give &amp;options.bets=100,500,1000, and no bets give an empty value.
    /// </summary>
    private string appendBetInfo(string url, string machineName)
    {
        var bets = ConfigManager.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum, machineName);
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        bool first = true;
        foreach (Bet bet in bets)
        {
            if (!first)
            {
                sb.Append(",");
            }
            first = false;
            sb.Append(bet.BetAmount);
        }
        return url + "&options.bets=" + sb.ToString();
    }

    /// <summary>
    /// Relays each network manager notification to CheckInternetConnection; it attaches itself on
    /// construction, so creating one is enough to start receiving updates.
    /// </summary>
    private class NetworkManagerObserver : Observer
    {
        private HTML5SlotLoader parent;

        public NetworkManagerObserver(HTML5SlotLoader instance)
        {
            parent = instance;
            NetworkManager.Instance.Attach(this);
        }

        public override void Update()
        {
            parent.CheckInternetConnection();
        }
    }

    /// <summary>
    /// Ignored until loading finishes. Pausing mutes the page and hides the web view; resuming
    /// restores the visibility chosen by the dialog handlers and reapplies sound settings.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
            if (loaded)
            {
                    if (pauseStatus)
                    {
                            HTML5Callbacks.TurnOffSounds(webViewObject);
                            setWebViewVisilibity(false);
                    }
                    else
                    {
                            RefreshVisibility();
                            HTML5Callbacks.OnSoundSettingsChanged(webViewObject);
                    }
            }
    }

    /// <summary>
    /// Showing the web view lowers Unity's target frame rate to 10, and hiding it restores 60;
    /// webViewObject must be set.
    /// </summary>
    private void setWebViewVisilibity(bool visible)
    {
            if (visible)
            {
                    Application.targetFrameRate = 10;
            } else
            {
                    Application.targetFrameRate = 60;
            }

            webViewObject.SetVisibility(visible);
    }
}
