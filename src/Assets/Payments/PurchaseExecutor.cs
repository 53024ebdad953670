/*
 * Runs one purchase as a dialog: Init stores the package and context, and Start hides the child
 * dialogs and launches TryPurchase, which asks the PurchaseManager for an attempt and polls its
 * State each frame. Completion updates purchase stats and goes to ShowSuccess, which either hands
 * off to a spinning-wheel dialog for delayed sale grants or runs PostPurchaseLogic and shows a
 * celebration; failure goes to ShowError. Closing goes through OnCloseInternal or Close, which
 * fire the OnClose, OnSuccess and OnError callbacks, follow-up offers, VIP and sweetener updates.
 * Init must run before Start, since Start reads the fields it sets.
 */
using System;
using System.Collections;
using System.Linq;
using Talvirio.Plugins.Transactions;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Payments
{
    public class PurchaseExecutor : DialogView
    {
        public PurchaseMessageDialog MessageDialog = null;
        public PurchaseCelebrationDialog CelebrationDialog = null;
        public PurchaseCelebrationDialog MarqueeCelebrationDialog = null;
        public Action OnSuccess { get; set; }
        public Action OnError { get; set; }
        public Action OnClose { get; set; }
        public Action OnPostDialogAction { get; set; }

        PurchasePackage m_package;
        Mail        m_couponMail;

        public tk2dTextMesh SweepstakesEntries = null;

        string m_source;
        string m_detail;
        bool m_showCelebration;

        HTML5SlotLoader HTML5Loader;

        /// <summary>
        /// Must be called before Unity calls Start on this component; couponMail may be null and is
        /// passed to RedeemCouponMail after a successful purchase.
        /// </summary>
        public void Init(PurchasePackage package, string source, string detail = "", bool showCelebration = true, Mail couponMail = null)
        {
            m_package = package;
            m_source = source;
            m_detail = detail;
            m_showCelebration = showCelebration;
            m_couponMail = couponMail;
        }

        void Start()
        {
            MessageDialog.gameObject.SetActive(false);
            CelebrationDialog.gameObject.SetActive(false);
            if (MarqueeCelebrationDialog != null)
            {
                MarqueeCelebrationDialog.gameObject.SetActive(false);
            }

            // The coroutine runs on the shared UnityRunner, so its lifetime does not depend on
            // this component's GameObject.
            UnityRunner.Instance.StartCoroutine(TryPurchase(m_package, m_source, m_detail));
        }

        IEnumerator TryPurchase(PurchasePackage package, string source, string detail)
        {
            // The attempt starts in the Processing state; only TriggerComplete or TriggerError on
            // it ends the loop below.
            PurchaseAttempt attempt = PlatformConstants.PurchaseManager.Purchase(package, source, detail);
            ShowWaiting(attempt);

            // 30s timeout; if this message becomes obtrusive we can switch to simply kill the dialog
            DateTime timeout = DateTime.UtcNow + TimeSpan.FromSeconds(30);
            bool timedOut = false;

            // Keeps waiting after the timeout; the error is shown just once, but a late success is
            // still handled below.
            while (attempt.State == PurchaseAttempt.PurchaseState.Processing)
            {
                // Example: if the platform answers after 45 seconds, the error dialog appears at
                // 30 seconds, timedOut is set, and the success branch still runs at 45.
                if (DateTime.UtcNow >= timeout && !timedOut)
                {
                    ShowError(attempt);
                    timedOut = true;
                }

                yield return null;
            }

            if (attempt.State == PurchaseAttempt.PurchaseState.Complete)
            {
                //If the purchase is larger than ever before, update the stat
                if (package.Price > UserManager.Instance.User.GetResource("LargestPurchase").Count)
                    UserManager.Instance.User.GetResource("LargestPurchase").Count = package.Price;
                // LastPurchase is overwritten on every completed purchase, while LargestPurchase
                // only ever grows.
                UserManager.Instance.User.GetResource("LastPurchase").Count = package.Price;

                // Force re-Join RTT so rejoin status calculation gets updated for user flag
                if (RTTournamentManager.Instance.IsConnected)
                {
                    RTTournamentManager.Instance.Rejoin();
                }

                ShowSuccess(attempt);
            }
            else if (!timedOut)
            {
                // An error reached after the timeout error was already shown is not shown a second
                // time.
                ShowError(attempt);
            }
        }

        /// <summary>
        /// Only switches the message dialog to its waiting view; the attempt argument is not read.
        /// </summary>
        public void ShowWaiting(PurchaseAttempt attempt)
        {
            if (MessageDialog != null)
            {
                MessageDialog.ShowWaiting();
            }
        }

        /// <summary>
        /// Refreshes credit and resource displays that exist in the scene, redeems the coupon mail,
        /// queues a post-purchase dialog when a modifier is active, then calls
        /// AddCreditsToCustomer, with a reload callback only when an HTML5 slot loader is present.
        /// </summary>
        private void PostPurchaseLogic(UILogic ui)
        {
            PiggyBankLobbyLogic piggyPiggy = FindObjectOfType<PiggyBankLobbyLogic>();
            // Piggy bank views update only when the object exists and the PiggyBank experiment is
            // Enabled.
            if (piggyPiggy != null && UserManager.Instance.GetExperiment("PiggyBank") == (int)ExperimentUtils.ExperimentValue.Enabled)
            {
                piggyPiggy.UpdateCurrentPiggyBank();
                piggyPiggy.UpdateCoinStack();
            }
            
            if (ui.CurrentSlotMachineUI != null)
            {
                ui.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
                // The slot UI subclasses expose different refresh methods, so the type check picks
                // one; other UI types only get the credit update.
                if(ui.CurrentSlotMachineUI is HourlyMachineSpecificUI)
                {
                    (ui.CurrentSlotMachineUI as HourlyMachineSpecificUI).UpdateResources();
                }
                else if(ui.CurrentSlotMachineUI is MissionMachineSpecificUI)
                {
                    (ui.CurrentSlotMachineUI as MissionMachineSpecificUI).UpdateSecondaryResource();
                }

            }

            LobbyMissionLogic lobbyMissionLogic = GameObject.FindObjectOfType<LobbyMissionLogic>();
            if (lobbyMissionLogic != null)
            {
                lobbyMissionLogic.UpdateSecondaryResource();
            }

            MailboxManager.Instance.RedeemCouponMail(m_couponMail);

            // logic run dependent on post-purchase dialog modifiers
            PostPurchaseDialogModifier modifier = Modifier.GetFirstActive<PostPurchaseDialogModifier>();
            if (modifier != null)
            {
                PostPurchaseModifierView postPurchaseView = ui.DialogManager.CreateDialog<PostPurchaseModifierView>("PostPurchaseDialog", "DialogPrefabs/");
                postPurchaseView.Init(OnPostDialogAction);
                ui.DialogManager.Queue(postPurchaseView, false);
                // Once the post-purchase dialog runs its action, the purchase dialog is opened
                // again through ShowPurchaseDialog.
                postPurchaseView.OnPostDialogAction += () => ui.ShowPurchaseDialog("postPurchaseDialog");
            }

            // Kept in a field because AddCreditsToCustomerCallback reads it later.
            HTML5Loader = FindObjectOfType<HTML5SlotLoader>();
            if (HTML5Loader != null)
            {
                TransactionManagerCallback callback = new TransactionManagerCallback(AddCreditsToCustomerCallback);
                // The token is looked up from the loaded bundle's provider data, and the callback
                // reloads that game once the transaction result comes back.
                UserManager.Instance.AddCreditsToCustomer(
                    true,
                    callback,
                    ThirdPartyManager.Instance.GetTokenByGameId(HTML5Loader.CurrentBundle.ProviderData[Engine.Provider.StackedSocialGames]));
            }
            else
            {
                // Without an HTML5 loader the call passes no callback and an empty token.
                UserManager.Instance.AddCreditsToCustomer(false, null, string.Empty);
            }
        }

        /// <summary>
        /// Reloads the HTML5 game whatever the result value is.
        /// </summary>
        private void AddCreditsToCustomerCallback(TransactionAction result)
        {
            if (HTML5Loader != null)
            {
                HTML5Loader.ReloadGame();
            }
        }

        /// <summary>
        /// Requires a UILogic in the scene, since ui is used for the dialog queue without a check.
        /// </summary>
        public void ShowSuccess(PurchaseAttempt attempt)
        {
            UILogic ui = FindObjectOfType<UILogic>();
            PurchaseUILogic purchaseUILogic = GameObject.FindObjectOfType<PurchaseUILogic>();

            UserManager.Instance.User.SetDate("SpecialDealEnd", DateTime.UtcNow);
            if (purchaseUILogic != null)
            {
                purchaseUILogic.ToggleBuyButtons(false);
            }

            //close special deal if it's still open
            var queuedDialogs = ui.DialogManager.GetQueuedDialogs().ToList();
            for (int i = 0; i < queuedDialogs.Count; i++)
            {
                if (queuedDialogs[i] is SpecialDealDialog)
                    queuedDialogs[i].Close();
            }

            // Must match TriggerComplete, which skips the normal grant under the same two
            // conditions; here the credits are handed to a spinning wheel instead.
            if (attempt.Package.AppliesSale() && SaleManager.Instance.DelayPurchaseGrant())
            {
                if (SaleManager.Instance.ActiveSale.IsActionType(SaleActionType.SpinWheel))
                {
                    // Example: with 1500 credits in the package and a PercentageDiscount of 0.5,
                    // the wheel gets 1500 / (0.5 + 1) = 1000.
                    double grantValue = attempt.Package.GetGrantValue("Credits") / (SaleManager.Instance.ActiveSale.PercentageDiscount+1);
                    SpinningWheelDialog wheelDialog = ui.DialogManager.CreateDialog<SpinningWheelDialog>("SpinningWheelDialog", "DialogPrefabs/");
                    wheelDialog.Init(grantValue);
                    ui.DialogManager.Queue(wheelDialog, false);
                    // The executor closes right away and the wheel dialog takes over.
                    OnCloseInternal();
                }
            }
            else
            {
                PostPurchaseLogic(ui);

                if (m_showCelebration)
                {
                    PurchaseCelebrationDialog m_dialogChosen;
                    // The marquee variant is used only when that feature is enabled and the user
                    // is linked; if the chosen dialog is unassigned, the message dialog's success
                    // view is the fallback.
                    if (MarqueeRewardsManager.Instance.IsFeatureEnabled() && MarqueeRewardsManager.Instance.IsLinked())
                    {
                        m_dialogChosen = MarqueeCelebrationDialog;
                    }
                    else
                    {
                        m_dialogChosen = CelebrationDialog;
                    }

                    if (m_dialogChosen != null)
                    {
                        if (MessageDialog != null)
                        {
                            MessageDialog.gameObject.SetActive(false);
                        }

                        m_dialogChosen.gameObject.SetActive(true);
                        m_dialogChosen.SetData(attempt.Package);
                        // Closing the celebration goes through OnCloseInternal, which runs the
                        // post-close offers and callbacks.
                        m_dialogChosen.CloseButton.OnClick += OnCloseInternal;
                        ui.ShowModalBG();
                    }
                    else if (MessageDialog != null)
                    {
                        MessageDialog.ShowSuccess();
                        MessageDialog.CloseButton.OnClick += OnCloseInternal;
                    }

                    if (SweepstakesEntries != null && SweepstakesMananger.Instance.GetActiveSweepstakesOrNull() != null)
                    {
                        // The entry count is derived from the package price by the sweepstakes
                        // manager.
                        SweepstakesEntries.text = SweepstakesMananger.Instance.GetSweepstakesEntriesForPrice(attempt.Package.Price).ToString();
                    }

                    // play audio but only if we are celebrating
                    SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
                    SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
                }
                else
                {
                    // Without a celebration the executor closes at once.
                    OnCloseInternal();
                }
            }

            // OnSuccess fires on both the delayed-grant and normal paths, before the user closes
            // any dialog.
            if (OnSuccess != null)
            {
                OnSuccess();
            }

            ChallengeManager.Instance.UpdatePurchaseChallenge(ui, UserManager.Instance.User, true);
        }

        /// <summary>
        /// Order matters: coupon data is updated before Close, and the credit-based notification
        /// and offer checks run after it; packages that grant no Credits skip those checks.
        /// </summary>
        private void OnCloseInternal()
        {
            UpdateCouponPurchasedData();

            Close();

            if (m_package.GetGrantValue("Credits") > 0)
            {
                // check if there's any scheduled fast pick notifications based on purchase
                TriggerParams parameters = new TriggerParams();
                IncentiveManager.Instance.ScheduleTriggeredNotifications<BuyPageSuccessTrigger, TriggerParams>(parameters);

                // check if we qualify for post purchase special offer dialog
                SpecialOffer specialOffer = SpecialOfferManager.Instance.GetActiveOffer<BuyPageSuccessTrigger, TriggerParams>(new TriggerParams());
                if (specialOffer != null)
                {
                    UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(specialOffer));
                }
            }

            if (OnClose != null)
            {
                OnClose();
            }

            // set rated the app flag
            if (UserManager.Instance.GetExperiment("AppleRateApp") == (int)ExperimentUtils.ExperimentValue.Enabled && 
                       !UserManager.Instance.User.HasFlag("RatedAppleApp"))
            {
                UserManager.Instance.User.SetFlag("RatedAppleApp");
            }

        }

        // After redeeming the coupon in the purchase, if there was another one the user had, reopen the dialog after the transaction has concluded
        void UpdateCouponPurchasedData()
        {
            //figure out if we had another coupon
            Engine.Resource resource = UserManager.Instance.User.GetResource("mailCoupon");
            // The redeemed flag is set only when a stored previous coupon ID is non-empty and the
            // mailCoupon resource is still positive; otherwise nothing changes.
            bool alreadyHadCoupon = UserManager.Instance.User.HasString("mailCouponID");
            if (alreadyHadCoupon)
            {
                string previousCouponID = UserManager.Instance.User.GetString("mailCouponID");
                if (resource.Count > 0 && !string.IsNullOrEmpty(previousCouponID))
                {
                    UserManager.Instance.User.SetFlag("mailCouponRedeemed");
                }
            }
        }

        /// <summary>
        /// Both the success and error paths reach this override, so each close refreshes VIP data
        /// and, if a sweetener token is held, notifies UILogic with false before the base dialog
        /// closes.
        /// </summary>
        public override void Close()
        {
            UserManager.Instance.UpdateVIPData();

            if (UserManager.Instance.User.GetResource("PurchaseSweetenerToken").Count > 0)
            {
                UILogic uiLogic = FindObjectOfType<UILogic>();
                if (uiLogic != null)
                {
                    uiLogic.OnPurchaseSweetener(false);
                }
            }

            base.Close();
        }

        /// <summary>
        /// With a message dialog, Close and OnError wait for its close button; without one they run
        /// at once. OnClose and the cancel offer check run immediately in both cases, and packages
        /// whose Name contains "auto" never trigger the cancel offer.
        /// </summary>
        void ShowError(PurchaseAttempt attempt)
        {
            if (MessageDialog != null)
            {
                MessageDialog.ShowError(attempt.Package.PlatformId);
                MessageDialog.CloseButton.OnClick += () =>
                {
                    // The GameObject may already be destroyed by the time the button is clicked,
                    // so Close is guarded.
                    if (gameObject != null)
                    {
                        Close();
                    }

                    if (OnError != null)
                    {
                        OnError();
                    }
                };
            }
            else
            {
                Close();

                if (OnError != null)
                {
                    OnError();
                }
            }

            if (OnClose != null)
            {
                OnClose();
            }

            // show special offer for purchase cancel, except for auto packages
            SpecialOffer specialOffer = SpecialOfferManager.Instance.GetActiveOffer<BuyPageCancelTrigger, TriggerParams>(new TriggerParams());
            if (specialOffer != null && !m_package.Name.Contains("auto"))
            {
                UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(specialOffer));
            }
        }
    }
}
