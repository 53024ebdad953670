/*
 * Shows a game event with a downloaded image, a remaining-time readout and an optional action
 * button. Start hides the object; the Init coroutine downloads the image, builds a sprite from it,
 * reveals the object on success, then reads the event's modifiers to set up the action button and
 * fills the texts. Open starts a once-per-second timer refresh that Close stops. The action button
 * records the event as seen, runs the machine-unlock, purchase-dialog and promotion handlers in
 * that order, and closes; Close also removes button handlers and logs a cancel event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.Networking;

public class GameEventDialog : DialogView {
    public GameObject ActionButtonGO;
    public tk2dUIItem ActionButton;
    public tk2dUIItem CloseButton;
    public GameObject TimeRemainingGO;
    public tk2dTextMesh TimeRemaining;
    public tk2dTextMesh ComingSoon;
    public tk2dSprite EventImage;
    public string DialogName = null;
    public string DialogSource = null;

    /// <summary>
    /// Set from the unlock-machines modifier in Init; makes the action button load a random listed
    /// machine instead of the first.
    /// </summary>
    private bool IsLoadRandomMachine {
        get;
        set;
    }

    private Coroutine timeUpdate;
    private GameEvent activeEvent;
    
    /// <summary>
    /// Starts hidden; Init reveals the object once the image download succeeds.
    /// </summary>
    void Start() {
        // button handlers
        if (CloseButton != null) {
            CloseButton.OnClick += CloseButton_OnClick;
        }
        // prepopulate until the filled event comes in async
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Meant to run as a coroutine: it yields while the texture downloads, so the image and the
    /// rest of the setup arrive frames after the call.
    /// </summary>
    public IEnumerator Init(GameEvent activeEvent, string imageURL, string source) {
        UnityWebRequest imageDownload = UnityWebRequestTexture.GetTexture(imageURL);
        DialogSource = source;
        // Wait for download to complete
        yield return imageDownload.Send();

        try {
            if (UnityWebRequestEx.IsSuccessfulRequest(imageDownload)) {
				Texture2D mainImage = ((DownloadHandlerTexture)imageDownload.downloadHandler).texture as Texture2D;

                if (EventImage != null) {

					// Wraps the whole texture as one sprite named "Image" at 32 pixels per meter,
					// anchored at its center; a 256 by 128 texture gives the rect (0, 0, 256, 128)
					// and anchor (128, 64).
					tk2dSpriteCollectionData data = tk2dSpriteCollectionData.CreateFromTexture(mainImage,
							tk2dSpriteCollectionSize.PixelsPerMeter(32), 
							new string[] { "Image" },
							new Rect[] { new Rect(0, 0, mainImage.width, mainImage.height) }, 
							new Vector2[] { new Vector2(mainImage.width / 2f, mainImage.height / 2f) });

					EventImage.SetSprite(data, "Image");
                    EventImage.gameObject.SetActive(true);

                    // The dialog becomes visible here once the download succeeded and an
                    // EventImage is assigned.
                    gameObject.SetActive(true);
                }
            }
        } catch {
            StatsManager.Instance.LogEvent("TextureDownloadFailed", new Dictionary<string, object>() {
                {"source", "GameEventDialog"}
            });

            Debug.LogWarning("Error loading carousel image: " + imageURL);
            Close();
        }

        this.activeEvent = activeEvent;

        // NOTE: Event most likely has more than one action, so we look for
        // first one that matches our requirements
        
        if (activeEvent.Modifiers != null) {
            // Only the first unlock-machines modifier counts; events without one never get the
            // action button handler attached, so the purchase and promotion handlers are reachable
            // only when this modifier exists.
            var unlockMachinesAction = activeEvent.Modifiers.FirstOrDefault(mod => mod is UnlockMachinesModifier);

            if (unlockMachinesAction != null) {
                if (ActionButtonGO != null) {

                    // Use Play button or play random machine button
                    ActionButtonGO.SetActive(((UnlockMachinesModifier)unlockMachinesAction).UsePlayButton);           
                } else {
                    Debug.LogError(@"One or more game event dialogs are outdated; the prefabs are not linked up correctly for your current config settings.");
                }

                if (ActionButton != null) {
                    ActionButton.OnClick += ActionButton_OnClick;
                }
                
                IsLoadRandomMachine = ((UnlockMachinesModifier)unlockMachinesAction).PlayRandomMachine;
            }
        }

        // Filled once now; UpdateTimeRemaining keeps it current once Open starts the timer.
        TimeRemaining.text = GameEventManager.Instance.FormatRemainingTime(activeEvent);

        // The countdown object is only switched on here; for events without a countdown its prefab
        // state stands.
        if (activeEvent.UseCountdownTimer) {
            if (TimeRemainingGO != null) {
                TimeRemainingGO.SetActive(true);
            } else {
                Debug.LogError(@"One or more game event dialogs are outdated; the prefabs are not linked up correctly for your current config settings.");
            }
        }

        ComingSoon.text = activeEvent.ComingSoon;
        ComingSoon.color = activeEvent.FontColor;

        StatsManager.Instance.LogEvent("gameEventDialogView", new Dictionary<string, object>() {
            { "event", activeEvent.Key }
        });
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                {"domain", source},
                {"kingdom", "gameEvent"},
                {"phylum", "open"}
            });
        }
    }

    /// <summary>
    /// Loops until Close stops it, refreshing the text each second while the event is set and the
    /// dialog is active.
    /// </summary>
    IEnumerator UpdateTimeRemaining() {
        while (true) {
            yield return new WaitForSeconds(1.0f);
            if (activeEvent != null && this.gameObject != null && this.gameObject.activeSelf && TimeRemaining != null) {
                this.TimeRemaining.text = GameEventManager.Instance.FormatRemainingTime(activeEvent);
            }
        }
    }

    void CloseButton_OnClick() {
        // Records the local time under the event's dialog-seen key in the user's dates.
        UserManager.Instance.User.Dates[activeEvent.GetDialogSeenKey()] = DateTime.Now;
        Close();
    }

    void HandleActionPurchaseDialogModifier() {
        var purchaseDialogAction = activeEvent.Modifiers.FirstOrDefault(m => m is PurchaseDialogModifier) as PurchaseDialogModifier;

        if (purchaseDialogAction != null) {
            // Only the "Open" action does anything; other actions are ignored, as is a missing
            // UILogic in the scene.
            if (purchaseDialogAction.Action == "Open") {
                UILogic logic = FindObjectOfType<UILogic>() as UILogic;

                if (logic != null) {
                    logic.ShowPurchaseDialog("game_event_dialog", string.Empty, null, "MainPage");
                }
            }
        }
    }

    void HandleActionPromotionEvent() {
        if (activeEvent is PromotionEvent) {
            PromotionEvent promoEvent = activeEvent as PromotionEvent;

            // A promotion with a non-empty BuyActionPackage and a lobby in the scene gets a
            // purchase flow.
            if (promoEvent.BuyActionPackage != string.Empty) {
                LobbyOrthoLogic lobby = FindObjectOfType<LobbyOrthoLogic>() as LobbyOrthoLogic;
                if(lobby != null) {
                    var packages = PlatformConstants.PurchaseManager.GetPackagesForPage("PromotionUpsellPage", PurchasePackageManager.PackageSortOption.Excluded);
                    int experiment = UserManager.Instance.GetExperiment("EventUpsell");
                    // The package is picked by the EventUpsell experiment value as an index into
                    // the page's package list; a value of 1 selects the second package.
                    PurchasePackage purchasePackage = packages[experiment];

                    UILogic logic = FindObjectOfType<UILogic>() as UILogic;

                    if (logic != null) {
                        // Captured so the success callback can hide this dialog; the null check
                        // there covers the object having been destroyed before the purchase
                        // completes.
                        GameObject capturedGO = this.gameObject;
                        var executor = logic.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");

                        executor.OnSuccess += delegate() {
                            if(capturedGO != null) {
                                capturedGO.SetActive(false);
                            }
                        };

                        // Closing the purchase executor also closes this dialog.
                        executor.OnClose += Close;

                        executor.Init(purchasePackage, "PromotionEventDialog", string.Empty, true, null);
                        logic.DialogManager.Queue(executor, true);
                    }
                }
            }
        }
    }

    void HandleActionUnlockMachinesModifier() {
        var unlockMachinesAction = activeEvent.Modifiers.FirstOrDefault(m => m is UnlockMachinesModifier) as UnlockMachinesModifier;

        if (unlockMachinesAction != null) {
            if (unlockMachinesAction.Machines.Count > 0) {
                int machineIndex = 0;

                if (this.IsLoadRandomMachine) {
                    // The integer form of Range excludes its upper bound, so with 3 machines this
                    // yields 0, 1 or 2.
                    machineIndex = UnityEngine.Random.Range(0, unlockMachinesAction.Machines.Count);
                }

                string machine = unlockMachinesAction.Machines[machineIndex];

                // Without the random flag the first listed machine is loaded; an empty list loads
                // nothing.
                Util.LoadSlotLevel(machine, "Remote", false, 0);
            }
        }
    }

    void ActionButton_OnClick() {
        UserManager.Instance.User.Dates[activeEvent.GetDialogSeenKey()] = DateTime.Now;
        HandleActionUnlockMachinesModifier();
        HandleActionPurchaseDialogModifier();
        HandleActionPromotionEvent();
        Close();
    }

    public override void Open() {
        base.Open();
        // Kept so Close can stop this coroutine.
        this.timeUpdate = StartCoroutine(UpdateTimeRemaining());
    }

    public override void Close() {
        if (this.timeUpdate != null) {
            StopCoroutine(this.timeUpdate);
        }

        // Remove handlers for buttons so they don't trigger
        ActionButton.OnClick -= ActionButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;

        base.Close();

        // Logged on every Close, including after the action button, with the event key set in
        // Init.
        StatsManager.Instance.LogEvent("gameEventDialogCancel", new Dictionary<string, object>() {
            { "event", activeEvent.Key }
        });
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>() {
                {"domain", DialogSource},
                {"kingdom", "gameEvent"},
                {"phylum", "close"}
            });
        }
    }
}
