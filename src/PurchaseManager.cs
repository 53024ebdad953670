/*
 * Coordinates purchases: it keeps per-page display configurations, remembers the last purchased
 * and cancelled packages, runs the purchase-protection spin counter, and starts purchases on the
 * PaymentPlatform it creates. Purchase logs the attempt, builds a PurchaseAttempt and hands it to
 * the platform, which later calls TriggerComplete or TriggerError to set its State.
 * TriggerComplete applies coupon bonus credits, grants the package or defers credits to a sale
 * wheel, and may start purchase protection. PurchaseProtectionData holds the limits and counters
 * these methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.SlotMachineLogic;
using UnityEngine;

public class PurchaseManager
{
    /// <summary>
    /// Filled through AddPageDisplaySet and replaced by ResetPageDisplaySet; lookups for unknown
    /// page names log an error and return an empty list.
    /// </summary>
    private Dictionary<string, PackageDisplaySet> m_pageConfigs;

    public PurchaseProtectionData PurchaseProtection;

    private static readonly string LAST_PURCHASED_PACKAGE_KEY = "LastPurchasedPackage";
    private PurchasePackage m_lastPurchasedPackage;
    public double LastPurchasedPackageCredits;

    public PurchaseManager()
    {
        m_pageConfigs = new Dictionary<string, PackageDisplaySet>();

        PurchaseProtection = new PurchaseProtectionData();

        PaymentPlatform = new global::Assets.Payments.GooglePaymentPlatform();
    }

    public global::Assets.Payments.PaymentPlatform PaymentPlatform { get; private set; }

    /// <summary>
    /// Loaded lazily from the user's stored name on first read; stored names containing auto_ in
    /// any case are not rebuilt. The setter ignores packages whose name contains auto_ or
    /// scratcher, keeping the previous value in memory and in storage.
    /// </summary>
    public PurchasePackage LastPurchasedPackage
    {
        get
        {
            if (m_lastPurchasedPackage == null && UserManager.Instance.User.HasString(LAST_PURCHASED_PACKAGE_KEY) && 
                !UserManager.Instance.User.GetString(LAST_PURCHASED_PACKAGE_KEY).ToLower().Contains("auto_"))
            {
                m_lastPurchasedPackage = PurchasePackageFactory.BuildPackage(UserManager.Instance.User.GetString(LAST_PURCHASED_PACKAGE_KEY));
            }

            return m_lastPurchasedPackage;
        }

        set
        {
            if (!value.Name.ToLower().Contains("auto_") && !value.Name.ToLower().Contains("scratcher"))
            {
                m_lastPurchasedPackage = value;
                UserManager.Instance.User.SetString(LAST_PURCHASED_PACKAGE_KEY, value.Name);
            }
        }
    }

    public PurchasePackage LastCancelledPackage { get; set; }

    /// <summary>
    /// Resets the spin count so a new protection window starts from zero.
    /// </summary>
    public void StartPurchaseProtection()
    {
        PurchaseProtection.PurchaseProtectionActive = true;
        PurchaseProtection.PurchaseProtectedSpins = 0;
    }

    public void EndPurchaseProtection()
    {
        PurchaseProtection.PurchaseProtectionActive = false;

        StatsManager.Instance.LogEvent(
            "PurchaseProtectionEnd",
            new Dictionary<string, object>
            {
                { "Spins", PurchaseProtection.PurchaseProtectedSpins }
            });
    }

    /// <summary>
    /// Spins count only while protection is active with a positive amount. Example with max 10: the
    /// eleventh counted spin passes the max and ends protection, logging Spins = 11.
    /// </summary>
    public void PurchaseProtectedSpin()
    {
        if (PurchaseProtection.PurchaseProtectionActive && PurchaseProtection.PurchaseProtectionAmount > 0)
        {
            PurchaseProtection.PurchaseProtectedSpins++;

            if (PurchaseProtection.PurchaseProtectedSpins > PurchaseProtection.PurchaseProtectionMaxSpins)
            {
                EndPurchaseProtection();
            }
        }
    }

    /// <summary>
    /// Example: with min 3 and max 10, counts 3 through 10 qualify, as long as credits are below
    /// the bank cap and the user's grant count is below the grant cap.
    /// </summary>
    public bool IsPurchaseProtected()
    {
        // Purchase Protection must be active, we must have spun enough spins, but not spun more than the max number of spins.
        return PurchaseProtection.PurchaseProtectionActive &&
               PurchaseProtection.PurchaseProtectedSpins >= PurchaseProtection.PurchaseProtectionMinSpins &&
               PurchaseProtection.PurchaseProtectedSpins <= PurchaseProtection.PurchaseProtectionMaxSpins &&
               UserManager.Instance.User.Credits < PurchaseProtection.PurchaseProtectionMaxBank &&
               UserManager.Instance.User.GetResource("PurchaseProtectionGrants").Count < PurchaseProtection.PurchaseProtectionMaxGrants;
    }

    /// <summary>
    /// Granting uses up the protection: it ends the window, raises the per-user grant counter that
    /// IsPurchaseProtected caps, and queues the dialog.
    /// </summary>
    public void ShowPurchaseProtection(DialogManager dialogmanager)
    {
        if (IsPurchaseProtected())
        {
            EndPurchaseProtection();

            UserManager.Instance.User.GetResource("PurchaseProtectionGrants").Count += 1;

            PurchaseProtectionDialog dialog = dialogmanager.CreateDialog<PurchaseProtectionDialog>("PurchaseProtectionDialog", "DialogPrefabs/");
            dialog.Init();
            dialogmanager.Queue(dialog);
        }
    }

    public void DoGameStartActions()
    {
        PaymentPlatform.DoGameStartActions();
    }

    /// <summary>
    /// Takes the first data object with that platform ID, so when several packages share one only
    /// the first is found; an unknown ID returns null.
    /// </summary>
    public PurchasePackage GetPackageByPlatformId(string platformId)
    {
        PurchasePackageDataObject dataObject = PurchaseUtils.PackageDataObjects.Values.FirstOrDefault(p => p.PlatformId == platformId);
        return dataObject == null ? null : GetPackageByName(dataObject.Name);
    }

    public PurchasePackage GetPackageByName(string packageName)
    {
        return PurchasePackageFactory.BuildPackage(packageName);
    }

    public List<PurchasePackage> GetPackagesForPage(string pageName)
    {
        return GetPackagesForPage(pageName, -1);
    }

    /// <summary>
    /// expected is passed through to GetValidPackages, and the one-argument overload passes -1; the
    /// last purchased package name, or an empty string, goes with it.
    /// </summary>
    public List<PurchasePackage> GetPackagesForPage(string pageName, int expected)
    {
        if (!m_pageConfigs.ContainsKey(pageName))
        {
            Debug.LogError("Could not find page in page config!");
            return new List<PurchasePackage>();
        }

        List<DisplayPackage> packages = m_pageConfigs[pageName].GetValidPackages(expected, LastPurchasedPackage != null ? LastPurchasedPackage.Name : String.Empty);
        return packages.Select(p => PurchasePackageFactory.BuildPackage(p.PackageName)).ToList();
    }

    public List<DisplayPackage> GetDisplayPackagesForPage(string pageName, int expected)
    {
        if (!m_pageConfigs.ContainsKey(pageName))
        {
            Debug.LogError("Could not find page in page config!");
            return new List<DisplayPackage>();
        }

        List<DisplayPackage> packages = m_pageConfigs[pageName].GetValidPackages(expected, LastPurchasedPackage != null ? LastPurchasedPackage.Name : String.Empty);
        return packages;
    }

    public void InitPackages()
    {
        // Duplicate platform IDs are collapsed so each is registered once.
        PaymentPlatform.InitPackages(PurchaseUtils.PackageDataObjects.Values
                                                  .GroupBy(p => p.PlatformId)
                                                  .Select(grp => grp.First().PlatformId)
                                                  .ToArray());
    }

    /// <summary>
    /// Sends the same list as InitPackages; called from the platform's retry coroutine and from
    /// Purchase when the platform has not initialised.
    /// </summary>
    public void RetryInitPackages()
    {
        PaymentPlatform.InitPackages(PurchaseUtils.PackageDataObjects.Values
                                                  .GroupBy(p => p.PlatformId)
                                                  .Select(grp => grp.First().PlatformId)
                                                  .ToArray());
    }

    /// <summary>
    /// The coupon count is a percentage: 1000 credits with a coupon of 20 give 1000 + 1000 * 20 /
    /// 100 = 1200; a count of 0 or less leaves the credits unchanged.
    /// </summary>
    public double GetCreditsAfterAppliedCoupon(double totalCredits)
    {
        double couponValue = UserManager.Instance.User.GetResource("mailCoupon").Count;
        if (couponValue > 0)
        {
            totalCredits += (totalCredits * couponValue / 100.0);     //this gets applied only to the Credits inside the package
        }
        return totalCredits;
    }

    public PurchaseAttempt Purchase(PurchasePackage package, string source, string detail = "")
    {
        double credits = package.GetGrantValue("Credits");
        double creditsWithCoupon = GetCreditsAfterAppliedCoupon(credits);

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > (int)ExperimentUtils.ExperimentValue.Disabled)
        {
            string machine = "lobby";
            if (UserManager.Instance.LastMachineSpunInSession != null)
            {
                machine = UserManager.Instance.LastMachineSpunInSession;
            }

            PivStatManager.Instance.LogEvent("gameplay", "purchase_attempted", new Dictionary<string, object>
            {
                { "domain", source },
                { "kingdom", package.PlatformId },
                { "phylum", machine },
                { "value1", credits },
                { "value2", package.Price },
                { "value5", UserManager.Instance.User.Credits }
            });
        }

        StatsManager.Instance.LogEvent(
            "buyPageClickPackage",
            new Dictionary<string, object>
            {
                { "source", source },
                { "detail", detail },
                { "packageID", package.PlatformId },
                { "credits", credits },
                { "price", package.Price.ToString() },
                { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() }
            },
            false,
            0L,
            true,
            0d);

        // State is left at its default, Processing, the first enum member, which is what
        // PurchaseExecutor polls on.
        PurchaseAttempt at = new PurchaseAttempt
                             {
                                 Package = package,
                                 Source = source,
                                 Detail = detail
                             };

        // The purchase still goes ahead after the re-init request; the retry only registers the
        // packages again.
        if (!PaymentPlatform.DidInit)
        {
            Debug.Log("Packages not initialized! Reinitializing.");
            RetryInitPackages();
        }

        PaymentPlatform.Purchase(at);

        return at;
    }

    public void ResetPageDisplaySet()
    {
        m_pageConfigs = new Dictionary<string, PackageDisplaySet>();
    }

    public void AddPageDisplaySet(string pageName, PackageDisplaySet packageDisplaySet)
    {
        m_pageConfigs[pageName] = packageDisplaySet;
    }

    public void ToggleBadReceipt()
    {
        PaymentPlatform.forceBadReceiptDebugFlag = !PaymentPlatform.forceBadReceiptDebugFlag;
    }

}

public class PurchaseAttempt
{
    /// <summary>
    /// Messages are compared lower-cased; a match is logged as ordinary output, and every other
    /// failure message as an error.
    /// </summary>
    private static List<string> PURCHASE_ERROR_BLACKLIST = new List<string>()
                                                           {
                                                               "Cannot connect to iTunes Store".ToLowerInvariant(),
                                                               "Imposible conectarse a iTunes Store".ToLowerInvariant(), 
                                                               "Connexion à l’iTunes Store impossible".ToLowerInvariant(), 
                                                               "無法連接 iTunes Store".ToLowerInvariant(), 
                                                               "User canceled. (response: -1005:User cancelled)".ToLowerInvariant(),
                                                               "Null data in IAB result (response: -1002:Bad response received)".ToLowerInvariant(),
                                                               "products have not yet been received. Did you call requestProductData and wait for a return event?".ToLowerInvariant(),
                                                           };

    public PurchaseAttempt()
    {

    }

    public PurchasePackage Package { get; set; }
    public PurchaseState State { get; set; }
    public string Source { get; set; }
    public string Detail { get; set; }
    public string ErrorMessage { get; private set; }

    /// <summary>
    /// Called when the platform reports success. Example: 1000 package credits with a coupon of 20
    /// add 200 credits straight to the balance, before the package grants its own 1000.
    /// </summary>
    public void TriggerComplete()
    {
        double credits = Package.GetGrantValue("Credits");
        PlatformConstants.PurchaseManager.LastPurchasedPackage = Package;
        PlatformConstants.PurchaseManager.LastPurchasedPackageCredits = credits;
        double creditsWithCoupon = PlatformConstants.PurchaseManager.GetCreditsAfterAppliedCoupon(credits);
        double difference = creditsWithCoupon - credits;

        if (difference > 0)     //we need to add the difference
        {
            UserManager.Instance.User.Credits += difference;

            StatsManager.Instance.LogEvent(
                "CouponPurchaseCredits",
                new Dictionary<string, object>
                {
                    {"Additional Credits", difference}
                });
        }

        // Must agree with ShowSuccess: when the package applies a sale and the grant is delayed,
        // every resource except Credits is granted here and saved, and the credits come from the
        // spinning wheel.
        bool delayGrant = SaleManager.Instance.DelayPurchaseGrant();

        if (!Package.AppliesSale() || !delayGrant)
        {
            Package.Grant();
        }
        else
        {
            List<Engine.Resource> resources = Package.CalculateAllResourcesGranted();

            //why does this loop only update everything but credits? because we update credits when we click on the spinning wheel
            foreach (Engine.Resource resource in resources)
            {
                if(resource.Name != "Credits")
                {
                    UserManager.Instance.User.UpdateResource(resource);
                }
            }

            UserManager.Instance.Save(true);
        }

        Package.LogSuccess(Source, Detail);
        // Setting Complete ends the polling loop in PurchaseExecutor.TryPurchase.
        State = PurchaseState.Complete;

        if (UserManager.Instance.GetExperiment("Purchase_Protection") > (int)ExperimentUtils.ExperimentValue.Disabled)
        {
            PlatformConstants.PurchaseManager.StartPurchaseProtection();
        }
    }

    /// <summary>
    /// Records the package as last cancelled and logs the failure before State becomes Error, which
    /// ends the executor's polling.
    /// </summary>
    public void TriggerError(string message)
    {
        PlatformConstants.PurchaseManager.LastCancelledPackage = Package;
        Package.LogFailure(Source, Detail, message);
        ErrorMessage = message;
        string msg = "Purchase Attempt Failed: " + message;
        if (PURCHASE_ERROR_BLACKLIST.Contains(message.ToLowerInvariant()))
        {
            Debug.Log(msg);
        }
        else
        {
            Debug.LogError(msg);
        }
        State = PurchaseState.Error;
    }

    /// <summary>
    /// Processing must stay the first member, since a new attempt relies on the default value.
    /// </summary>
    public enum PurchaseState
    {
        Processing,
        Error,
        Complete
    }
}

/// <summary>
/// The limits are read by IsPurchaseProtected, while PurchaseProtectedSpins and
/// PurchaseProtectionActive are changed by the manager as spins and purchases happen.
/// </summary>
public class PurchaseProtectionData
{
    public double PurchaseProtectionAmount;
    public bool PurchaseProtectionActive;
    public int PurchaseProtectedSpins;
    public int PurchaseProtectionMaxGrants;
    public int PurchaseProtectionMinSpins;
    public int PurchaseProtectionMaxSpins;
    public double PurchaseProtectionMaxBank;
}
