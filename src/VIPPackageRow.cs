/*
 * Fills one row of a VIP purchase list from a PurchasePackage: the credit amount, the price split
 * into dollars and cents, VIP points, a struck-out original price during a sale, and an estimated
 * value badge. Credit amounts animate through HOTween tweens that drive the public Credits
 * property by name, and its setter rewrites CreditText on every step. Start wires the buy button
 * so clicks forward the populated package to OnBuyClick. SafeStart runs once, whether Start or
 * Populate calls it first, so Populate can run before Unity calls Start.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class VIPPackageRow : MonoBehaviour
{
    public tk2dTextMesh CreditText;
    public tk2dTextMesh VIPPointText;

    public tk2dTextMesh ButtonDollarText;
    public tk2dTextMesh ButtonCentsText;

    public tk2dUIItem BuyButton;

    public tk2dSprite IconSprite;
    public tk2dSprite Badge;
    public tk2dSprite Coins;

    public bool ShowVIPText = true;

    public Transform NoBonusCreditPosition;
    public Transform NoBonusVIPPointPosition;

    public tk2dTextMesh CrossedOffText;
    public GameObject SaleSprite;
    public GameObject TagSprite;

    public GameObject ExtraInfoRoot;

    public tk2dTextMesh SaveText;
    public tk2dTextMesh ValueText;

    /// <summary>
    /// Duration in seconds of every credit rollup tween started here.
    /// </summary>
    protected const float TransitionTimeSec = 2f;
    Tweener CreditTween;

    /// <summary>
    /// Called with the package stored by the last Populate call.
    /// </summary>
    public System.Action<PurchasePackage> OnBuyClick { get; set; }
    protected PurchasePackage Package { get; set; }

    protected Vector3 StartingCreditPosition { get; set; }
    protected Vector3 StartingVIPPointPosition { get; set; }
    /// <summary>
    /// Set by the first SafeStart call so later calls return at once.
    /// </summary>
    protected bool Started { get; set; }

    /// <summary>
    /// Backing field for Credits; tween setup writes it directly to set the rollup's start value
    /// without redrawing the text.
    /// </summary>
    protected double credits;

    void Start()
    {
        if (BuyButton != null)
        {
            BuyButton.OnClick += BuyButton_OnClick;
        }

        SafeStart();
    }

    /// <summary>
    /// Records the local positions of the credit and VIP point texts at the first call only.
    /// </summary>
    protected void SafeStart()
    {
        if (Started)
            return;

        Started = true;

        if (CreditText != null)
        {
            StartingCreditPosition = CreditText.transform.localPosition;
        }

        if (VIPPointText != null)
        {
            StartingVIPPointPosition = VIPPointText.transform.localPosition;
        }
    }

    void BuyButton_OnClick()
    {
        // Clicks before Populate has stored a package do nothing.
        if (Package == null)
            return;

        if (OnBuyClick != null)
        {
            OnBuyClick(Package);
        }
    }

    /// <summary>
    /// Example: amount 1000 and coupon 10 give 1100; the text shows 1000, then rolls to 1100 over
    /// two seconds after delayRollup seconds. A coupon of zero or less leaves the target equal to
    /// amount, so the tween ends where it starts.
    /// </summary>
    public void UpdateCredits(double amount, double couponInPercent = 0, float delayRollup = 1)
    {
        double modifiedAmount = amount;

        // add in coupons
        if (couponInPercent > 0)
        {
            modifiedAmount += modifiedAmount * couponInPercent / 100;
        }

        Credits = amount;
        // HOTween finds the property by the string "Credits", so renaming the property breaks
        // every rollup.
        HOTween.To(this, TransitionTimeSec, new TweenParms().Prop("Credits", new PlugDouble(modifiedAmount)).Delay(delayRollup));
    }

    public void Populate(PurchasePackage package, VIPConfig config, float smallestCreditsPerDollar, bool saleActive)
    {
        SafeStart();
        Package = package;
        // Credits is the full grant and Base_Credits the amount before any bonus; the row shows
        // the base first and may roll up to the full grant.
        double numCredits = package.GetGrantValue("Credits");
        float baseCredits = (float)package.GetGrantValue("Base_Credits");

        if (CreditText != null)
        {
            CreditText.text = string.Format("{0:n0}", baseCredits);

            if (saleActive)
            {
                // With the experiment on, a sale rolls from base to full after one second;
                // otherwise the full amount is shown at once.
                if (UserManager.Instance.GetExperiment("AddsToVIP") > 0)
                {
                    credits = baseCredits;
                    HOTween.To(this, TransitionTimeSec, new TweenParms().Prop("Credits", new PlugDouble(numCredits)).Delay(1));
                }
                else
                {
                    CreditText.text = string.Format("{0:n0}", numCredits);
                }
            }
            else if (numCredits > baseCredits)
            {
                credits = baseCredits;
                HOTween.To(this, TransitionTimeSec, new TweenParms().Prop("Credits", new PlugDouble(numCredits)).Delay(1));
            }
        }

        if (BuyButton != null)
        {
            // Price is held in cents. Example: 1999 gives 19.99, shown as "$19" and ".99";
            // truncation rather than formatting keeps the two parts, so 500 shows ".00" for cents.
            decimal price = (decimal)package.Price / 100;
            ButtonDollarText.text = "$" + decimal.Truncate(price);

            if (ButtonCentsText != null)
            {
                ButtonCentsText.text = "." + decimal.Truncate((price - decimal.Truncate(price)) * 100).ToString("00");
            }
            else
            {
                // With no separate cents text the cents are appended, e.g. 1999 gives "$19.99".
                ButtonDollarText.text += "." + decimal.Truncate((price - decimal.Truncate(price)) * 100).ToString("00");
            }
        }

        if (VIPPointText != null)
        {
            VIPPointText.gameObject.SetActive(true);
            VIPPointText.text = string.Format("+{0:n0}", package.GetGrantValue("VIPPoints"));

            if (ShowVIPText)
            {
                VIPPointText.text += " VIP";
            }
        }

        if (SaleSprite != null && CrossedOffText != null)
        {
            // The original price is struck out only when it differs from the price during a sale;
            // the tag sprite shows in the opposite case.
            if (package.OriginalPrice != package.Price && saleActive)
            {
                CrossedOffText.text = PurchaseUtils.SimplePriceFormat(package.OriginalPrice, true);
                SaleSprite.gameObject.SetActive(true);
                
                if (TagSprite!=null)
                {
                    TagSprite.gameObject.SetActive(false);
                }
            }				
            else
            {
                SaleSprite.gameObject.SetActive(false);
                
                if (TagSprite != null)
                {
                    TagSprite.gameObject.SetActive(true);
                }
            }
        }
    
        // Base credits per dollar, e.g. 1000 base credits at 999 cents gives about 1001.
        float creditsPerDolllar = baseCredits / (package.Price / 100.0f);

        if (ExtraInfoRoot != null && smallestCreditsPerDollar > 0 && creditsPerDolllar != smallestCreditsPerDollar && SaleManager.Instance.ActiveSale == null)
        {
            // Worked example: smallest rate 100, base 5000, price 3999 gives a value of 50
            // (floored to a multiple of five), a saving of 50 minus 39.99 rounded to 10, and 20
            // percent, so the row shows "$50" and the extra info.
            float packageCreditAmount = Estimate(baseCredits / smallestCreditsPerDollar);
            float deltaDollarValue = Estimate(packageCreditAmount - package.Price / 100.0f);
            float deltaPercent = Mathf.Round((deltaDollarValue / packageCreditAmount) * 100);

            if (deltaPercent > 0 && deltaDollarValue > 0)
            {
                ExtraInfoRoot.SetActive(true);
            }

            // The value text and its parent are shown whenever this block runs, even when the
            // saving test above fails.
            ValueText.transform.parent.gameObject.SetActive(true);
            ValueText.text = string.Format("${0:n0}", packageCreditAmount);
            ValueText.Commit();
        }
    }

    /// <summary>
    /// Above 20 the value floors to a multiple of five (47.3 gives 45); at 20 or below it rounds to
    /// a whole number (12.6 gives 13).
    /// </summary>
    protected float Estimate(float val)
    {
        if (val > 20.0f)
        { // Floor
            return Mathf.Floor(val / 5.0f) * 5.0f;
        }
        else
        { // Round
            return Mathf.Round(val);
        }
    }

    /// <summary>
    /// Tween target: each step reformats the current value with thousands separators and no
    /// decimals.
    /// </summary>
    public double Credits
    {
        get
        {
            return credits;
        }
        set
        {
            credits = value;
            CreditText.text = string.Format("{0:n0}", credits);
        }
    }

}
