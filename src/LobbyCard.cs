/*
 * Drives one slot-machine card in the lobby. Populate resets the card and fills in its art, tags,
 * lock state, jackpot fields, mastery pips and banner from a bundle and a lobby item. Update then
 * refreshes jackpot amounts and re-evaluates the lock every frame. Taps go through
 * OnClickInternal, which picks, in order, a feature-modifier dialog, a special-card action, a lock
 * response (unlock dialog, VIP lobby or flip) or the OnClick callback. Flip and the unlock
 * animation share the IsFlipped and m_unlocking flags, so the return rotation and the per-frame
 * lock refresh stay out of the unlock sequence.
 */
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Builds on DownloadableLobbyCard and uses its MachineName, loader, the static loaders map, the
/// download progress bar and its Update. Most public fields are optional scene links, and nearly
/// every use checks them for null first.
/// </summary>
public class LobbyCard : DownloadableLobbyCard
{
    public GameObject BackgroundFrame;
    /// <summary>
    /// Recomputed by every Populate call, and true only for the Featured and FeaturedPointer
    /// states, so a value set in the inspector does not last.
    /// </summary>
    public bool IsFeaturedMachine;
    /// <summary>
    /// When true, Populate starts the looping NewTagAnimation each time the card is shown with a
    /// New or NewVIP state.
    /// </summary>
    public bool NewTagBounce = true;
    public tk2dUIItem Button;
    public tk2dSprite Image;
    public tk2dBaseSprite TintableBorder;
    public GameObject BackOfCard;
    public GameObject LockIcon;
    public tk2dTextMesh LevelText;
    public tk2dTextMesh LevelText2;
    public tk2dTextMesh LevelTextVIP;
    /// <summary>
    /// These sprites are dimmed to 0.3 grey by ShowLockIcon. ResetCard and the end of the
    /// lock-shrink tween in the unlock animation set them back to full white.
    /// </summary>
    public tk2dSprite[] LevelLockFadeImages;
    public GameObject RemoteDownloadIcon;

    public tk2dTextMesh MiniJackpotText;
    public tk2dTextMesh MajorJackpotText;
    public tk2dTextMesh GrandJackpotText;
    public GameObject DisableForProgressives;
    public GameObject EnableForProgressives;
    public GameObject JackpotDisplayGUI;

    public GameObject HighRollerTag;
    public GameObject NewTag;
    public GameObject ProgressiveTag;
    public GameObject FeaturedTag;

    public GameObject PayToUnlock;
    public GameObject LevelUnlock;

    public GameObject VIPLockFront;
    public GameObject VIPLockBack;

    public tk2dSprite VIPSpriteFront;
    public tk2dTextMesh VIPTierFront;
    public tk2dSprite VIPSpriteBack;
    public tk2dTextMesh VIPTierBack;

    public tk2dTextMesh DescriptionText;

    public tk2dTextMesh AlternativeLevelUnlockText;
    public tk2dTextMesh AlternativePriceUnlockText;
    public tk2dTextMesh PurchaseLevelUnlockText;

    public tk2dTextMesh DynamicMinBet;

    public GameObject DeluxeNewVFX;
    public GameObject DeluxeDefaultVFX;

    /// <summary>
    /// Only used in OnClickInternal: when a locked card has no unlock cost and does not take the
    /// VIP-lobby branch, a true value makes the tap flip the card instead of doing nothing.
    /// </summary>
    public bool FlipIfLocked = false;
    /// <summary>
    /// Delay, in seconds, between the end of the 0.2 s flip and the 0.2 s rotation back, so a
    /// flipped card shows its back for about 4.4 s in total.
    /// </summary>
    public const float StayFlippedSeconds = 4f;
    public AudioClip LockedSound;
    public GameObject SelectVFXPrefab;
    public GameObject ShineVFX;
    protected int vipTier = 0;

    /// <summary>
    /// Same text as the bundle name that CanShowLock treats as never locked.
    /// </summary>
    public static String ComingSoonCard = "ComingSoon";

    /// <summary>
    /// New and NewVIP show NewTag. VIP and NewVIP add the VIP point requirement to unlocking and
    /// use the VIP lock art. Featured and FeaturedPointer never lock. FeaturedPointer also replaces
    /// the art with the lobby_hot sprite and skips remote art and the banner.
    /// </summary>
    public enum CardState
    {
        Standard,
        New,
        Featured,
        FeaturedPointer,
        VIP,
        NewVIP,
    }

    /// <summary>
    /// Null after ResetCard, and stays null when Populate gets no bundle. In that case taps stop
    /// after the special-card actions, CanShowLock returns false and Update skips the jackpot
    /// refresh.
    /// </summary>
    public Engine.BundleDescription Bundle { get; protected set; }
    /// <summary>
    /// Called with Bundle only when the card is unlocked at tap time, or unconditionally through
    /// OnClickExternal.
    /// </summary>
    public Action<Engine.BundleDescription> OnClick { get; set; }
    protected bool IsProgressive { get; set; }
    protected bool IsHighRoller { get; set; }
    /// <summary>
    /// Set to true by Flip. It is cleared when the return tween ends or when UnlockAnimation turns
    /// the card back early.
    /// </summary>
    public bool IsFlipped { get; protected set; }
    /// <summary>
    /// At most one selection effect exists per card, because OnDown destroys the old one before
    /// making a new one.
    /// </summary>
    protected GameObject SelectVFXInstance { get; set; }
    /// <summary>
    /// Any true value makes CanShowLock return false. Populate sets it from its argument, and
    /// LoadRemoteBanner can later force it to true.
    /// </summary>
    protected bool ForceUnlocked { get; set; }

    /// <summary>
    /// Supplied by the owner of the card. UnlockAnimation calls it with the card's transform when
    /// asked to scroll, then waits 0.5 s before the confetti.
    /// </summary>
    public Action<Transform> CenterOn { get; set; }

    public CardState State { get; private set; }
    /// <summary>
    /// Chosen in Populate from the VIPConfig tiers, and falls back to tier 0 when the item's tier
    /// index is zero or out of range.
    /// </summary>
    public VIPTier VIPTier { get; private set; }
    public int Level { get; private set; }
    public Engine.Resource UnlockCost { get; set; }
    public CardSize Size { get; private set; }
    public int Column { get; set; }
    /// <summary>
    /// Captured once in Awake, because the unlock tween shrinks LockIcon to zero and ResetCard
    /// needs the prefab's own scale to restore it.
    /// </summary>
    private Vector3 PrefabLockScale { get; set; }
    public tk2dTextMesh UnlockCostText;

    // Added properties for status text display
    private tk2dTextMesh ProgressiveJackpotEventText { get; set; }

    //Confetti effect
    public GameObject VFX;
    /// <summary>
    /// Last confetti instance spawned by UnlockAnimation. It is parented to the card, so it moves
    /// and is destroyed with it.
    /// </summary>
    GameObject effect;

    /// <summary>
    /// Looked up once in Start. The dialog paths in OnClickInternal and ShowPromoDialog open their
    /// dialogs through its DialogManager.
    /// </summary>
    UILogic m_uiLogic;

    #region System events

    // Use this for initialization
    void Start()
    {
        if (this.ShineVFX != null)
        {
            this.ShineVFX.SetActive(false);
        }
        tk2dUIItem uiItem = GetComponent<tk2dUIItem>();
        if (uiItem != null)
        {
            uiItem.OnDown += OnDown;
            uiItem.OnUp += OnUp;
            uiItem.OnClick += OnClickInternal;
        }            
        m_uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();

        if (FavoritesButton != null)
        {
            // The favorites button is shown and wired only when the VideoSlotsIntro experiment
            // value is positive or BigHitLobbyMaster equals 2. Otherwise it is hidden and its
            // click is never subscribed.
            if ((UserManager.Instance.GetExperiment("VideoSlotsIntro")>0) || (UserManager.Instance.GetExperiment("BigHitLobbyMaster") == 2))
            {
                FavoritesButton.OnClick += FavoritesButton_OnClick;
                FavoritesButton.gameObject.SetActive(true);
                UpdateFavoritesButton();
            }
            else
            {
                FavoritesButton.gameObject.SetActive(false);
            }
        }

        //Make sure this is off when the card is initialized
        if (BackOfCard != null)
        {
            BackOfCard.SetActive(false);
        }
        // A special card whose sweepstakes flag "<SweepstakesName>_opted_in" is set hides its
        // button and art. Update repeats this check every frame, so opting in later hides the card
        // too.
        if (LobbyItemObj is SpecialLobbyCardItem)
        {
            SpecialLobbyCardItem card = LobbyItemObj as SpecialLobbyCardItem;
            if (UserManager.Instance.User.HasFlag(card.SweepstakesName + "_opted_in"))
            {
                Button.gameObject.SetActive(false);
                Image.gameObject.SetActive(false);
            }
        }
        if (OnlineOnlyMask != null)
        {
            OnlineOnlyMask.SetActive(false);
        }
    }

