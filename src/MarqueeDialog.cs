/*
 * Drives a multi-page dialog that links the player's game account to a rewards account and shows
 * that account's balances. If the player is already linked, Init shows the account page from the
 * cached LinkedAccount and refreshes it in the background; otherwise it shows the intro page. The
 * intro leads to a login form whose OK button validates the input, shows Loading and sends the
 * link request. A successful response is stored in MarqueeRewardsManager, displayed, and rewarded
 * with credits, while errors and timeouts switch to the fail page with a title and message chosen
 * by cause. ShowPage keeps one of the six pages visible, and m_source tags the open and close
 * analytics events.
 */
using System;
using System.Collections.Generic;
using Talvirio.Api;
using Talvirio.Api.Requests;
using Talvirio.Api.Responses;
using UnityEngine;

public class MarqueeDialog : DialogView {

    public tk2dUIItem IntroPageOK;
    public tk2dUIItem IntroMoreInfo;
    public tk2dUIItem LoginPageOK;
    public tk2dUIItem SuccessPageOK;
    public tk2dUIItem AccountPageOK;
    public tk2dUIItem FailPageOK;
    public tk2dUIItem CancelPageOK;

    public tk2dUIItem IntroPageX;
    public tk2dUIItem LoginPageX;

    public tk2dUIItem AccountNumberClear;
    public tk2dUIItem BirthdayClear;

    public tk2dUITextInput AccountNumberInput;
    public tk2dUITextInput BirthdayInput;

    public GameObject IntroPage;
    public GameObject LoginPage;
    public GameObject SuccessPage;
    public GameObject AccountPage;
    public GameObject FailPage;
    public GameObject CancelPage;
    public GameObject Loading;

    public tk2dTextMesh AccountNumber;
    public tk2dTextMesh TierLevel;
    public tk2dTextMesh TierPoints;
    public tk2dTextMesh MarqueeComps;
    public tk2dTextMesh MembershipStart;

    public tk2dTextMesh InvalidEntryText;

    public tk2dTextMesh FailPageTitle;
    public tk2dTextMesh FailPageText;

    public string m_source;

    /// <summary>
    /// Every button field must be assigned, since each is subscribed without a null check. The
    /// account, fail and cancel OK buttons close without logging, while the login page's X goes
    /// through CloseAndRecord.
    /// </summary>
    void Start() {
        IntroPageOK.OnClick += IntroPageOK_OnClick;
        IntroMoreInfo.OnClick += IntroMoreInfo_OnClick;
        LoginPageOK.OnClick += LoginPageOK_OnClick;
        SuccessPageOK.OnClick += SuccessPageOK_OnClick;

        AccountPageOK.OnClick += Close;
        FailPageOK.OnClick += Close;
        CancelPageOK.OnClick += Close;

        IntroPageX.OnClick += IntroPageX_OnClick;
        LoginPageX.OnClick += CloseAndRecord;

        AccountNumberClear.OnClick += AccountNumberClear_OnClick;
        BirthdayClear.OnClick += BirthdayClear_OnClick;
    }

