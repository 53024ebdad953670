/*
 * Runs the in-game menu dialog. Init records where the menu was opened from, refreshes the toggle
 * visuals from the user's saved settings, then decides which rows in MenuRows to show. It stacks
 * the visible rows from the top and shrinks the dialog when there are too many. Start subscribes
 * handlers to the buttons' click events and OnDestroy removes them. Setting toggles flip flags on
 * UserManager.Instance.User and redraw; navigation rows either queue another dialog through
 * UILogic's DialogManager and close the menu, or close the menu and report a ClickAction to
 * OnClick listeners through MenuEventArgs.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

using Facebook;
using Facebook.Unity;




/// <summary>
/// A view that displays a series of links/actions to perform from the In-Game menu.
/// </summary>
public class MenuDialog : DialogView
{
    /// <summary>
    /// Up to this many visible rows fit the dialog at normal size; UpdateDialogSize raises and
    /// shrinks the dialog for every row past it.
    /// </summary>
    private const int MAX_ROWS_BEFORE_SCALING = 7;

    /// <summary>
    /// Root transform that UpdateDialogSize moves and scales; when it is unassigned, no resizing
    /// happens.
    /// </summary>
    public GameObject DialogView;  //The dialog to reposition

    public tk2dUIItem PurchaseButton;   // What to show when buying coins
    /// <summary>
    /// Shown only while SaleManager reports an active sale.
    /// </summary>
    public GameObject SaleSticker;  // The sale sticker

    public tk2dTextMesh SalePercentageDiscount; //the percentage discount of the active sale

    public tk2dUIItem HelpButton; // The help button
    public tk2dUIItem CloseButton;  // The close button
    public tk2dUIItem SupportButton;    // Our support button
    public tk2dUIItem MuteSound;    // Toggle for muting sound
    public tk2dUIItem MuteMusic;    // Toggle for muting music
    public tk2dUIItem MuteAll;

    // gray sound and music buttons to show if muteAll is toggled
    public tk2dUIItem MuteSoundGray;
    public tk2dUIItem MuteMusicGray;
    /// <summary>
    /// MuteAllGray is shown in place of MuteAll while User.MuteAll is true; both call
    /// MuteAll_OnClick, so clicking either one flips the flag.
    /// </summary>
    public tk2dUIItem MuteAllGray;
    public tk2dUIItem QuickTournamentOn;
    public tk2dUIItem QuickTournamentOff;
    public tk2dUIItem QuickTournamentRow;
    /// <summary>
    /// Exactly one of the pair is shown, according to User.QuickAutoSpin, and both call
    /// QuickSpin_OnClick.
    /// </summary>
    public tk2dUIItem QuickSpinOnButton;
    public tk2dUIItem QuickSpinOffButton;
    public tk2dUIItem QuickSpinRow;
    public tk2dUIItem AutoDownloadOnButton;
    public tk2dUIItem AutoDownloadOffButton;
    public tk2dUIItem AutoDownloadRow;  // The ROW (not the checkbox)
    /// <summary>
    /// These two are swapped by the current machine's favorite status. Start and OnDestroy touch
    /// them only when FavoritesRow is assigned, so if FavoritesRow is set, both must be set too.
    /// </summary>
    public tk2dUIItem AddToFavoritesRow;    // The Add to Favorites ROW
    public tk2dUIItem RemoveFromFavoritesRow; // The Remove from Favorites ROW
    public tk2dUIItem FavoritesRow;
    public tk2dUIItem TOSButton;
    public tk2dUIItem MarqueeButton;
    public tk2dUIItem RateAppButton;
    public tk2dUIItem EmailButton;
    public tk2dUIItem InviteFriends;
    /// <summary>
    /// Which Facebook buttons get handlers is decided once in Start, from the user's Facebook
    /// status at that moment.
    /// </summary>
    public tk2dUIItem FBConnectButton;
    public tk2dUIItem FBDisconnectButton;
    public tk2dUIItem GDRPButton;
    public tk2dUIItem InviteSMSFriendsButton;
    public tk2dUIItem AboutButton;
    public tk2dUIItem AlternateEntryButton;
    public tk2dUIItem LobbyMenuButton;
    public tk2dUIItem PromoCodeButton;

    /// <summary>
    /// Candidate rows in display order. UpdateMenuRows walks this list and gives consecutive slots
    /// to the rows it keeps, so a row missing from the list is never shown or moved by that method.
    /// </summary>
    public List<tk2dUIItem> MenuRows;

    /// <summary>
    /// Slot n sits at y = 147 - n * 55 in local units; for example, the fourth visible row (index
    /// 3) lands at -18.
    /// </summary>
    private float MenuButtonStartingY = 147;   // Where the first menu button starts
    /// <summary>
    /// UpdateMenuRows puts the close button at this y on every call.
    /// </summary>
    private float MenuCloseButtonStartingY = 114;   //where the close button starts
    private float MenuButtonHeight = 55;    // Height to reposition menu buttons

    /// <summary>
    /// Raised by RaiseClick only after the menu has already logged its close and closed itself.
    /// </summary>
    public event System.EventHandler<MenuEventArgs> OnClick;
    /// <summary>
    /// Raised by all three mute handlers after they flip a User flag.
    /// </summary>
    public event System.Action OnSoundSettingsChanged;
    public event System.Action OnTournamentSettingsChanged;

    public const string MENU_SRC_LOBBY = "lobby";
    public const string MENU_SRC_SLOTMACHINE = "slotmachine";

    /// <summary>
    /// Set by Init, compared with MENU_SRC_LOBBY when choosing rows, sent as the domain of the open
    /// and close logs, and handed to the promo code dialog.
    /// </summary>
    private string Source;

    /// <summary>
    /// Init this dialogue with actions based off of the source context.
    /// </summary>
    /// <param name="source"></param>
    public virtual void Init(string source)
    {
        // Stored before the rows are evaluated, because UpdateMenuRows reads it.
        Source = source;

        //Log the opened menu button
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            // The open event is logged only when the experiment value is above 0; OnClose logs the
            // matching close with the same domain.
            PivStatManager.Instance.LogEvent(
                "gameplay",
                "dialog",
                new Dictionary<string, object>() { { "domain", source }, { "kingdom", "menu" }, { "phylum", "open" } });
        }

        // update state of buttons
        UpdateButtonStates();

        // update which ones are shown and positions based on source
        UpdateMenuRows();
    }

    #region Unity methods

    /// <summary>
    /// Help, Support, MuteAll, MuteAllGray and TOS are dereferenced without null checks here, so
    /// they must be assigned on the prefab or Start throws.
    /// </summary>
    void Start()
    {
        if (PurchaseButton != null)
            PurchaseButton.OnClick += PurchaseButton_OnClick;

        HelpButton.OnClick += HelpButton_OnClick;

        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        SupportButton.OnClick += SupportButton_OnClick;
        if (MuteSound != null)
            MuteSound.OnClick += MuteSound_OnClick;
        if (MuteMusic != null)
            MuteMusic.OnClick += MuteMusic_OnClick;
        MuteAll.OnClick += MuteAll_OnClick;

        if (MuteSoundGray != null)
            MuteSoundGray.OnClick += MuteSound_OnClick;
        if (MuteMusicGray != null)
            MuteMusicGray.OnClick += MuteMusic_OnClick;
        MuteAllGray.OnClick += MuteAll_OnClick;

        if (QuickSpinOnButton != null)
            QuickSpinOnButton.OnClick += QuickSpin_OnClick;
        if (QuickSpinOffButton != null)
            QuickSpinOffButton.OnClick += QuickSpin_OnClick;

        if (QuickTournamentOn != null)
            QuickTournamentOn.OnClick += QuickTournamentButton_OnClick;
        if (QuickTournamentOff != null)
            QuickTournamentOff.OnClick += QuickTournamentButton_OnClick;

        if (AutoDownloadOnButton != null)
            AutoDownloadOnButton.OnClick += AutoDownload_OnClick;
        if (AutoDownloadOffButton != null)
            AutoDownloadOffButton.OnClick += AutoDownload_OnClick;

        if(LobbyMenuButton != null)
            LobbyMenuButton.OnClick += ReturnToLobby_OnClick;

        if (FavoritesRow != null)
        {
            AddToFavoritesRow.OnClick += Favorites_OnClick;
            RemoveFromFavoritesRow.OnClick += Favorites_OnClick;
        }

        TOSButton.OnClick += TOS_OnClick;

        if (MarqueeButton != null)
            MarqueeButton.OnClick += Marquee_OnClick;

        if (RateAppButton != null)
        {
            RateAppButton.OnClick += RateAppButton_OnClick;
        }

        if (EmailButton != null)
        {
            EmailButton.OnClick += Email_OnClick;
        }
        if (PromoCodeButton != null)
        {
            PromoCodeButton.OnClick += PromoCode_OnClick;
        }
        if (InviteSMSFriendsButton != null)
        {
            InviteSMSFriendsButton.OnClick += InviteSMSFriends_OnClick;
        }

        // With a non-Facebook user, only the connect handler is attached; otherwise invite and
        // disconnect get theirs. If User is null, the condition fails and the else branch runs.
        if (UserManager.Instance.User != null && !UserManager.Instance.User.IsFBUser && FBConnectButton != null)
        {
            FBConnectButton.OnClick += FBConnectButton_OnClick;
        }
        else if (InviteFriends != null && FBDisconnectButton != null)
        {
            InviteFriends.OnClick += InviteFriends_OnClick;
            FBDisconnectButton.OnClick += FBDisconnectButton_OnClick;
        }

        if (GDRPButton != null)
        {
            GDRPButton.OnClick += GDRPButton_OnClick;
        }

        if (AboutButton != null)
        {
            AboutButton.OnClick += About_OnClick;
        }

        if(AlternateEntryButton != null)
        {
            AlternateEntryButton.OnClick += AlternateEntryButton_OnClick;
        }

        // Redraws once more after wiring, so the toggles match the stored settings.
        UpdateButtonStates();
    }

    /// <summary>
    /// Removes the subscriptions made in Start; the connect, invite and disconnect handlers are
    /// removed from whichever of those buttons exist, whatever branch Start took.
    /// </summary>
    void OnDestroy()
    {
        if (PurchaseButton != null)
            PurchaseButton.OnClick -= PurchaseButton_OnClick;

        HelpButton.OnClick -= HelpButton_OnClick;

        if (CloseButton != null)
        {
            CloseButton.OnClick -= CloseButton_OnClick;
        }

        SupportButton.OnClick -= SupportButton_OnClick;
        if (MuteSound != null)
            MuteSound.OnClick -= MuteSound_OnClick;
        if (MuteMusic != null)
            MuteMusic.OnClick -= MuteMusic_OnClick;
        MuteAll.OnClick -= MuteAll_OnClick;

        if (MuteSoundGray != null)
            MuteSoundGray.OnClick -= MuteSound_OnClick;
        if (MuteMusicGray != null)
            MuteMusicGray.OnClick -= MuteMusic_OnClick;
        MuteAllGray.OnClick -= MuteAll_OnClick;

        if (QuickSpinOnButton != null)
            QuickSpinOnButton.OnClick -= QuickSpin_OnClick;
        if (QuickSpinOffButton != null)
            QuickSpinOffButton.OnClick -= QuickSpin_OnClick;

        if (QuickTournamentOn != null)
            QuickTournamentOn.OnClick -= QuickTournamentButton_OnClick;
        if (QuickTournamentOff != null)
            QuickTournamentOff.OnClick -= QuickTournamentButton_OnClick;

        if (AutoDownloadOnButton != null)
            AutoDownloadOnButton.OnClick -= AutoDownload_OnClick;
        if (AutoDownloadOffButton != null)
            AutoDownloadOffButton.OnClick -= AutoDownload_OnClick;

        if(LobbyMenuButton != null)
            LobbyMenuButton.OnClick -= ReturnToLobby_OnClick;

        if (FavoritesRow != null)
        {
            AddToFavoritesRow.OnClick -= Favorites_OnClick;
            RemoveFromFavoritesRow.OnClick -= Favorites_OnClick;
        }

        TOSButton.OnClick -= TOS_OnClick;

        if (MarqueeButton != null)
            MarqueeButton.OnClick -= Marquee_OnClick;

        if (RateAppButton != null)
        {
            RateAppButton.OnClick -= RateAppButton_OnClick;
        }

        if (EmailButton != null)
        {
            EmailButton.OnClick -= Email_OnClick;
        }

        if (InviteFriends != null)
        {
            InviteFriends.OnClick -= InviteFriends_OnClick;
        }

        if (FBConnectButton != null)
        {
            FBConnectButton.OnClick -= FBConnectButton_OnClick;
        }

        if (FBDisconnectButton != null)
        {
            FBDisconnectButton.OnClick -= FBDisconnectButton_OnClick;
        }

        if (InviteSMSFriendsButton != null)
        {
            this.InviteSMSFriendsButton.OnClick -= InviteSMSFriends_OnClick;
        }

        if (GDRPButton != null)
        {
            GDRPButton.OnClick -= GDRPButton_OnClick;
        }
    }

    #endregion

    #region Button State Updates

    /// <summary>
    /// Update the state of the buttons to reflect the current Audio sources in the scene
    /// </summary>
    public void UpdateButtonStates()
    {
        // The separate music and sound toggles, normal and gray, are hidden on every refresh,
        // leaving only the combined mute-all toggle visible.
        if (MuteMusic != null)
            MuteMusic.gameObject.SetActive(false);
        if (MuteMusicGray != null)
            MuteMusicGray.gameObject.SetActive(false);
        if (MuteSound != null)
            MuteSound.gameObject.SetActive(false);
        if (MuteSoundGray != null)
            MuteSoundGray.gameObject.SetActive(false);

        // With no User, the normal mute-all toggle is shown, the same as the unmuted state.
        if (UserManager.Instance.User != null && UserManager.Instance.User.MuteAll)
        {
            MuteAll.gameObject.SetActive(false);
            MuteAllGray.gameObject.SetActive(true);
        }
        else
        {
            MuteAll.gameObject.SetActive(true);
            MuteAllGray.gameObject.SetActive(false);
        }

        // Both tournament toggles are hidden whenever both are assigned.
        if (QuickTournamentOff != null && QuickTournamentOn != null)
        {
            QuickTournamentOn.gameObject.SetActive(false);
            QuickTournamentOff.gameObject.SetActive(false);
        }

        if (UserManager.Instance.User != null && UserManager.Instance.User.QuickAutoSpin)
        {
            if (QuickSpinOnButton != null)
                QuickSpinOnButton.gameObject.SetActive(true);
            if (QuickSpinOffButton != null)
                QuickSpinOffButton.gameObject.SetActive(false);
        }
        else
        {
            if (QuickSpinOnButton != null)
                QuickSpinOnButton.gameObject.SetActive(false);
            if (QuickSpinOffButton != null)
                QuickSpinOffButton.gameObject.SetActive(true);
        }

        if (AutoDownloadOffButton != null)
            AutoDownloadOffButton.gameObject.SetActive(false);



        // Set favorites based on whether this machine is already a favorite
        var machineName = Util.GetMachineName();
        // Skipped when Util.GetMachineName returns null, leaving both favorite rows in whatever
        // state they were in.
        if (FavoritesRow != null && machineName != null)
        {
            var favorites = UserManager.Instance.GetFavoriteMachines();
            if (favorites.Contains(machineName))
            {
                AddToFavoritesRow.gameObject.SetActive(false);
                RemoveFromFavoritesRow.gameObject.SetActive(true);
            }
            else
            {
                AddToFavoritesRow.gameObject.SetActive(true);
                RemoveFromFavoritesRow.gameObject.SetActive(false);
            }
        }

        //Handle the sale sticker
        if (SaleSticker != null)
        {
            SaleSticker.gameObject.SetActive(SaleManager.Instance.ActiveSale != null);
        }

        if (SalePercentageDiscount != null)
        {
            // An active sale with PercentageDiscount 0.25 shows "25%"; without a sale the text
            // reads "0%".
            SalePercentageDiscount.text = string.Format("{0}%", (SaleManager.Instance.ActiveSale != null ? SaleManager.Instance.ActiveSale.PercentageDiscount * 100f : 0f));
        }

        if(RateAppButton != null)
        {
            // Uses the same experiment gate as UpdateMenuRows uses for this row, so the two
            // methods agree on its visibility.
            if(UserManager.Instance.GetExperiment("RateAppMenuButton") == 1)
            {
                RateAppButton.gameObject.SetActive(true);
            }
            else
            {
                RateAppButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Update the menu rows to show only desired rows and update the positioning of the dialog rows when there are rows hiding- shrink the dialog
    /// </summary>
    public void UpdateMenuRows()
    {
        // activeMenuRows counts the rows kept so far; it is both the next slot index and the final
        // count passed to UpdateDialogSize.
        int activeMenuRows = 0;
        float menuButtonMovement = 0;

        //account for taller/shorter menus
        if (CloseButton != null)
        {
            // menuButtonMovement is still zero here, so the close button lands exactly at
            // MenuCloseButtonStartingY.
            CloseButton.transform.localPosition = new Vector3(CloseButton.transform.localPosition.x, MenuCloseButtonStartingY - menuButtonMovement, CloseButton.transform.localPosition.z);
        }

        //run through all the rows and see if they should have an off value based on where we are calling the menu from.  If it is a row with something off then slide the rows up.
        foreach (var row in MenuRows)
        {
            // Conditions are tried in order, and the first match hides the row without giving it a
            // slot. The lobby source hides the Help and QuickSpin rows before any experiment is
            // checked.
            if ((row == HelpButton || row == QuickSpinRow) && Source == MENU_SRC_LOBBY)
            {
                row.gameObject.SetActive(false);
            }
            //if the experiment to show qucikspin if off and the rowis qucikspin then we need to remove this row
            else if (UserManager.Instance.GetExperiment("QuickAutospin") != 1
                && row == QuickSpinRow)
            {
                row.gameObject.SetActive(false);
            }
            else if (UserManager.Instance.GetExperiment("TournamentsV2") != 1
                && row == QuickTournamentRow)
            {
                row.gameObject.SetActive(false);
            }
            else if (UserManager.Instance.GetExperiment("RateAppMenuButton") != 1
                && row == RateAppButton)
            {
                row.gameObject.SetActive(false);
            }
            else if ((UserManager.Instance.GetExperiment("NewEmailFLow") != 1
                || EmailRequestManager.Instance.HasAlreadyRegisteredEmail())
                && row == EmailButton)
            {
                row.gameObject.SetActive(false);
            }
            else if (UserManager.Instance.GetExperiment("PromoCodes") != 1
                && row == PromoCodeButton)
            {
                row.gameObject.SetActive(false);
            }
            else if (!MarqueeRewardsManager.Instance.IsFeatureEnabled()
                && row == MarqueeButton)
            {
                row.gameObject.SetActive(false);
            }
            else if (row == AutoDownloadRow && AutoDownloadRow != null)
            {
                row.gameObject.SetActive(false);
            }
            else if (UserManager.Instance.User != null && UserManager.Instance.User.IsFBUser && row == FBConnectButton)
            {
                row.gameObject.SetActive(false);
            }
            else if (UserManager.Instance.User != null && !UserManager.Instance.User.IsFBUser && (row == InviteFriends || row == FBDisconnectButton))
            {
                row.gameObject.SetActive(false);
            }
            else
            {
                if (row == InviteSMSFriendsButton)
                {
                    row.gameObject.SetActive(true);
                }

                if (row == GDRPButton)
                {
                    row.gameObject.SetActive(true);
                }

                // The continue statements below skip positioning, so a row hidden here leaves no
                // gap in the stack.
                var machineName = Util.GetMachineName();
                if (row == FavoritesRow && FavoritesRow != null)
                {
                    // Favorites needs a machine name plus either VideoSlotsIntro above 0 or
                    // BigHitLobbyMaster equal to 2. For example, VideoSlotsIntro 0 with
                    // BigHitLobbyMaster 1 hides the row.
                    if (machineName == null || (UserManager.Instance.GetExperiment("VideoSlotsIntro") <= 0 && UserManager.Instance.GetExperiment("BigHitLobbyMaster") != 2))
                    {
                        row.gameObject.SetActive(false);
                        continue;
                    }
                }

                if (row == AboutButton && AboutButton != null)
                {
                    // Only an experiment value of exactly 0 hides these rows; any other value,
                    // including a negative one, keeps them.
                    if (UserManager.Instance.GetExperiment("ShowAboutButton") == 0)
                    {
                        row.gameObject.SetActive(false);
                        continue;
                    }
                }

                if (row == AlternateEntryButton && AlternateEntryButton != null)
                {
                    if (UserManager.Instance.GetExperiment("ShowAlternateEntryButton") == 0)
                    {
                        row.gameObject.SetActive(false);
                        continue;
                    }
                }

                var currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

                if(row == LobbyMenuButton && LobbyMenuButton != null)
                {
                    // The lobby row is hidden while the active scene is named LobbyOrthoBigCards.
                    if(currentScene == "LobbyOrthoBigCards")
                    {
                        row.gameObject.SetActive(false);
                        continue;
                    }
                }

                // Only rows that reach this point are activated and slotted. For example, if the
                // first two rows in MenuRows are hidden, the third takes index 0 at y 147.
                row.gameObject.SetActive(true);
                PositionButton(row, activeMenuRows);
                activeMenuRows++;
            }
        }
        // Sizes the dialog from the number of rows actually shown.
        UpdateDialogSize(activeMenuRows);
    }

    /// <summary>
    /// Keeps x and z and sets only y to the slot height; it is virtual, so a subclass can override
    /// the layout.
    /// </summary>
    protected virtual void PositionButton(tk2dUIItem row, int index)
    {
        Vector3 pos = row.transform.localPosition;

        pos.y = MenuButtonStartingY - (index * MenuButtonHeight);

        row.transform.localPosition = pos;
    }

    /// <summary>
    /// Each row over seven raises the dialog 14 units above a 26-unit base and cuts x and y scale
    /// by 0.1. For example, 9 rows give scaleRows 2, y = 54 and scale 0.8. Seven rows or fewer
    /// reset the dialog to the origin at scale 1.
    /// </summary>
    protected virtual void UpdateDialogSize(int rowCount)
    {
        if (DialogView != null)
        {
            //if the menu rows are longer than it can contain then move and scale the menu to fit
            if (rowCount > MAX_ROWS_BEFORE_SCALING)
            {
                int scaleRows = rowCount - MAX_ROWS_BEFORE_SCALING;
                DialogView.transform.localPosition = new Vector3(0, 26 + (14 * scaleRows), 0);
                DialogView.transform.localScale = new Vector3(1.0f - (scaleRows * 0.1f), 1.0f - (scaleRows * 0.1f), 0);
            }
            else
            {
                //else just leave the menu as it is
                DialogView.transform.localPosition = new Vector3(0, 0, 0);
                DialogView.transform.localScale = new Vector3(1, 1, 0);
            }
        }
    }
    #endregion

    #region Button Event Handlers

    private void RateAppButton_OnClick()
    {
        // Opens the configured URL only when the config exists and its Url is non-empty; otherwise
        // the click does nothing and the menu stays open.
        var rateAppConfig = PlatformConstants.GetConfig<RateAppConfig>();

        if (rateAppConfig != null)
        {
            string rateAppUrl = rateAppConfig.Url;

            if(!string.IsNullOrEmpty(rateAppUrl))
            {
                Util.OpenURL(rateAppUrl);
            }
        }
    }

    private void Email_OnClick()
    {
        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        // Creates the dialog from its prefab under DialogPrefabs/ and queues it only if creation
        // succeeded; the menu closes either way.
        var emailDialog = uiLogic.DialogManager.CreateDialog<EmailRequest>("EmailRequest", "DialogPrefabs/");

        if (emailDialog != null)
            uiLogic.DialogManager.Queue(emailDialog);

        this.Close();
    }

    private void PromoCode_OnClick()
    {
        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        var promoCodeDialog = uiLogic.DialogManager.CreateDialog<PromoCodeDialog>("PromoCodeDialog", "DialogPrefabs/");
        // Hands the menu's Source to the promo dialog before queueing it.
        promoCodeDialog.Init(Source);
        uiLogic.DialogManager.Queue(promoCodeDialog);
        this.Close();
    }

    private void InviteSMSFriends_OnClick()
    {
        string messageBody = GameStringsUtil.GetString("SMSInviteText") + " " + PlatformConstants.SMS_INVITE_URL;
        string formattedText = string.Empty;
        string recepientNumber = string.Empty;

        // Builds an sms: URI with an empty recipient. The body is escaped with
        // Uri.EscapeDataString, so a space becomes %20.
        formattedText = "sms:" + recepientNumber + "?body=" + Uri.EscapeDataString(messageBody);

        // Unlike the dialog-opening rows, this one leaves the menu open.
        StatsManager.Instance.LogEvent("sendSMSClick");
        Application.OpenURL(formattedText);
    }

    private void InviteFriends_OnClick()
    {
        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        var inviteFriendsDialog = uiLogic.DialogManager.CreateDialog<FBInviteFriendsDialogue>("FBInviteFriendsDialogue", "DialogPrefabs/");

        if (inviteFriendsDialog != null)
            uiLogic.DialogManager.Queue(inviteFriendsDialog);

        this.Close();
    }

    private void FBConnectButton_OnClick()
    {
        // Login runs as a coroutine so the menu can wait across frames for the asynchronous
        // callback.
        StartCoroutine(LogInToFBRoutine());
    }

    private IEnumerator LogInToFBRoutine()
    {
        // Captured by the callback lambda; the loop below polls it once per frame.
        bool waitingForFBAuth = true;

        FB.LogInWithReadPermissions(new List<string> { "public_profile", "email", "user_friends" }, r =>
        {
            waitingForFBAuth = false;
            Debug.Log("FB Login Result is " + r.Error + " " + r.RawResult);
            // The flag follows FB.IsLoggedIn, so a failed or cancelled login leaves the user
            // marked as non-Facebook.
            UserManager.Instance.User.IsFBUser = FB.IsLoggedIn;

            // Calls LoadRemoteOrCachedUser only when FacebookManager has no LocalUser yet.
            if (FacebookManager.Instance.LocalUser == null)
            {
                FacebookManager.Instance.LoadRemoteOrCachedUser();
            }
        });

        while (waitingForFBAuth)
        {
            yield return null;
        }
        // Runs only after the callback fires; until then the coroutine keeps polling for as long
        // as this object lives.
        this.Close();
    }

    private void FBDisconnectButton_OnClick()
    {
        FB.LogOut();

        // Clears the flag before reopening the menu, so the new lobby-source menu is built with
        // the user marked as non-Facebook.
        UserManager.Instance.User.IsFBUser = false;

        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        // Opens the menu again with the lobby source before this instance closes.
        uiLogic.OpenMenu(MenuDialog.MENU_SRC_LOBBY);

        this.Close();
    }

    private void GDRPButton_OnClick()
    {
        // Logs the click, then queues the AltPostcardEntry dialog if it could be created, and
        // closes the menu.
        StatsManager.Instance.LogEvent("AltPostcardEntry_clicked");
        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        var consentDialog = uiLogic.DialogManager.CreateDialog<AltPostcardEntry>("AltPostcardEntry", "DialogPrefabs/");

        if (consentDialog != null)
            uiLogic.DialogManager.Queue(consentDialog);

        this.Close();
    }

    /// <summary>
    /// Toggle the state of the music source
    /// </summary>
    private void MuteMusic_OnClick()
    {
        // Flips the stored flag, notifies listeners, then redraws; the menu stays open.
        UserManager.Instance.User.MuteMusic = !UserManager.Instance.User.MuteMusic;

        var sources = UnityEngine.Object.FindObjectsOfType<AudioSource>();

        if (OnSoundSettingsChanged != null)
            OnSoundSettingsChanged();
        UpdateButtonStates();
    }

    /// <summary>
    /// Toggle the state of the sound source
    /// </summary>
    private void MuteSound_OnClick()
    {
        UserManager.Instance.User.MuteSound = !UserManager.Instance.User.MuteSound;
        UpdateButtonStates();
        if (OnSoundSettingsChanged != null)
            OnSoundSettingsChanged();
    }

    /// <summary>
    /// Toggle the mute all toggle. mute all overrides the sound and music toggle
    /// </summary>
    private void MuteAll_OnClick()
    {
        // Flips the combined flag; both the normal and the gray toggle route here. The menu stays
        // open.
        UserManager.Instance.User.MuteAll = !UserManager.Instance.User.MuteAll;
        UpdateButtonStates();
        if (OnSoundSettingsChanged != null)
            OnSoundSettingsChanged();
    }

    private void SupportButton_OnClick()
    {
        // Navigation rows like this one only report a ClickAction; RaiseClick closes the menu, and
        // the OnClick listener decides what happens next.
        RaiseClick(ClickAction.Support);
    }

    /// <summary>
    /// Reroute the player to the purchase coins screen
    /// </summary>
    private void PurchaseButton_OnClick()
    {
        RaiseClick(ClickAction.Purchase);
    }

    /// <summary>
    /// Show the help dialogue for the current game
    /// </summary>
    private void HelpButton_OnClick()
    {
        RaiseClick(ClickAction.Help);
    }

    private void QuickTournamentButton_OnClick()
    {
        // Flips the stored flag and raises OnTournamentSettingsChanged before redrawing.
        UserManager.Instance.User.TournamentsDisabled = !UserManager.Instance.User.TournamentsDisabled;

        if (OnTournamentSettingsChanged != null)
            OnTournamentSettingsChanged();

        UpdateButtonStates();
    }

    private void QuickSpin_OnClick()
    {
        // Flips and redraws without raising any event.
        UserManager.Instance.User.QuickAutoSpin = !UserManager.Instance.User.QuickAutoSpin;
        UpdateButtonStates();
    }

    private void AutoDownload_OnClick()
    {
        // Flips and redraws without raising any event.
        UserManager.Instance.User.AutoDownloadDisabled = !UserManager.Instance.User.AutoDownloadDisabled;
        UpdateButtonStates();
    }

    private void TOS_OnClick()
    {
        RaiseClick(ClickAction.TermOfService);
    }

    private void Marquee_OnClick()
    {
        RaiseClick(ClickAction.Marquee);
    }

    private void Favorites_OnClick()
    {
        // Toggles favorite membership with the source tag "machine_menu". When no machine name is
        // available nothing changes, but the redraw still runs.
        var machineName = Util.GetMachineName();

        if (machineName != null)
        {
            var favorites = UserManager.Instance.GetFavoriteMachines();
            if (favorites.Contains(machineName))
                UserManager.Instance.RemoveFromFavoriteMachines(machineName, "machine_menu");
            else
                UserManager.Instance.AddToFavoriteMachines(machineName, "machine_menu");
        }

        UpdateButtonStates();
    }

    private void About_OnClick()
    {
        // The About dialog is initialised before it is queued, and the menu closes even when no
        // UILogic is found.
        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        if (uiLogic != null)
        {
            AboutDialog dialog = uiLogic.DialogManager.CreateDialog<AboutDialog>("AboutDialog", "DialogPrefabs/");
            if (dialog != null)
            {
                dialog.Init();
                uiLogic.DialogManager.Queue(dialog);
            }

        }
        Close();
    }

    private void AlternateEntryButton_OnClick()
    {
        var uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
        if(uiLogic != null)
        {
            // Shows a scrolling generic dialog with the localized title and text.
            uiLogic.ShowScrollingGenericDialog(GameStringsUtil.GetString("AlternateEntryTitle"), GameStringsUtil.GetString("AlternateEntryText"), null, false, true);
        }
        Close();
    }

    private void CloseButton_OnClick()
    {
        RaiseClick(ClickAction.Close);
    }

    private void ReturnToLobby_OnClick()
    {
        RaiseClick(ClickAction.Map);
    }

    /// <summary>
    /// Convenience method to toggle the state of the event then fire off the event for any listeners.
    /// </summary>
    /// <param name="action">pass the ClickAction to when calling event</param>
    private void RaiseClick(ClickAction action)
    {
        // Closing and logging come first, so listeners run after the menu is closed; with no
        // subscriber, the click only closes the menu.
        OnClose();

        if (OnClick != null)
        {
            OnClick(this, new MenuEventArgs()
            {
                ClickAction = action
            });
        }
    }
    #endregion

    /// <summary>
    /// Logs a close event under the same experiment gate and with the same domain as Init's open
    /// event, then closes the dialog.
    /// </summary>
    public void OnClose()
    {
        //Log closing of this dialog
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent(
                "gameplay",
                "dialog",
                new Dictionary<string, object>() { { "domain", Source }, { "kingdom", "menu" }, { "phylum", "close" } });
        }

        this.Close();
    }
}
/// <summary>
/// Event arguments when a click event occurs from the menu
/// </summary>
public class MenuEventArgs : EventArgs
{
    /// <summary>
    /// Intuitive name for what was clicked
    /// </summary>
    public ClickAction ClickAction
    {
        // Filled in by RaiseClick through an object initializer.
        get; set;
    }
}

/// <summary>
/// What to display/identify when clicking
/// </summary>
public enum ClickAction
{
    /// <summary>
    /// Unknown is value 0 and therefore the default for an unset ClickAction. Of these members,
    /// MenuDialog raises only Map, Marquee, TermOfService, Support, Purchase, Help and Close.
    /// </summary>
    Unknown,
    Map,
    Search,
    Friends,
    Chat,
    Favorites,
    Weekend,
    Marquee,
    TermOfService,
    Support,
    Purchase,
    Help,
    Close,
    QuickAutospin
}