        /// <summary>
        /// Reading this property also hides the favorites button, as a side effect of the getter.
        /// </summary>
        public Engine.LobbyItem LobbyCardLobbyItem
        {
            get
            {
                if (FavoritesButton != null)
                {
                    FavoritesButton.gameObject.SetActive(false);
                }
                return LobbyItemObj;
            }
        }

    void Awake()
    {
        // Runs before Start and before any tween, so the scale captured here is the prefab's
        // authored lock scale.
        if (LockIcon != null)
            PrefabLockScale = new Vector3(LockIcon.transform.localScale.x, LockIcon.transform.localScale.y, LockIcon.transform.localScale.z);
    }

    /// <summary>
    /// Schedules removal of the press effect one second after release. It returns early when there
    /// is no effect or the card is inactive, because a coroutine cannot be started on an inactive
    /// object.
    /// </summary>
    protected void OnUp()
    {
        if (this.SelectVFXInstance == null || this.gameObject == null || !this.gameObject.activeSelf)
        {
            return;
        }
        StartCoroutine(DelayedDestroy());
    }

    /// <summary>
    /// After the one-second wait it destroys whatever instance is current. A new press inside that
    /// second replaces the instance, so the newer effect is the one removed.
    /// </summary>
    protected IEnumerator DelayedDestroy()
    {
        yield return new WaitForSeconds(1f);
        if (this.SelectVFXInstance == null)
        {
            yield break;
        }
        UnityEngine.Object.Destroy(this.SelectVFXInstance);
        yield break;
    }

