/*
 * Base record for mailbox items. It holds plain data fields plus virtual hooks whose defaults do
 * nothing, for subclasses to override. Its shared checks cover expiry, package validity and the
 * credit grant amount. IsExpired parses EndTimestamp and compares it with the current time from
 * Util.ToPST.
 */
using System;


public abstract class Mail
{

	public enum MailType
    {
        Message = 0,
        FreeCredits = 1,
        OneTimePurchase = 2,
        UpgradeApp = 3,
        Coupon = 4,
        FreeSpins = 5
	}
    public enum OfferType
    {
        None = 0,
        LocalMailboxLimitedTimeOffers = 1
    }

    public string TalvirioId;
    public string ObjectId;
    public Mail.MailType Type;
    public Mail.OfferType Offer;
    public string Message;
    public string Title;
    public string CustomIconLink;
    public string FullImageLink;
    public double FreeCredits;
    public double Coupon;
    public string PackageName;
	public float PackageAmountOverride;
	public float PackageMultiplier;
	public string EndTimestamp;
    public double ResourceAmount;
    public string MachineList;
    public double BetAmount;
    public string StatsKey;
    public bool IsRemote = true;
	public bool IsUseBonusValue;

    #region Methods

    protected Mail()
    {
    }

    public virtual void Cleanup()
    {
    }

    public virtual void HandleDisableMail()
    {
    }

    public virtual void HandleClaimMail()
    {
    }

    public virtual void ResetDuration()
    {
    }

	public virtual bool IsExpired() {
		// A null or empty EndTimestamp means the mail never expires. DateTime.Parse throws a
		// FormatException on text it cannot read.
		if (EndTimestamp != null && EndTimestamp != string.Empty)
		{
			DateTime currentTime = Util.ToPST(DateTime.UtcNow);
			DateTime parsedTime = DateTime.Parse(EndTimestamp);
            if ((parsedTime - currentTime).TotalSeconds < 0)
                return true;
		}
		return false;
	}

    public bool IsPackageValid()
    {
        // Only OneTimePurchase mails need their package to exist; every other type counts as
        // valid.
        if (Type == MailType.OneTimePurchase && !PurchaseUtils.PackageDataObjects.ContainsKey(PackageName))
        {
            return false;
        }
        return true;
    }

	/// <summary>
	/// An override above zero wins. Otherwise a multiplier above 1 scales the package's credits,
	/// and otherwise the result is 0. Example: 1000 credits, multiplier 2 and a sale discount of
	/// 0.5 give 1000*2*1.5 = 3000. The package is looked up even when the override is used.
	/// </summary>
	public float GetCreditGrantAmount() {
		float grantAmount = 0;
		PurchasePackage targetPackage = PlatformConstants.PurchaseManager.GetPackageByName(PackageName);
		if (PackageAmountOverride > 0) {
			grantAmount = PackageAmountOverride;
		} else if (PackageMultiplier > 1){
			if (IsUseBonusValue && SaleManager.Instance.ActiveSale != null) {
				grantAmount = (float)targetPackage.GetGrantValue("Credits") * PackageMultiplier * (SaleManager.Instance.ActiveSale.PercentageDiscount + 1);
			} else {
				grantAmount = (float)targetPackage.GetGrantValue("Credits") * PackageMultiplier;
			}
		}
		return grantAmount;
	} 

	#endregion

}
