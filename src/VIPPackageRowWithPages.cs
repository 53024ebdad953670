/*
 * Extends the package row with pages: the main page shows credits, and other pages show the
 * resource named by ResourceConfig, falling back to credits when that config is missing. It reads
 * the grant and its "Base_" counterpart for the chosen name, swaps the credit icon for a resource
 * sprite off the main page, and keeps the last rollup tween so the next Populate can finish it
 * before writing new values. Apart from that it fills the row as the base class does, with a
 * 0.9-second rollup delay and no tag sprite handling.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class VIPPackageRowWithPages : VIPPackageRow
{
    public tk2dSprite ResourceSprite;
    public tk2dSlicedSprite Border;

    /// <summary>
    /// The latest rollup, kept so a later Populate can complete it first.
    /// </summary>
    Tweener ResourceTween;

    /// <summary>
    /// Overload of the base Populate; isMainPage picks between credits and the configured resource.
    /// </summary>
    public void Populate(PurchasePackage package, VIPConfig config, float smallestCreditsPerDollar, bool saleActive, bool isMainPage)
    {
        SafeStart();
        Package = package;

        string resource = "Credits";
        if(!isMainPage)
        {
            var resourceData = PlatformConstants.GetConfig<ResourceConfig>();
            if(resourceData != null)
                resource = resourceData.ResourceName;
        }

        // If we have a tween then stop it and coomplete with the last data for the SPA page
        if (ResourceTween != null)
            ResourceTween.Complete();

        // For a resource name R this reads grants R and Base_R.
        double numCredits = package.GetGrantValue(resource);
        float baseCredits = (float)package.GetGrantValue("Base_" + resource);

        // Icons
        if(IconSprite != null)
            IconSprite.gameObject.SetActive(isMainPage);

        // Exactly one of the two icons is active: IconSprite on the main page, ResourceSprite on
        // other pages.
        if(ResourceSprite != null)
            ResourceSprite.gameObject.SetActive(!isMainPage);

        // Credits or VC
        if (CreditText != null)
        {
            CreditText.text = string.Format("{0:n0}", baseCredits);

            if (saleActive)
            {
                if (UserManager.Instance.GetExperiment("AddsToVIP") > 0)
                {
                    credits = baseCredits;
                    // Stored so a repopulate, such as a page switch, can complete it before
                    // reusing the row.
                    ResourceTween = HOTween.To(this, TransitionTimeSec, new TweenParms().Prop("Credits", new PlugDouble(numCredits)).Delay(.9f));
                }
                else
                {
                    CreditText.text = string.Format("{0:n0}", numCredits);
                }
            }
            else if (numCredits > baseCredits)
            {
                credits = baseCredits;
                ResourceTween = HOTween.To(this, TransitionTimeSec, new TweenParms().Prop("Credits", new PlugDouble(numCredits)).Delay(.9f));
            }
        }

        if (BuyButton != null)
        {
            decimal price = (decimal)package.Price / 100;
            ButtonDollarText.text = "$" + decimal.Truncate(price);
            // Cents always go to the separate cents text here; there is no fallback that appends
            // them to the dollar text.
            ButtonCentsText.text = "." + decimal.Truncate((price - decimal.Truncate(price)) * 100).ToString("00");
        }

        if (VIPPointText != null)
        {
            VIPPointText.text = string.Format("+{0:n0}", package.GetGrantValue("VIPPoints"));

            if (ShowVIPText)
            {
                VIPPointText.text += " VIP";
            }
        }

        if (SaleSprite != null && CrossedOffText != null)
        {
            if (package.OriginalPrice != package.Price && saleActive)
            {
                CrossedOffText.text = PurchaseUtils.SimplePriceFormat(package.OriginalPrice, true);
                SaleSprite.gameObject.SetActive(true);
            }				
            else
            {
                SaleSprite.gameObject.SetActive(false);
            }
        }
    
        float creditsPerDolllar = baseCredits / (package.Price / 100.0f);

        // Same value estimate as the base class, computed from the chosen resource's base amount.
        if (ExtraInfoRoot != null && smallestCreditsPerDollar > 0 && creditsPerDolllar != smallestCreditsPerDollar && SaleManager.Instance.ActiveSale == null)
        {
            float packageCreditAmount = Estimate(baseCredits / smallestCreditsPerDollar);
            float deltaDollarValue = Estimate(packageCreditAmount - package.Price / 100.0f);
            float deltaPercent = Mathf.Round((deltaDollarValue / packageCreditAmount) * 100);

            if (deltaPercent > 0 && deltaDollarValue > 0)
            {
                ExtraInfoRoot.SetActive(true);
            }

            ValueText.transform.parent.gameObject.SetActive(true);
            ValueText.text = string.Format("${0:n0}", packageCreditAmount);
            ValueText.Commit();
        }
    }

}