    /// <summary>
    /// Spawns the press effect as a child at the card's local origin. With no prefab assigned,
    /// nothing happens.
    /// </summary>
    protected void OnDown()
    {
        if (SelectVFXPrefab == null)
            return;

        if (SelectVFXInstance != null)
            UnityEngine.Object.Destroy(SelectVFXInstance);

        SelectVFXInstance = UnityEngine.Object.Instantiate(SelectVFXPrefab) as GameObject;
        SelectVFXInstance.transform.parent = this.transform;
        SelectVFXInstance.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Tap order: feature-machine overrides win first, then special cards' actions, then lock
    /// handling; only unlocked cards fire OnClick. A special item with an unhandled action falls
    /// through to the lock logic, which a card without a Bundle skips.
    /// </summary>
    protected virtual void OnClickInternal()
    {
        // The feature modifier for this machine, when there is one, takes precedence over
        // everything else. If neither of its options applies, or UILogic is missing, the tap falls
        // through to the special-card and lock handling below.
        FeatureAndReleaseMachine featureMachine = GameEventManager.Instance.GetFeatureMachineModifier(MachineName);
        if (featureMachine != null)
        {
            if (featureMachine.ShowPurchaseDialogOnCick && m_uiLogic != null)
            {
                m_uiLogic.ShowPurchaseDialog("FeaturedMachineTallCard", string.Empty, null, "MainPage");
                return;
            }
            else if (!string.IsNullOrEmpty(featureMachine.PrefabToLoadOnClick) && m_uiLogic != null)
            {
                // Only these two prefab names do anything. Any other name still returns here, so
                // the tap is swallowed.
                switch (featureMachine.PrefabToLoadOnClick)
                {
                    case "EmailDialog":
                        // The dialog is queued before Init is called on it.
                        DialogView emailDialog = m_uiLogic.DialogManager.CreateDialog<EmailRequest>(featureMachine.PrefabToLoadOnClick, "DialogPrefabs/");
                        if (emailDialog != null)
                        {                            
                            m_uiLogic.DialogManager.Queue(emailDialog);
                            (emailDialog as EmailRequest).Init("Tall_Card_Event");
                        }
                        break;
                    case "GenericImageDialog":
                        Util.ShowGenericImageDialog(featureMachine.DialogBGImage);
                        break;
                }
                return;
            }
        }
        // Special cards handle four actions and return. Any other action value breaks out of the
        // switch and continues to the lock logic.
        if (LobbyItemObj is SpecialLobbyCardItem)
        {
            SpecialLobbyCardItem card = LobbyItemObj as SpecialLobbyCardItem;
            switch (card.Action)
            {
                case SpecialLobbyCardClickAction.OpenSalesDialog:
                    {
                        m_uiLogic.ShowPurchaseDialog("lobbyCardPromo", string.Empty, null, "MainPage");
                    }
                    return;
                case SpecialLobbyCardClickAction.OpenPromoDialog:
                    {
                        GameEvent ev = GameEventManager.Instance.GetEvent(card.PromoKey);
                        // The promo image goes through the shared image cache. When the texture is
                        // already loaded the dialog opens at once; otherwise it opens from the
                        // completion callback.
                        RemoteTexture asset = Util.LoadAndCacheImage(null, ev.ImageURL);
                        if (asset.Texture != null)
                        {
                            ShowPromoDialog(ev, asset);
                        }
                        else
                        {
                            // If the download finishes without a texture, no dialog is shown and
                            // no error is reported.
                            asset.OnComplete += (remoteAsset) =>
                                {
                                    if (remoteAsset != null && (remoteAsset as RemoteTexture).Texture != null)
                                    {
                                        ShowPromoDialog(ev, remoteAsset as RemoteTexture);
                                    }
                                };
                        }
                    }
                    return;
                case SpecialLobbyCardClickAction.OpenCustomDialog:
                    // Like the feature-modifier case, this returns whether or not the prefab name
                    // matched one of the cases below.
                    if (!string.IsNullOrEmpty(card.PrefabToLoadOnClick) && m_uiLogic != null)
                    {
                        switch (card.PrefabToLoadOnClick)
                        {
                            case "GenericImageDialog":
                                Util.ShowGenericImageDialog(card.DialogBGImage);
                                break;
                            case "GenericMachinePickerDialog":
                                DialogView dialog = m_uiLogic.DialogManager.CreateDialog<GenericMachinePickerDialog>(card.PrefabToLoadOnClick, "DialogPrefabs/");
                                if (dialog != null)
                                {
                                    m_uiLogic.DialogManager.Queue(dialog);
                                    (dialog as GenericMachinePickerDialog).Init(card.Machines, card.DialogBGImage, true);
                                }
                                break;
                            case "GenericRandomMachineLoaderDialog":
                                dialog = m_uiLogic.DialogManager.CreateDialog<GenericRandomMachineLoaderDialog>(card.PrefabToLoadOnClick, "DialogPrefabs/");
                                if (dialog != null)
                                {
                                    m_uiLogic.DialogManager.Queue(dialog);
                                    Debug.Log("specialLobbyCardItem.Machines: " + card.Machines);
                                    (dialog as GenericRandomMachineLoaderDialog).Init(card.Machines, card.DialogBGImage);
                                }
                                break;
                            case "MatchThreeMachineLoaderDialog":
                                // Both MatchThree and MatchXRemote create a
                                // MatchXMachineLoaderDialog from the card's prefab name and pass
                                // it the card's machines and remote image URLs.
                                dialog = m_uiLogic.DialogManager.CreateDialog<MatchXMachineLoaderDialog>(card.PrefabToLoadOnClick, "DialogPrefabs/");
                                if (dialog != null)
                                {
                                    m_uiLogic.DialogManager.Queue(dialog);
                                    Debug.Log("specialLobbyCardItem.Machines: " + card.Machines);
                                    (dialog as MatchXMachineLoaderDialog).Init(card.Machines, card.RemoteImageURLs);
                                }
                                break;
                            case "MatchXRemoteMachineLoaderDialog":
                                dialog = m_uiLogic.DialogManager.CreateDialog<MatchXMachineLoaderDialog>(card.PrefabToLoadOnClick, "DialogPrefabs/");
                                if (dialog != null)
                                {
                                    m_uiLogic.DialogManager.Queue(dialog);
                                    Debug.Log("specialLobbyCardItem.Machines: " + card.Machines);
                                    (dialog as MatchXMachineLoaderDialog).Init(card.Machines, card.RemoteImageURLs);
                                }
                                break;
                            case "SweepstakesIntroWithEmail":
                                SweepstakesMananger.Instance.ShowSweepstakesDialog(card.SweepstakesName);
                                Debug.Log("specialLobbyCardItem.Sweepstakes: " + card.SweepstakesName);
                                break;
                        }
                    }
                    return;
                case SpecialLobbyCardClickAction.OpenEmailDialog:
                    {
                        EmailRequest ui = m_uiLogic.DialogManager.CreateDialog<EmailRequest>("EmailRequest", "DialogPrefabs/");
                        if (ui != null)
                        {
                            m_uiLogic.DialogManager.Queue(ui);
                        }
                    }
                    return;
                default:
                    {
                        break;
                    }
            }
        }

        // Cards without a bundle, such as special cards whose action fell through, end the tap
        // here.
        if (Bundle == null)
            return;
        // Records a heartbeat stat for every tap on a bundle card, whether or not it turns out to
        // be locked.
        StatsManager.Instance.AppendGeneralHeartbeatStatsData("PlayerView", Bundle.Name);
        // Locked cards go to the first branch that matches: a positive unlock cost opens the
        // purchase dialog; a VIP-state card short of VIP points opens the VIP lobby; otherwise the
        // card flips if allowed. A locked card matching none of these ignores the tap.
        if (CanShowLock())
        {
            if (UnlockCost != null && UnlockCost.Count > 0)
            {
                if (m_uiLogic != null)
                {
                    UnlockMachineDialog dialog = m_uiLogic.DialogManager.CreateDialog<UnlockMachineDialog>("UnlockMachineDialog", "DialogPrefabs/");
                    if (dialog != null)
                    {
                        // This dialog is initialised with the card before it is queued, unlike the
                        // other dialogs in this method.
                        dialog.Init(this);
                        m_uiLogic.DialogManager.Queue(dialog);
                    }
                }
            }
            else if ((State == CardState.VIP || State == CardState.NewVIP) && CanShowVIPLock())
            {
                LobbyOrthoLogic lobbyObject = UnityEngine.Object.FindObjectOfType(typeof(LobbyOrthoLogic)) as LobbyOrthoLogic;
                if (lobbyObject != null)
                {
                    VIPLobbyLogic vipLobby = lobbyObject.GetComponent<VIPLobbyLogic>();
                    if (vipLobby != null)
                    {
                        vipLobby.VIPCardButtonClick(true);
                    }
                }
            }
            else if (FlipIfLocked && !IsFlipped)
            {
                // The VIP point check also runs for non-VIP states here, using tier 0 from
                // Populate. The VIP lobby opens only when UXConfig enables VIPUpsell, and the card
                // flips either way.
                if (CanShowVIPLock())
                {
                    UXConfig vipConfig = PlatformConstants.GetConfig<UXConfig>();
                    if (vipConfig != null ? vipConfig.VIPUpsell : false)
                    {
                        LobbyOrthoLogic lobbyObject = UnityEngine.Object.FindObjectOfType(typeof(LobbyOrthoLogic)) as LobbyOrthoLogic;
                        if (lobbyObject != null)
                        {
                            VIPLobbyLogic vipLobby = lobbyObject.GetComponent<VIPLobbyLogic>();
                            if (vipLobby != null)
                            {
                                vipLobby.VIPCardButtonClick(true);
                            }
                        }
                    }
                }
                Flip();
            }
        }
        else
        {
            // Reached only when CanShowLock is false, meaning the card is unlocked, featured,
            // forced open or has no bundle.
            FireClickEvent();
        }
    }

    /// <summary>
    /// Turns the card 180° about Y over 0.2 s to show its back, then after StayFlippedSeconds turns
    /// it −180° back and hides the back. Calls made while it is already flipped are ignored.
    /// </summary>
    public void Flip()
    {
        if (IsFlipped)
            return;

        if (LockedSound != null)
            SlotsAudioManager.Instance.Play(LockedSound);
        IsFlipped = true;
        if (BackOfCard != null)
        {
            BackOfCard.SetActive(true);
        }

        // The third Prop argument makes the rotation relative, so each tween adds its angle to the
        // current rotation instead of setting an absolute one.
        HOTween.To(this.gameObject.transform, 0.2f, new TweenParms()
        .Prop("rotation", new Vector3(0f, 180f, 0f), true)
        .OnComplete((TweenEvent t) =>
        {
            // The return tween is scheduled only if the card is still flipped and no unlock is
            // running. UnlockAnimation clears IsFlipped and does its own rotation back, so this
            // check stops the card from turning twice.
            if (this.IsFlipped && !m_unlocking)
            {
                HOTween.To(this.gameObject.transform, 0.2f, new TweenParms()
                .Delay(StayFlippedSeconds)
                .Prop("rotation", new Vector3(0f, -180f, 0f), true)
                .OnComplete((TweenEvent t2) =>
                {
                    this.IsFlipped = false;
                    if (BackOfCard != null)
                    {
                        BackOfCard.SetActive(false);
                    }
                })
                );
            }
        })
        );
    }

    /// <summary>
    /// Skips the feature overrides, special actions and lock checks, and always invokes OnClick.
    /// </summary>
    public void OnClickExternal()
    {
        FireClickEvent();
    }

    /// <summary>
    /// Does nothing without a subscriber. It passes the current Bundle, which may be null.
    /// </summary>
    private void FireClickEvent()
    {
        if (OnClick != null)
            OnClick(Bundle);
    }

    #endregion

    #region Misc and utility methods

    /// <summary>
    /// Returns a reused card to a neutral state before Populate fills it: frame shown, rotation and
    /// flip cleared, download bar hidden, lock scales and fade colours restored. It also drops the
    /// progressive flag and the bundle.
    /// </summary>
    private void ResetCard()
    {
        if (BackgroundFrame != null)
        {
            this.BackgroundFrame.SetActive(true);
        }
        gameObject.transform.rotation = Quaternion.identity;
        this.IsFlipped = false;

        DownloadProgressBar.gameObject.SetActive(false);

        // Need to reset scale, since the HOTweener will change the actual value of the prefabs.
        if (VIPLockFront != null)
            VIPLockFront.transform.localScale = Vector3.one;
        // The lock tweens leave VIPLockFront and LockIcon at scale zero, so without these two
        // lines a re-populated card would show no lock.
        if (LockIcon != null)
            LockIcon.transform.localScale = new Vector3(PrefabLockScale.x, PrefabLockScale.y, PrefabLockScale.z);
        // Reset the fade colors
        foreach (tk2dSprite lockFadeImage in LevelLockFadeImages)
            lockFadeImage.color = new Color(1, 1, 1, 1);

        // Checks the loader of the machine name the card still holds. A loader that reports full
        // progress has its progress layer closed.
        loader = null;
        // if the machine is done downloading, hide the download status layer.
        if (DownloadableLobbyCard.loaders.ContainsKey(this.MachineName))
            if (DownloadableLobbyCard.loaders[this.MachineName] != null)
                if (DownloadableLobbyCard.loaders[this.MachineName].m_WWW.downloadProgress == 1)
                    this.EndDownloadProgress(this.MachineName);

        IsProgressive = false;
        Bundle = null;
    }

    /// <summary>
    /// Order matters: LobbyItemObj and ResetCard come first, then art, then an early return for a
    /// null bundle, then bundle data. TryShowLock needs Level, Bundle, State and UnlockCost, so
    /// they are all set before it is called. MachineName is assigned only near the end, ahead of
    /// the favorites, loader and banner steps that read it.
    /// </summary>
    public virtual void Populate(Engine.BundleDescription bundle, Engine.LobbyItem lobbyItem, bool forceUnlock = false, CardState cardState = CardState.Standard, Engine.Resource unlockCost = null)
    {
        // Hidden on every populate. UpdateCardBanner at the end may show it again for the new
        // machine.
        if (LobbyBanner != null)
        {
            LobbyBanner.SetActive(false);
        }

        LobbyItemObj = lobbyItem;
        ResetCard();
        ForceUnlocked = forceUnlock;
        State = cardState;
        IsFeaturedMachine = State == CardState.Featured || State == CardState.FeaturedPointer;

        if (NewTag != null)
        {
            if (State == CardState.New || State == CardState.NewVIP)
            {
                NewTag.SetActive(true);

                // A coroutine is started on each populate with a New state. It stops by itself
                // only if the tag object is destroyed.
                if (NewTagBounce)
                {
                    StartCoroutine(NewTagAnimation(NewTag));
                }
            }            
            else
            {
                NewTag.SetActive(false);
            }
        }

        // Special items with an ImageUrl show the DefaultPromo placeholder, then use a cached
        // event image or download one. A special item without an ImageUrl keeps whatever art it
        // already had.
        if( lobbyItem is SpecialLobbyCardItem )
        {
            if( lobbyItem is SpecialLobbyCardItem && (lobbyItem as SpecialLobbyCardItem).ImageUrl != null )
            {
                if (Image.Collection.GetSpriteIdByName("DefaultPromo") != -1) {
                    Image.SetSprite("DefaultPromo");
                }

                if (GameEventManager.Instance.GameEventImages.ContainsKey((lobbyItem as SpecialLobbyCardItem).ImageUrl)) {
                    SwitchTexture(GameEventManager.Instance.GameEventImages[(lobbyItem as SpecialLobbyCardItem).ImageUrl]);
                } else {
                    // The card is hidden until its image arrives. The download runs on UnityRunner
                    // because an inactive object cannot run its own coroutines.
                    this.gameObject.SetActive(false);
                    UnityRunner.Instance.StartCoroutine(this.LoadLobbyCardImage(lobbyItem as SpecialLobbyCardItem));
                }
            }
        }
        else if (Image != null)
        {
            Image.gameObject.SetActive(true);
            // When the flag is set the sprite is rebuilt once and the flag cleared.
            if (this.m_isTextureDirty)
            {
                this.Image.Build();
                this.m_isTextureDirty = false;
            }

            if (bundle != null)
            {
                // Art lookup order: remote art under the bundle name, then remote "Progressive"
                // art for progressive machines, then remote "Promo" art for promo cards, then
                // sprites from the built-in collection. FeaturedPointer cards skip all remote art.
                IsProgressive = GameLogic.IsMachineProgressive(bundle.Name);
                if (Util.RemoteLobbyCardMap.ContainsKey(bundle.Name) && cardState != CardState.FeaturedPointer)
                {
                    // The default placeholder is selected first, so a map entry holding a null
                    // texture leaves the placeholder on screen.
                    if (Image.Collection.GetSpriteIdByName("Default") != -1)
                    {
                        Image.SetSprite("Default");
                    }

                    Texture2D remoteTexture = Util.RemoteLobbyCardMap[bundle.Name];
                    if (remoteTexture != null)
                    {
                        SwitchTexture(remoteTexture);
                    }
                }
                else if (Util.RemoteLobbyCardMap.ContainsKey(bundle.Name + "Progressive") && IsProgressive && cardState != CardState.FeaturedPointer)
                {
                    if (Image.Collection.GetSpriteIdByName("DefaultProgressive") != -1)
                    {
                        Image.SetSprite("DefaultProgressive");
                    }

                    Texture2D remoteTexture = Util.RemoteLobbyCardMap[bundle.Name + "Progressive"];
                    if (remoteTexture != null)
                    {
                        SwitchTexture(remoteTexture);
                    }
                }
                else if (Util.RemoteLobbyCardMap.ContainsKey(bundle.Name + "Promo") && IsPromo && cardState != CardState.FeaturedPointer)
                {
                    if (Image.Collection.GetSpriteIdByName("DefaultPromo") != -1)
                    {
                        Image.SetSprite("DefaultPromo");
                    }

                    Texture2D remoteTexture = Util.RemoteLobbyCardMap[bundle.Name + "Promo"];
                    if (remoteTexture != null)
                    {
                        SwitchTexture(remoteTexture);
                    }
                }
                else
                {
                    // The suffixes stack. For bundle "X", a progressive promo card uses
                    // "XProgressivePromo" when that sprite exists, "XProgressive" when only that
                    // exists, or plain "X". The Promo check tests the name that already carries
                    // any Progressive suffix.
                    string spriteName = bundle.Name;
                    if (IsProgressive && Image.Collection.GetSpriteIdByName(spriteName + "Progressive", -1) != -1)
                    {
                        spriteName = spriteName + "Progressive";
                    }

                    if (IsPromo && Image.Collection.GetSpriteIdByName(spriteName + "Promo") != -1)
                    {
                        spriteName = spriteName + "Promo";
                    }

                    if (cardState == CardState.FeaturedPointer)
                    {
                        // IsFeaturePointer later recognises this card by the lobby_hot sprite
                        // name, so Shine and UpdateUnlockCost skip it.
                        Image.SetSprite("lobby_hot");
                        if (this.BackgroundFrame != null)
                        {
                            this.BackgroundFrame.SetActive(false);
                        }
                    }
                    else if (Image.Collection.GetSpriteIdByName(spriteName) != -1)
                    {
                        Image.SetSprite(spriteName);
                    }
                    else
                    {
                        // With no matching sprite, the coming-soon art is shown when available.
                        // The card is then added to ConfigManager's RemoteLobbyCards list.
                        tk2dSpriteCollectionData comingSoon = GameObject.FindObjectOfType<LobbyOrthoLogic>().ComingSoon;
                        if (comingSoon != null && comingSoon.GetSpriteIdByName("lobbycard_comingsoon") != -1)
                        {
                            Image.SetSprite(comingSoon, "lobbycard_comingsoon");
                        }

                        ConfigManager.Instance.RemoteLobbyCards.Add(this);
                    }
                }
            }

            // Card art whose untrimmed height matches this exact value is moved down by 3.8125
            // units. The shift is applied from the image's first recorded localPosition, so
            // repeating Populate with such art does not move it again.
            if (!m_imageBaseCaptured)
            {
                m_imageBasePosition = Image.transform.localPosition;
                m_imageBaseCaptured = true;
            }
            Image.transform.localPosition = m_imageBasePosition;
            if (Mathf.Approximately(Image.CurrentSprite.GetUntrimmedBounds().size.y, 19.8125f))
            {
                Image.transform.localPosition += new Vector3(0, -3.8125f, 0);
            }
        }

        // A null bundle blanks the description and jackpot texts, hides both locks and stops.
        // Bundle stays null from ResetCard, and tags and the remaining fields keep their previous
        // state.
        if (bundle == null)
        {
            if (DescriptionText != null)
                DescriptionText.text = string.Empty;
            if (GrandJackpotText != null)
                GrandJackpotText.text = string.Empty;
            if (MajorJackpotText != null)
                MajorJackpotText.text = string.Empty;
            if (MiniJackpotText != null)
                MiniJackpotText.text = string.Empty;
            if (VIPLockFront != null)
                VIPLockFront.SetActive(false);
            if (LockIcon != null)
                LockIcon.SetActive(false);
            return;
        }
        VIPTier[] vipTiers = PlatformConstants.GetConfig<VIPConfig>().Tiers;
        // Picks the item's tier only when its index is above zero and below the tier count. For
        // example, with three tiers, index 2 gives tiers[2], while 0 or 3 give tiers[0].
        VIPTier = lobbyItem.VIPTier > 0 && vipTiers.Length > lobbyItem.VIPTier ? vipTiers[lobbyItem.VIPTier] : vipTiers[0];
        Level = lobbyItem.Level;
        Bundle = bundle;
        UnlockCost = unlockCost;

        // The cost label is written only for a positive cost. For a zero or null cost it keeps its
        // previous text.
        if (UnlockCost != null && UnlockCost.Count > 0 && UnlockCostText != null)
        {
            UnlockCostText.text = UnlockCost.Count.ToString();
        }

        Size = lobbyItem.Size;

        // Recomputed here because the earlier assignment only runs on the non-special image path.
        IsProgressive = GameLogic.IsMachineProgressive(bundle.Name);

        UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
        bool isDeluxeUI = uxConfig != null ? uxConfig.DeluxeProgressives : false;

        // With the deluxe UI on a card that is not DeluxeSmall, the progressive flag toggles the
        // paired objects and the jackpot display. A progressive card without JackpotDisplayGUI
        // throws before anything below runs. In every other case all three are hidden.
        if (isDeluxeUI && !IsDeluxeSmall(lobbyItem.Size))
        {
            if (EnableForProgressives != null)
            {
                EnableForProgressives.SetActive(IsProgressive);
            }
            if (DisableForProgressives != null)
            {
                DisableForProgressives.SetActive(!IsProgressive);
            }

            if (JackpotDisplayGUI == null && IsProgressive)
            {
                throw new Exception("New Economy is being used but JackpotDisplayGUI is not linked in the lobby card prefab for machine: " + MachineName);
            }

            if (JackpotDisplayGUI != null)
            {
                JackpotDisplayGUI.SetActive(IsProgressive);
            }
        }
        else
        {
            if (EnableForProgressives != null)            
                EnableForProgressives.SetActive(false);
            
            if (DisableForProgressives != null)
                DisableForProgressives.SetActive(false);

            if (JackpotDisplayGUI != null)
                JackpotDisplayGUI.SetActive(false);
        }

        if (FeaturedTag != null)
        {
            // Tall featured cards and special items marked IsSpecialFeatured show the tag. Every
            // other card hides it.
            if (lobbyItem.Size == CardSize.Tall && IsFeaturedMachine)
            {
                FeaturedTag.SetActive(true);
            }
            else if (lobbyItem is SpecialLobbyCardItem && (lobbyItem as SpecialLobbyCardItem).IsSpecialFeatured)
            {
                FeaturedTag.SetActive(true);
            }
            else
            {
                FeaturedTag.SetActive(false);
            }
        }

        if (LevelText != null)
            LevelText.text = Level.ToString();
        if (LevelText2 != null)
            LevelText2.text = Level.ToString();
        if (AlternativeLevelUnlockText != null)
            AlternativeLevelUnlockText.text = Level.ToString();

        // Runs after Level, Bundle, State and UnlockCost are set, because CanShowLock and the VIP
        // check read them.
        TryShowLock();

        if (RemoteDownloadIcon != null)
        {
            if (cardState == CardState.FeaturedPointer || IsPromo)
            {
                RemoteDownloadIcon.SetActive(false);
            }
            else
            {
                // The download icon shows only when the card is unlocked, the load type is
                // "remote" in any letter case, and the bundle version is not in Unity's cache.
                RemoteDownloadIcon.SetActive(!CanShowLock() && bundle.LoadType.ToLower() == "remote" && !IsMachineCached());
            }
        }

        if (this.TintableBorder != null)
        {
            // The border takes the first colour entry whose MachineName matches the bundle, with
            // each percent field used directly as a 0–1 channel. Without a match the border keeps
            // its previous colour.
            List<LobbyCardColor> lobbyCardColorConfig = UserManager.Instance.User.LastBundleConfig.LobbyCardColors;
            if (lobbyCardColorConfig != null)
            {
                LobbyCardColor colorConfig = lobbyCardColorConfig.FirstOrDefault(c => c.MachineName == bundle.Name);
                if (colorConfig != null)
                {
                    TintableBorder.color = new Color(colorConfig.RedPercent, colorConfig.GreenPercent, colorConfig.BluePercent, colorConfig.AlphaPercent);
                }
            }
        }

        if (State == CardState.VIP || State == CardState.NewVIP)
        {
            if (VIPLockBack != null)
                VIPLockBack.SetActive(true);
            if (LevelUnlock != null)
                LevelUnlock.SetActive(false);
            if (PayToUnlock != null)
                PayToUnlock.SetActive(false);

            // The tier name serves both as the sprite name in the VIP sprite collections and, in
            // upper case, as the label.
            string vipTierName = VIPTier.Name;

            if (VIPSpriteBack != null)
                VIPSpriteBack.GetComponent<tk2dSprite>().SetSprite(vipTierName);
            if (VIPTierBack != null)
                VIPTierBack.text = vipTierName.ToUpper();

            if (VIPSpriteFront != null)
                VIPSpriteFront.GetComponent<tk2dSprite>().SetSprite(vipTierName);
            if (VIPTierFront != null)
                VIPTierFront.text = vipTierName.ToUpper();
        }
        else
        {
            if (VIPLockBack != null)
                VIPLockBack.SetActive(false);
            if (LevelUnlock != null)
                LevelUnlock.SetActive(true);
            if (PayToUnlock != null)
                PayToUnlock.SetActive(false);
        }


        // Taken from the bundle only here. The favorites, loader lookup and banner steps below
        // rely on this value, while the steps above use the bundle name directly.
        MachineName = Bundle.Name;
        IsHighRoller = GameLogic.IsHighRoller(bundle.Name);

        if (ProgressiveTag != null)
        {
            if (IsProgressive)
            {
                ProgressiveTag.SetActive(true);
            }
            else
            {
                ProgressiveTag.SetActive(false);
            }
        }

        if (HighRollerTag != null)
        {
            if (IsHighRoller)
            {
                HighRollerTag.SetActive(true);
            }
            else
            {
                HighRollerTag.SetActive(false);
            }
        }

        if (DescriptionText != null)
        {
            // The description is hidden when it is empty, for special items, and for progressive
            // non-DeluxeSmall cards that have EnableForProgressives linked, because && binds
            // tighter than ||.
            if (string.IsNullOrEmpty(bundle.Description) || (IsProgressive && !IsDeluxeSmall(lobbyItem.Size) && EnableForProgressives != null || lobbyItem is SpecialLobbyCardItem))
            {
                DescriptionText.gameObject.SetActive(false);
            }
            else
            {
                DescriptionText.gameObject.SetActive(true);
                DescriptionText.text = bundle.Description;
            }
        }

        // Blanked only when all three fields are linked. Update fills them again each frame for
        // progressive machines.
        if (GrandJackpotText != null && MajorJackpotText != null && MiniJackpotText != null)
        {
            GrandJackpotText.text = string.Empty;
            MajorJackpotText.text = string.Empty;
            MiniJackpotText.text = string.Empty;
        }
        if (DynamicMinBet != null)
        {
            int userLevel = UserManager.Instance.User.Level.LevelNum;
            // Shows the first bet Util.GetBets returns for the player's level and this machine,
            // with group separators, so 2500 appears as "2,500" under an English culture.
            List<Bet> levelBetPair = Util.GetBets(userLevel, bundle.Name, null);
            if (levelBetPair != null)
            {
                DynamicMinBet.gameObject.SetActive(true);
                DynamicMinBet.text = string.Format("{0:n0}", levelBetPair.First().BetAmount);
            }
            else
            {
                DynamicMinBet.gameObject.SetActive(false);
            }
        }

        if (DeluxeNewVFX != null && DeluxeDefaultVFX != null)
        {
            DeluxeNewVFX.SetActive(lobbyItem.IsNew);
            DeluxeDefaultVFX.SetActive(!lobbyItem.IsNew);
        }

        // All mastery sets are hidden first. Only an active MachineMastery experiment brings one
        // back.
        if (MasterySetLevels != null)
        {
            foreach (MachineMasterySet set in MasterySetLevels)
                set.gameObject.SetActive(false);
        }

        if (UserManager.Instance.GetExperiment("MachineMastery") > 0)
        {
            if (MasterySetLevels != null && MasterySetLevels.Count > 0)
            {
                // With mastery on, the min-bet label is reused to show the bundle description, and
                // the normal description is hidden.
                if (DynamicMinBet != null)
                {
                    DynamicMinBet.text = bundle.Description;
                    DynamicMinBet.gameObject.SetActive(true);
                }

                if (DescriptionText != null)
                {
                    DescriptionText.gameObject.SetActive(false);
                }

                MachineMasteryLevel masteryLevel = UserManager.Instance.GetMasteryLevelForMachine(bundle.Name);
                List<MachineMasterySet> disableSetLevels = MasterySetLevels.Where(s => s.MasterySetName != masteryLevel.Name).ToList();
                foreach (MachineMasterySet levels in disableSetLevels)
                {
                    levels.gameObject.SetActive(false);
                }

                MachineMasterySet setLevels = MasterySetLevels.FirstOrDefault(s => s.MasterySetName == masteryLevel.Name);
                if (setLevels != null)
                {
                    setLevels.gameObject.SetActive(true);
                    // Pips below the player's mastery level show as achieved. For example, level 2
                    // with five pips marks pips 0 and 1 achieved and pips 2 to 4 unachieved.
                    for (int i = 0; i < setLevels.Levels.Count; i++)
                    {
                        if (masteryLevel.Level > i)
                        {
                            setLevels.Levels[i].StateAchieved.SetActive(true);
                            setLevels.Levels[i].StateUnachieved.SetActive(false);
                        }
                        else
                        {
                            setLevels.Levels[i].StateAchieved.SetActive(false);
                            setLevels.Levels[i].StateUnachieved.SetActive(true);
                        }
                    }
                }
                else //default mastery level
                {
                    // When no set matches the player's mastery name, the first set is shown with
                    // every pip unachieved.
                    setLevels = MasterySetLevels[0];
                    setLevels.gameObject.SetActive(true);
                    for (int i = 0; i < setLevels.Levels.Count; i++)
                    {
                        setLevels.Levels[i].StateAchieved.SetActive(false);
                        setLevels.Levels[i].StateUnachieved.SetActive(true);
                    }
                }
            }
        }

        this.UpdateFavoritesButton();

        // If loader exists, it could mean the player already pressed the card.
        if (DownloadableLobbyCard.loaders.ContainsKey(MachineName) && DownloadableLobbyCard.loaders[MachineName] != null)
            this.ShowDownloadProgress(DownloadableLobbyCard.loaders[MachineName]);

        // FeaturedPointer cards get no banner, progressive ticker or banner-driven force unlock.
        if (cardState != CardState.FeaturedPointer)
            UpdateCardBanner();
    }

    /// <summary>
    /// Downloads a special card's image after a 0.1 s delay. On success it swaps the texture, shows
    /// the card again, caches the texture by URL for the next populate and refreshes the lobby
    /// page. On an error the card stays hidden.
    /// </summary>
    private IEnumerator LoadLobbyCardImage(SpecialLobbyCardItem item)
    {
        yield return new WaitForSeconds(0.1f);
        WWW www = new WWW(item.ImageUrl);
        yield return www;
        if (string.IsNullOrEmpty(www.error) && www.texture != null)
        {
            SwitchTexture(www.texture);
            this.gameObject.SetActive(true);
            GameEventManager.Instance.GameEventImages[item.ImageUrl] = www.texture;
            //reload the lobby page
            LobbyOrthoLogic logic = UnityEngine.Object.FindObjectOfType(typeof(LobbyOrthoLogic)) as LobbyOrthoLogic;
            if (logic != null)
            {
                logic.RefreshLobbyPage();
            }
        }
        yield break;
    }

    /// <summary>
    /// Re-applies remote art under the plain bundle name only, and ignores Progressive and Promo
    /// variants. It reads Bundle.Name, so it needs a card that Populate has given a bundle.
    /// </summary>
    public void UpdateSprite()
    {
        if (State == CardState.FeaturedPointer)
            return;

        if (Util.RemoteLobbyCardMap.ContainsKey(Bundle.Name))
        {
            Texture2D remoteTexture = Util.RemoteLobbyCardMap[Bundle.Name];
            if (remoteTexture != null)
            {
                SwitchTexture(remoteTexture);
            }
        }
    }

    /// <summary>
    /// The cost is always stored, so lock checks and taps use it, but the label is left alone for
    /// feature-pointer cards and for non-positive costs.
    /// </summary>
    public void UpdateUnlockCost(Engine.Resource unlockCost)
    {
        UnlockCost = unlockCost;

        if (UnlockCost != null && UnlockCost.Count > 0 && UnlockCostText != null && !IsFeaturePointer())
        {
            UnlockCostText.text = UnlockCost.Count.ToString();
        }
    }

    /// <summary>
    /// Each cycle grows the tag to 1.6× over 0.25 s, starts shrinking it back to 1× after only 0.2
    /// s, then rests 4 s, giving a pulse about every 4.2 s. Unity stops it when the card is
    /// disabled; OnEnable restarts it and DisableShine resets the scale.
    /// </summary>
    private IEnumerator NewTagAnimation(GameObject newTag)
    {
        while (true)
        {
            if (newTag == null)
            {
                yield break;
            }
            HOTween.To(newTag.transform, 0.25f, new TweenParms()
                .Prop("localScale", new Vector3(1.6f, 1.6f, 1.6f))
                .Ease(EaseType.EaseInQuad));
            yield return new WaitForSeconds(0.2f);
            if (newTag == null)
            {
                yield break;
            }
            HOTween.To(newTag.transform, 0.25f, new TweenParms()
                .Prop("localScale", new Vector3(1f, 1f, 1f))
                .Ease(EaseType.EaseOutQuad));
            yield return new WaitForSeconds(4f);
        }
    }

    /// <summary>
    /// For VIP-state cards short of VIP points, the VIP front lock follows CanShowLock and the
    /// plain lock is hidden. All other cards show the plain lock with dimmed art, or hide it,
    /// according to CanShowLock. Update calls this every frame outside the unlock animation, so
    /// locks follow level and purchase changes.
    /// </summary>
    private void TryShowLock()
    {
        if ((State == CardState.VIP || State == CardState.NewVIP) && CanShowVIPLock())
        {
            if (VIPLockFront != null)
                VIPLockFront.SetActive(CanShowLock());
            if (LockIcon != null)
                LockIcon.SetActive(false);
        }
        else
        {
            if (LockIcon != null)
            {
                if (CanShowLock())
                    ShowLockIcon();
                else
                    LockIcon.SetActive(false);
            }

            if (VIPLockFront != null)
                VIPLockFront.SetActive(false);
        }
    }

    /// <summary>
    /// Feature-pointer cards and inactive cards do not shine.
    /// </summary>
    public void Shine()
    {
        if (ShineVFX == null || IsFeaturePointer())
            return;
        if (gameObject.activeInHierarchy)
            StartCoroutine(BeginShine());
    }

    /// <summary>
    /// Shows the shine effect for three seconds.
    /// </summary>
    protected IEnumerator BeginShine()
    {
        if (ShineVFX != null)
            ShineVFX.SetActive(true);
        yield return new WaitForSeconds(3f);
        if (ShineVFX != null)
            ShineVFX.SetActive(false);
        yield break;

    }

    /// <summary>
    /// Hides the shine effect directly, returns NewTag to its normal scale so an interrupted pulse
    /// does not leave it enlarged, and destroys any press effect.
    /// </summary>
    private void DisableShine()
    {
        if (ShineVFX != null)
        {
            if (gameObject.activeInHierarchy)
                StopCoroutine(BeginShine());
            ShineVFX.SetActive(false);
        }
        if (NewTag != null)
            NewTag.transform.localScale = Vector3.one;
        if (SelectVFXInstance != null)
            UnityEngine.Object.Destroy(SelectVFXInstance);
    }

    void OnDisable()
    {
        DisableShine();
    }

    /// <summary>
    /// Restarts the tag pulse, which Unity stopped when the card was disabled, provided the tag is
    /// visible in the hierarchy.
    /// </summary>
    void OnEnable()
    {
        if (NewTag != null && NewTag.activeInHierarchy)
        {
            StartCoroutine(NewTagAnimation(NewTag));
        }
    }

    void Update()
    {
        // The base card's per-frame work runs before the jackpot and lock refresh.
        base.Update();
        if (IsProgressive && Bundle != null)
        {
            Engine.User user = UserManager.Instance.User;
            if (MiniJackpotText != null)
            {
                // Mini and major amounts are cast to float and shown blank when approximately
                // zero.
                var value = (float)user.GetJackpot(Bundle.Name, "MiniJackpot", 0);
                MiniJackpotText.text = !Mathf.Approximately(value, 0) ? string.Format("{0:n0}", value) : string.Empty;
            }

            if (MajorJackpotText != null)
            {
                var value = (float)user.GetJackpot(Bundle.Name, "MajorJackpot", 0);
                MajorJackpotText.text = !Mathf.Approximately(value, 0) ? string.Format("{0:n0}", value) : string.Empty;
            }

            if (GrandJackpotText != null)
            {
                var value = user.GetJackpot(Bundle.Name, "GrandJackpot", 0);

                UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
                bool isDeluxeUI = uxConfig != null ? uxConfig.DeluxeProgressives : false;

                if (!isDeluxeUI)
                {
                    // Without the deluxe UI, the grand amount's text shrinks as it gets longer:
                    // above 99,999,999 it uses 1.32, above 9,999,999 it uses 1.45, above 999,999
                    // it uses 1.6, and otherwise 1.8. For example, 12,345,678 gets 1.45.
                    if (value > 99999999)
                    {
                        GrandJackpotText.scale = new Vector3(1.32f, 1.32f, 1.32f);
                    }
                    else if (value > 9999999)
                    {
                        GrandJackpotText.scale = new Vector3(1.45f, 1.45f, 1.45f);
                    }
                    else if (value > 999999)
                    {
                        GrandJackpotText.scale = new Vector3(1.6f, 1.6f, 1.6f);
                    }
                    else
                    {
                        GrandJackpotText.scale = new Vector3(1.8f, 1.8f, 1.8f);
                    }
                }
                // Amounts of 0.01 or less show as blank text, but the object is still switched on.
                GrandJackpotText.text = value > 0.01 ? string.Format("{0:n0}", value) : string.Empty;
                GrandJackpotText.gameObject.SetActive(true);
            }
            // For progressive cards these three refreshes also run at the end of Update, so they
            // happen twice in the same frame.
            UpdateProgressiveTallEventCard();
            UpdateFeaturedTallCardView();
            if (!m_unlocking)
                TryShowLock();
        }

        if (LobbyItemObj is SpecialLobbyCardItem)
        {
            SpecialLobbyCardItem card = (SpecialLobbyCardItem)LobbyItemObj;
            if (UserManager.Instance.User.HasFlag(card.SweepstakesName + "_opted_in"))
            {
                Button.gameObject.SetActive(false);
                Image.gameObject.SetActive(false);
            }
        }

        // Runs for every card, so special event cards and siren or lock visuals update even when
        // the machine is not progressive.
        UpdateProgressiveTallEventCard();
        UpdateFeaturedTallCardView();
        if (!m_unlocking)
            TryShowLock();
    }

    /// <summary>
    /// While true, Update leaves the locks alone and Flip schedules no return rotation, so the
    /// unlock sequence controls both. UnlockAnimation clears it on each of its exits.
    /// </summary>
    private bool m_unlocking = false;
    public void PlayUnlockAnimation(bool scroll)
    {
        // Set before completing the flip tweens. The completed flip's callback checks this flag,
        // so it schedules no return rotation of its own.
        m_unlocking = true;
        if (IsFlipped)
        {
            foreach (var tween in HOTween.GetTweenersByTarget(this.gameObject.transform, true))
            {
                tween.Complete();
            }
        }
        if (this.gameObject != null && this.gameObject.activeSelf)
        {
            StartCoroutine(this.UnlockAnimation(scroll, this.gameObject));
        }
    }

    /// <summary>
    /// Sequence: optional scroll to the card, turn back from a flipped state, confetti, 0.1 s
    /// pause, shake, lock shrinking to zero over 1 s, then a scale pop. A destroyed object compares
    /// equal to null in Unity, so the check after each wait ends the sequence and clears
    /// m_unlocking.
    /// </summary>
    private IEnumerator UnlockAnimation(bool scroll, GameObject gameObjectRef)
    {
        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }
        // Wait before the confetti: 0.5 s when scrolling, 0.2 s when only turning back from a
        // flip, and none otherwise.
        float wait = 0f;
        if (scroll && CenterOn != null)
        {
            CenterOn(this.transform);
            if (IsFlipped)
            {
                IsFlipped = false;

                HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
                   .Prop("rotation", new Vector3(0f, -180f, 0f), true));

            }
            wait = 0.5f;
        }
        else
        {
            if (IsFlipped)
            {
                // Any running flip tween is finished first, so the −180° turn starts from the
                // fully flipped rotation.
                foreach (var tween in HOTween.GetTweenersByTarget(gameObjectRef.transform, true))
                {
                    tween.Complete();
                }
                IsFlipped = false;
                HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
                    .Prop("rotation", new Vector3(0f, -180f, 0f), true));
                wait = 0.2f;
            }
        }
        yield return new WaitForSeconds(wait);
        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }
        //Display those confetti
        if (VFX != null)
        {
            // The prefab's own world position is reused as the confetti's local offset under the
            // card.
            Vector3 Pos = VFX.transform.position;
            effect = (GameObject)UnityEngine.Object.Instantiate(VFX);
            effect.transform.parent = this.transform;
            effect.transform.localPosition = Pos;
        }

        // Wait a little
        yield return new WaitForSeconds(0.1f);
        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }

        // Shake the card.
        Sequence shake = Util.MakeShake(this.transform, 1f, 0.25f, 0.05f);
        shake.Play();

        // Hide and shrink the lock, show the remaining content
        if (State == CardState.VIP || State == CardState.NewVIP)
        {
            if (VIPLockFront != null && VIPLockFront.gameObject != null)
            {
                // The VIP front lock is switched on before it shrinks, so the shrink is visible
                // even when the lock was hidden.
                VIPLockFront.SetActive(true);

                HOTween.To(VIPLockFront.transform, 1f, new TweenParms()
                    .Prop("localScale", new Vector3(0, 0, 0))
                    .OnComplete((TweenEvent u1) =>
                    {
                        foreach (tk2dSprite lockFadeImage in LevelLockFadeImages)
                            lockFadeImage.color = new Color(1, 1, 1, 1);

                    })
                    );
            }
        }
        else
        {
            if (LockIcon != null && LockIcon.gameObject != null)
            {
                // ShowLockIcon activates the lock and dims the art. The tween then shrinks the
                // lock to nothing and restores the art's colours at the end. The lock is left at
                // scale zero until ResetCard.
                ShowLockIcon();
                HOTween.To(LockIcon.transform, 1f, new TweenParms()
                        .Prop("localScale", new Vector3(0, 0, 0))
                        .OnComplete((TweenEvent u2) =>
                            {
                                foreach (tk2dSprite lockFadeImage in LevelLockFadeImages)
                                    lockFadeImage.color = new Color(1, 1, 1, 1);

                            })
                        );
            }
        }

        // Waits slightly longer than the 1 s shrink, so the pop starts after the lock is gone.
        yield return new WaitForSeconds(1.05f);
        if (gameObjectRef == null)
        {
            m_unlocking = false;
            yield break;
        }
        // Big pop
        Vector3 scale = this.transform.localScale;
        HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
            .Prop("localScale", scale * 0.5f)
            .OnComplete((TweenEvent t1) =>
                {
                    HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
                        .Prop("localScale", scale * 1.25f)
                        .OnComplete((TweenEvent t2) =>
                            {
                                HOTween.To(gameObjectRef.transform, 0.2f, new TweenParms()
                                    .Prop("localScale", scale));
                            })
                        );
                })
            );
        // m_unlocking is cleared 0.4 s into the 0.6 s pop, while its last step is still playing.
        yield return new WaitForSeconds(0.4f);
        m_unlocking = false;
        yield break;
    }

    /// <summary>
    /// Returns false for no bundle, the ComingSoon bundle, forced unlocks, featured states and
    /// machines listed by any active FeatureAndReleaseMachine or FeatureMachine modifier. Otherwise
    /// the card is locked unless IsPermanentlyUnlocked holds.
    /// </summary>
    public virtual bool CanShowLock()
    {
        if (Bundle == null)
            return false;

        if (Bundle.Name == "ComingSoon")
            return false;

        if (ForceUnlocked)
            return false;

        if (State == CardState.Featured || State == CardState.FeaturedPointer)
        {
            return false;
        }

        foreach (Modifier activeModifier in Modifier.ActiveModifiers)
        {
            if (activeModifier is FeatureAndReleaseMachine || activeModifier is FeatureMachine)
            {
                SharedMachineModfier featureMachine = activeModifier as SharedMachineModfier;
                if (featureMachine.Machines.Contains(Bundle.Name))
                {
                    return false;
                }
            }
        }

        return !IsPermanentlyUnlocked();
    }

    /// <summary>
    /// Dereferences LockIcon without a check. Its callers test it for null first.
    /// </summary>
    public void ShowLockIcon()
    {
        LockIcon.SetActive(true);
        foreach (tk2dSprite lockFadeImage in LevelLockFadeImages)
            lockFadeImage.color = new Color(0.3f, 0.3f, 0.3f, 1);
    }

    /// <summary>
    /// A card with a positive unlock cost opens only by purchase, even when the player's level is
    /// high enough. Cards without a cost open by level (plus VIP points for VIP states) or by a
    /// past purchase.
    /// </summary>
    public bool IsPermanentlyUnlocked()
    {
        if (UnlockCost != null && UnlockCost.Count > 0)
        {
            return Util.WasMachinePurchased(Bundle.Name);
        }
        else
        {
            return IsUnlocked() || Util.WasMachinePurchased(Bundle.Name);
        }
    }

    /// <summary>
    /// Compares VIP points only and ignores State, so the callers add their own VIP-state checks
    /// where they need them.
    /// </summary>
    public bool CanShowVIPLock()
    {
        return !IsVIPRequirementSatisfied();
    }

    /// <summary>
    /// True when the level and VIP requirements are met without a recorded purchase of the machine.
    /// </summary>
    public bool WasNaturallyUnlocked()
    {
        return IsUnlocked() && !Util.WasMachinePurchased(Bundle.Name);
    }

    /// <summary>
    /// VIP-state cards need both the level and the VIP point requirement. All other states need
    /// only the level.
    /// </summary>
    private bool IsUnlocked()
    {
        if (State == CardState.VIP || State == CardState.NewVIP)
        {
            return IsLevelRequirementSatisfied() && IsVIPRequirementSatisfied();
        }
        else
        {
            return IsLevelRequirementSatisfied();
        }
    }

    private bool IsLevelRequirementSatisfied()
    {
        // Reaching the level is enough, so a level-10 card opens at player level 10.
        return (UserManager.Instance.User.Level.LevelNum >= Level);
    }

    private bool IsVIPRequirementSatisfied()
    {
        //Returns true if the user has enough VIP points
        var userVIPData = VIPUserEx.GetVIPPoints(UserManager.Instance.User);
        return (userVIPData >= VIPTier.PointRequirement);
    }

    /// <summary>
    /// Uses Unity's cache keyed by the bundle URL and version, so a version bump counts as not
    /// cached and shows the download icon again.
    /// </summary>
    protected bool IsMachineCached()
    {
        string url = AssetBundleManager.GetBundleUrl(Bundle);
        return UnityEngine.Caching.IsVersionCached(url, Bundle.Version);
    }

    /// <summary>
    /// Applies the same download-icon rule as Populate, for promo and feature-pointer cards
    /// excluded.
    /// </summary>
    public void UpdateDownloadIcon()
    {
        if (RemoteDownloadIcon != null && Bundle != null && !IsPromo && !this.IsFeaturePointer())
        {
            RemoteDownloadIcon.SetActive(!CanShowLock() && Bundle.LoadType.ToLower() == "remote" && !IsMachineCached());
        }
    }

    public tk2dUIItem FavoritesButton;
    public tk2dSprite FavoritesPlusSprite;
    public tk2dSprite FavoritesHeartSprite;
    /// <summary>
    /// Changes art selection to the Promo variants and hides the download icon in Populate and
    /// UpdateDownloadIcon.
    /// </summary>
    public bool IsPromo = false;

    /// <summary>
    /// Toggles this machine in the favorites list with the "lobby" source, then refreshes the plus
    /// sprite.
    /// </summary>
    public void FavoritesButton_OnClick()
    {
        if (UserManager.Instance.GetFavoriteMachines().Contains(MachineName))
            UserManager.Instance.RemoveFromFavoriteMachines(MachineName, "lobby");
        else
            UserManager.Instance.AddToFavoriteMachines(MachineName, "lobby");

        this.UpdateFavoritesButton();
    }

    /// <summary>
    /// Hides the plus sprite when the machine is already a favorite. The heart sprite is not
    /// changed here.
    /// </summary>
    public void UpdateFavoritesButton()
    {
        if (FavoritesButton != null)
        {
            if (UserManager.Instance.GetFavoriteMachines().Contains(MachineName))
                FavoritesPlusSprite.gameObject.SetActive(false);
            else
                FavoritesPlusSprite.gameObject.SetActive(true);
        }
    }

    public void RefreshData()
    {
        UpdateFavoritesButton();
    }

    public static bool IsDeluxeSmall(CardSize size)
    {
        return size == CardSize.DeluxeSmall;
    }

    public GameObject SirenVFX;
    public GameObject MachineEventBadge;
    public tk2dSprite MachineEventBadgeBack;
    public tk2dSprite MachineEventBadgeFront;
    public List<MachineMasterySet> MasterySetLevels;

    /// <summary>
    /// Uses the "GameEventDialog_1" prefab whenever a UXConfig exists, otherwise "GameEventDialog".
    /// The dialog gets the event's image URL.
    /// </summary>
    public void ShowPromoDialog(GameEvent ev, RemoteTexture asset)
    {
        string dialogPrefab = "GameEventDialog";
        UXConfig config = PlatformConstants.GetConfig<UXConfig>();
        if (config != null)
        {
            dialogPrefab = "GameEventDialog_1";
        }

        GameEventDialog dialog = m_uiLogic.DialogManager.CreateAndQueueDialog<GameEventDialog>(dialogPrefab, false);
        dialog.Init(ev, ev.ImageURL, "main lobby");
    }

    /// <summary>
    /// Turns the siren off when a feature modifier exists or a special item sets DisableSiren. For
    /// special items with DisableDownloadIcon, the download icon takes the same on or off value as
    /// the siren.
    /// </summary>
    private void UpdateFeaturedTallCardView()
    {
        bool showVFX = true;
        //HACK: Automatically hide it if there is a feature for the machine.
        FeatureAndReleaseMachine featureMachine = GameEventManager.Instance.GetFeatureMachineModifier(MachineName);
        if (featureMachine != null)
        {
            showVFX = false;
        }
        if (LobbyItemObj is SpecialLobbyCardItem)
        {
            SpecialLobbyCardItem machine = (SpecialLobbyCardItem)LobbyItemObj;
            if (machine.DisableSiren)
            {
                showVFX = false;
            }

            if (machine.DisableDownloadIcon && RemoteDownloadIcon != null)
            {
                RemoteDownloadIcon.SetActive(showVFX);
            }
        }

        if (SirenVFX != null)
        {
            SirenVFX.SetActive(showVFX);
        }
    }

    /// <summary>
    /// Only a special item named "JackpotMachine" with an active jackpot feature whose minimum and
    /// maximum are both positive changes here. Its description and tier texts are hidden and the
    /// jackpot display shows the player's ProgressiveJackpotEventAmount resource. Update runs this
    /// every frame.
    /// </summary>
    private void UpdateProgressiveTallEventCard()
    {
        if (LobbyItemObj is SpecialLobbyCardItem)
        {
            SpecialLobbyCardItem machine = (SpecialLobbyCardItem)LobbyItemObj;
            switch (machine.Name)
            {
                case "JackpotMachine":
                    JackpotMachine featureMachine = GameEventManager.Instance.GetFirstActiveJackpotFeatureModifier();
                    if (featureMachine != null && featureMachine.MinJackpotAmount > 0 && featureMachine.MaxJackpotAmount > 0)
                    {
                        if (DescriptionText != null)
                        {
                            DescriptionText.text = string.Empty;
                            DescriptionText.gameObject.SetActive(false);
                        }
                        if (JackpotDisplayGUI != null)
                        {
                            JackpotDisplayGUI.SetActive(true);
                            ProgressiveJackpotEventText = JackpotDisplayGUI.GetComponentInChildren<tk2dTextMesh>();
                            if (ProgressiveJackpotEventText != null)
                            {
                                double value = UserManager.Instance.User.GetResource("ProgressiveJackpotEventAmount").Count;
                                ProgressiveJackpotEventText.text = string.Format("{0:n0}", value);
                            }
                        }
                        if (MiniJackpotText != null)
                        {
                            MiniJackpotText.gameObject.SetActive(false);
                        }
                        if (MajorJackpotText != null)
                        {
                            MajorJackpotText.gameObject.SetActive(false);
                        }
                        if (GrandJackpotText != null)
                        {
                            GrandJackpotText.gameObject.SetActive(false);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }

    public GameObject LobbyBanner;
    /// <summary>
    /// Set at the start of each Populate. Start, taps, Update and the banner logic use it to tell
    /// special cards from machine cards.
    /// </summary>
    private Engine.LobbyItem LobbyItemObj;
    public GameObject RunningProgressiveTicker;
    /// <summary>
    /// Hides the banner, and for machine cards lets a feature banner show it again. The progressive
    /// ticker is shown only while this machine's active bonus event has the feature name
    /// MatchXPickBonus.
    /// </summary>
    private void UpdateCardBanner()
    {
        if (LobbyBanner != null)
        {
            LobbyBanner.SetActive(false);
        }
        if (!(LobbyItemObj is SpecialLobbyCardItem))
        {
            CheckFeatureBannerItem();
        }
        if (RunningProgressiveTicker != null)
        {
            BaseBonusFeatureModifier modifier = GameEventManager.Instance.GetActiveBonusMachineEvent(MachineName, true);
            if (modifier != null && string.Compare(modifier.FeatureName, "MatchXPickBonus") == 0)
            {
                RunningProgressiveTicker.SetActive(true);
            }
            else
            {
                RunningProgressiveTicker.SetActive(false);
            }
        }
    }

    private void CheckFeatureBannerItem()
    {
        // A non-empty banner name from any active modifier both loads the banner and force-unlocks
        // the card.
        string banner = GameEventManager.Instance.GetBannerNameForAllModifierTypes(this.MachineName);
        if (!string.IsNullOrEmpty(banner))
        {
            this.LoadRemoteBanner(banner, true);
        }
    }

    /// <summary>
    /// Shows the banner sprite and loads its art from the URL in the background. ForceUnlocked is
    /// set even without a banner object. Because Populate has already run TryShowLock by this
    /// point, the lock disappears on the next Update.
    /// </summary>
    private void LoadRemoteBanner(string url, bool unlockMachine = true)
    {
        if (LobbyBanner != null)
        {
            LobbyBanner.SetActive(true);
            tk2dSprite remoteFeatureMachineBanner = LobbyBanner.GetComponent<tk2dSprite>();
            if (remoteFeatureMachineBanner != null)
            {
                StartCoroutine(Util.LoadRemoteAsset(remoteFeatureMachineBanner, url));
            }
        }

        ForceUnlocked = unlockMachine;
    }

    public GameObject OnlineOnlyMask;
    /// <summary>
    /// Checked and cleared by Populate, which rebuilds the image sprite when it is set.
    /// </summary>
    private bool m_isTextureDirty;
    /// <summary>
    /// Set once on the first Populate that reaches the image-position step. After that, the stored
    /// base position is reused instead of the current one.
    /// </summary>
    private bool m_imageBaseCaptured;
    private Vector3 m_imageBasePosition;
    /// <summary>
    /// Shows or hides the online-only mask, which Start always hides first.
    /// </summary>
    public void SetOffLineBanner(bool visible)
    {
        if (OnlineOnlyMask != null)
        {
            OnlineOnlyMask.SetActive(visible);
        }
    }

    /// <summary>
    /// Recognises a FeaturedPointer card by its current sprite name. It needs Image and its current
    /// sprite to be set.
    /// </summary>
    public bool IsFeaturePointer()
    {
        return (Image.CurrentSprite.name == "lobby_hot");
    }

    /// <summary>
    /// All remote art (event images, remote lobby-card art and downloaded special images) reaches
    /// the card's sprite through this call.
    /// </summary>
    private void SwitchTexture(Texture2D texture)
    {
        Tk2dUtil.SwitchToTexture(Image, texture);
    }

    #endregion
}
