/*
 * Shows a timed credit-pack offer that comes from a local mail. Init stores the mail, finds its
 * purchase package and logs a view. Open loads the remote background, shows the price and rolls
 * the credit figure up, and only then wires up the buttons. Update closes the dialog when the
 * offer expires. Buying closes it, replaces the package contents with the mail's credit grant and
 * queues a purchase dialog that claims the mail on success.
 */
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LimitedTimeOfferDialog : DialogView
{
    public tk2dUIItem ActionButton;
    public tk2dUIItem CloseButton;
    public tk2dSprite BGImage;

    public tk2dTextMesh CreditsTextMesh;
    public tk2dTextMesh PriceTextMesh;
    public tk2dTextMesh TimeLeft;

    private const float ROLLUP_TIME_SEC = 1;
    /// <summary>
    /// Backing value for Credits, which the roll-up tween drives.
    /// </summary>
    private double CreditsRollup;

    private LocalMail CurrentMail { get; set;}
    private string ImageURL { get; set; }
    private UILogic UI { get; set; }
    private PurchasePackage CurrentPackage { get; set; }

    public void Init(string imageURL, UILogic ui, LocalMail localMail)
    {
        CurrentMail = localMail;
        ImageURL = imageURL;
        UI = ui;
        CurrentPackage = PlatformConstants.PurchaseManager.GetPackageByName(CurrentMail.PackageName);

        StatsManager.Instance.LogEvent("offerDialogView", new Dictionary<string, object>
        {
            { "offerName", MailboxManager.Instance.LocalMailBoxSettings.LocalOfferStat }
        });
    }

    private void Update()
    {
        if(TimeLeft != null && CurrentMail != null && !string.IsNullOrEmpty(CurrentMail.EndTimestamp))
        {
            // The current UTC time goes through Util.ToPST, and the parsed end timestamp is
            // compared against that.
            DateTime nowTime = Util.ToPST(DateTime.UtcNow);
            DateTime endTime = DateTime.Parse(CurrentMail.EndTimestamp);

            TimeSpan timeLeft = endTime - nowTime;

            // Once the end time passes, the dialog closes; until then the remaining time is shown.
            if(timeLeft.TotalSeconds <= 0)
            {
                Close();
            }
            else
            {
                TimeLeft.text = "Expires: " + Util.ConvertTimeToString(timeLeft);
            }
        }
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

    private void ActionButton_OnClick()
    {
        Close();

        PurchasePackage();
    }

    private void PurchasePackage()
    {
        // A mail with both an amount override and a multiplier is rejected and no purchase starts.
        if(CurrentMail.PackageAmountOverride > 0 && CurrentMail.PackageMultiplier > 1)
        {
            Debug.LogError("Bad mail offer config: You cannot have both PackageAmountOverride and PackageMultiplier specified.");
            return;
        }

        var moduleList = new List<IPackageModule>();
        float amount = CurrentMail.GetCreditGrantAmount();
        // The package contents become a single Credits module worth the mail's grant, passed as
        // both amount arguments.
        moduleList.Add(new CurrencyModule("Credits", amount, amount, false));

        CurrentPackage.OverridePackageModuleList(new PackageModuleList(moduleList));

        Assets.Payments.PurchaseExecutor attemptPurchase = UI.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
        // The mail is claimed only when the purchase succeeds; a failed or cancelled purchase
        // leaves it unclaimed.
        attemptPurchase.OnSuccess += () => { MailboxManager.Instance.ClaimMail(CurrentMail); };
        attemptPurchase.Init(CurrentPackage, "SpecialOffer", MailboxManager.Instance.LocalMailBoxSettings.LocalOfferStat);
        UI.DialogManager.Queue(attemptPurchase);
    }

    public override void Open()
    {
        base.Open();

        StartCoroutine(Util.LoadRemoteAsset(BGImage, ImageURL, 1.0f, 1.0f, 2, 0f));

        SlotsAudioManager.Instance.Play(Resources.Load("Audio/RewardAppear") as AudioClip, 1f, 0f, -1f);

        Sequence sequence = new Sequence();

        sequence.AppendInterval(0.5f);

        sequence.AppendCallback(() =>
        {
            if (PriceTextMesh != null)
            {
                // Price holds cents; for example 499 gives "Collect for $4.99".
                PriceTextMesh.text = "Collect for $" + string.Format("{0:0.00}", (CurrentPackage.Price/100f));
            }
        });

        // Counts Credits from its current value up to the grant over one second. The button
        // handlers are attached only when this finishes, so clicks during the roll-up do nothing.
        sequence.Append(HOTween.To(this, ROLLUP_TIME_SEC, new TweenParms().Prop("Credits", new PlugDouble(CurrentMail.GetCreditGrantAmount())).Ease(EaseType.Linear).OnComplete(() => {
            if (CloseButton != null)
            {
                CloseButton.OnClick += CloseButton_OnClick;
            }
            if (ActionButton != null)
            {
                ActionButton.OnClick += ActionButton_OnClick;
            }
        })));

        sequence.Play();
    }

    public override void Close()
    {
        // Removing a handler that was never added does nothing, so closing before the roll-up ends
        // is fine.
        ActionButton.OnClick -= ActionButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;

        base.Close();
    }

    public double Credits
    {
        get { return CreditsRollup; }
        // Every tween step passes through here and redraws the credit text with no decimals.
        set
        {
            CreditsRollup = value;

            if (CreditsTextMesh != null)
            {
                CreditsTextMesh.text = Util.CreditFormat(CreditsRollup, false, false, Util.DecimalFormat.NoDecimals, false);
                CreditsTextMesh.Commit();
            }
        }
    }
}