    /// <summary>
    /// Loading and the invalid-entry text are hidden first, so neither carries over from an earlier
    /// state. When linked, the cached account is drawn immediately and replaced if the background
    /// refresh succeeds.
    /// </summary>
    public void Init(string source) {
        StopLoading();

        this.m_source = source;
        if (InvalidEntryText != null) {
            InvalidEntryText.gameObject.SetActive(false);
        }

        if (MarqueeRewardsManager.Instance.IsLinked()) {
            ShowPage(AccountPage);
            PopulateAccountInfo();
            UpdateAccountInBackground();
        } else {
            ShowPage(IntroPage);
        }

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", source },
                { "kingdom", "marquee" },
                { "phylum", "open" }
            });
        }

        StatsManager.Instance.QuickEvent("MarqueeDialogView");
        UserManager.Instance.User.SetFlag("MarqueeDialog");
    }

    private void IntroPageOK_OnClick() {
        ShowPage(LoginPage);
    }

    private void IntroMoreInfo_OnClick() {
        Util.OpenURL("https://www.loyalty-partner.example/");
    }

    /// <summary>
    /// The OK button is hidden before the request goes out, so it can't be pressed again while the
    /// link is pending. Invalid input only reveals InvalidEntryText, if one is assigned.
    /// </summary>
    private void LoginPageOK_OnClick() {
        if (IsValid()) {
            LoginPageOK.gameObject.SetActive(false);
            if (InvalidEntryText != null) {
                InvalidEntryText.gameObject.SetActive(false);
            }
            StartLoading();
            AttemptToLink();
        } else if (InvalidEntryText != null) {
            InvalidEntryText.gameObject.SetActive(true);
        }
    }

    private void SuccessPageOK_OnClick() {
        ShowPage(AccountPage);
    }

    /// <summary>
    /// The birthday must be exactly 8 characters that Int64.TryParse accepts, and the account
    /// number must be non-empty. For example, "12345678" passes, while "1/2/1990" fails both the
    /// parse and the length test.
    /// </summary>
    private bool IsValid() {
        long birthdayLong;
        bool birthdayIsLong = Int64.TryParse(BirthdayInput.Text, out birthdayLong);
        return birthdayIsLong && AccountNumberInput.Text.Length > 0 && BirthdayInput.Text.Length == 8;
    }

    private void AttemptToLink() {
        LinkMarqueeRewardsRequest request = new LinkMarqueeRewardsRequest {
            PlayerId = AccountNumberInput.Text.Trim(),
            Birthday = BirthdayInput.Text.Trim()
        };
        TalvirioHandler handler = new TalvirioHandler(
            response => {
                // A response of any other type shows the unexpected-failure page and stops here.
                if (!VerifyResponse(response)) {
                    return;
                }
                StopLoading();
                ShowPage(SuccessPage);
                // SaveAccountInfo must run before PopulateAccountInfo, which reads the account
                // back from MarqueeRewardsManager and logs an error if none is set.
                SaveAccountInfo((MarqueeRewardsResponse)response);
                PopulateAccountInfo();
                GrantRewardCredits();
                StatsManager.Instance.QuickEvent("MarqueeLinkSuccess");
                Talvirio.RocketNetwork.Refresh();
            },
            OnError,
            OnTimeout
        );
        TalvirioCore.Api.LinkMarqueeRewards(request, handler);
    }

    /// <summary>
    /// Points use N0 grouping, and comps are stored in hundredths. A CompsBalance of 12345 becomes
    /// 123.45 formatted as currency for the current culture, and 1234567 points become 1,234,567 in
    /// cultures that group digits with commas.
    /// </summary>
    private void PopulateAccountInfo() {
        MarqueeRewardsAccount account = MarqueeRewardsManager.Instance.LinkedAccount;
        if (account == null) {
            Debug.LogError("Attempted to populate Marquee Rewards with no account");
            return;
        }
        SetText(AccountNumber, account.PlayerId);
        SetText(TierLevel, account.Level);
        SetText(TierPoints, account.PointsBalance.ToString("N0"));
        SetText(MarqueeComps, ((decimal)account.CompsBalance / 100).ToString("C"));
        SetText(MembershipStart, FormatDate(account.EffectiveDate));
    }

    /// <summary>
    /// Copies the response into a new account object and makes it the manager's linked account.
    /// TierPointsBalance is stored as PointsBalance.
    /// </summary>
    private void SaveAccountInfo(MarqueeRewardsResponse response) {
        MarqueeRewardsAccount account = new MarqueeRewardsAccount {
            PlayerId = response.PlayerId,
            Level = response.Level,
            PointsBalance = response.TierPointsBalance,
            CompsBalance = response.CompsBalance,
            EffectiveDate = response.EffectiveDate,
            ExpirationDate = response.ExpirationDate
        };
        MarqueeRewardsManager.Instance.LinkedAccount = account;
    }

    /// <summary>
    /// Init calls this only after IsLinked(). Failures here just log warnings, so the cached values
    /// stay on screen and no fail page appears.
    /// </summary>
    private void UpdateAccountInBackground() {
        string playerId = MarqueeRewardsManager.Instance.LinkedAccount.PlayerId;
        TalvirioHandler handler = new TalvirioHandler(
            response => {
                if (!VerifyResponse(response)) {
                    return;
                }
                SaveAccountInfo((MarqueeRewardsResponse)response);
                PopulateAccountInfo();
            },
            error => Debug.LogWarning("Marquee Rewards background refresh failed"),
            error => Debug.LogWarning("Marquee Rewards background refresh timed out")
        );
        TalvirioCore.Api.GetMarqueeRewards(playerId, handler);
    }

    /// <summary>
    /// Commit rebuilds the tk2d text mesh so the new string shows straight away.
    /// </summary>
    private void SetText(tk2dTextMesh field, string text) {
        field.text = text;
        field.Commit();
    }

    private string FormatDate(DateTime dateTime) {
        return dateTime.ToString("MM/dd/yyyy");
    }

    /// <summary>
    /// Hides all six pages before showing the requested one, so callers never need to track which
    /// page was visible.
    /// </summary>
    private void ShowPage(GameObject page) {
        IntroPage.gameObject.SetActive(false);
        LoginPage.gameObject.SetActive(false);
        AccountPage.gameObject.SetActive(false);
        FailPage.gameObject.SetActive(false);
        CancelPage.gameObject.SetActive(false);
        SuccessPage.gameObject.SetActive(false);
        page.gameObject.SetActive(true);
    }

    private void StartLoading() {
        if (Loading != null) {
            Loading.gameObject.SetActive(true);
        }
    }

    private void StopLoading() {
        if (Loading != null) {
            Loading.gameObject.SetActive(false);
        }
    }

    private bool VerifyResponse(ITalvirioResponse response) {
        if (response is MarqueeRewardsResponse) {
            return true;
        }
        Debug.LogError("Unrecognized Marquee Rewards response: " + response.GetType());
        DisplayUnexpectedFailure();
        return false;
    }

    /// <summary>
    /// Codes of 500 and above show the generic failure. Any lower code is treated as bad account
    /// details. Both paths record a MarqueeLinkFailure event.
    /// </summary>
    private void OnError(ErrorResponse error) {
        if (error.Code >= 500) {
            DisplayUnexpectedFailure();
        } else {
            DisplayUserFailure();
        }
    }
    
    private void OnTimeout(ErrorResponse error) {
        DisplayUnexpectedFailure();
    }

    private void DisplayUserFailure() {
        StatsManager.Instance.QuickEvent("MarqueeLinkFailure");
        DisplayFailureDialog("Invalid Account", "The account details supplied\n were invalid");
    }

    private void DisplayUnexpectedFailure() {
        StatsManager.Instance.QuickEvent("MarqueeLinkFailure");
        DisplayFailureDialog("Oops!", "Something went wrong.\nPlease try again later.");
    }

    /// <summary>
    /// A null title or text hides that field instead of setting it. Both callers here pass non-null
    /// strings.
    /// </summary>
    private void DisplayFailureDialog(string title, string text) {
        ShowPage(FailPage);
        if (title != null) {
            FailPageTitle.text = title;
        } else {
            FailPageTitle.gameObject.SetActive(false);
        }
        if (text != null) {
            FailPageText.text = text;
        } else {
            FailPageText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Nothing is granted when no MarqueeRewardsConfig is found. Otherwise the inflow is tracked
    /// before the credits are added and the user is saved. The slot UI, coin animation and sound
    /// are then updated only where those objects exist.
    /// </summary>
    private void GrantRewardCredits() {
        MarqueeRewardsConfig config = PlatformConstants.GetConfig<MarqueeRewardsConfig>();
        if (config != null) {
            UserManager.Instance.TrackInflow("marquee_register", config.LinkReward);
            UserManager.Instance.User.Credits += config.LinkReward;
            UserManager.Instance.Save(true);

            // we want to update the displayed credits quickly
            UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
            if (uiLogic != null && uiLogic.CurrentSlotMachineUI != null) {
                uiLogic.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
            }

            // if possible, kick off the credit roll-up
            LobbyOrthoLogic lobby = UnityEngine.Object.FindObjectOfType<LobbyOrthoLogic>();
            if (lobby != null && lobby.DailyBonusAnimationPrefab != null && lobby.DailyBonusCoinEmitter != null) {
                UnityEngine.Object.Instantiate(lobby.DailyBonusAnimationPrefab, lobby.DailyBonusCoinEmitter.transform.position, Quaternion.identity);
            }
            SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
        }
    }

    /// <summary>
    /// A linked player closing the intro page closes the dialog with a logged close event. An
    /// unlinked player is shown the cancel page instead.
    /// </summary>
    private void IntroPageX_OnClick() {
        if (MarqueeRewardsManager.Instance.IsLinked()) {
            CloseAndRecord();
        } else {
            StatsManager.Instance.QuickEvent("MarqueeDialogInfoClose");
            ShowPage(CancelPage);
        }
    }

    private void AccountNumberClear_OnClick() {
        ClearTextInput(AccountNumberInput);
    }

    private void BirthdayClear_OnClick() {
        ClearTextInput(BirthdayInput);
    }

    /// <summary>
    /// Empties the field and drops its focus.
    /// </summary>
    private void ClearTextInput(tk2dUITextInput input) {
        input.Text = string.Empty;
        input.SetFocus(false);
    }

    /// <summary>
    /// Logs the close events with the source saved by Init, then closes the dialog.
    /// </summary>
    private void CloseAndRecord() {
        StatsManager.Instance.QuickEvent("MarqueeDialogAccountClose");
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0) {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", this.m_source },
                { "kingdom", "marquee" },
                { "phylum", "close" }
            });
        }
        Close();
    }
}
