/*
 * Shows the post-purchase celebration with a count-up of what was granted. SetData chooses between
 * a credits view and a resource view named by ResourceConfig, then UpdateCredits and UpdateVIP
 * start HOTween tweens. Each tween drives the Credits or VIP property from its current value
 * toward a running target, and each property setter rewrites its label as the value changes. Start
 * zeroes both labels and makes the close button only deactivate the object. Targets only ever
 * grow, so a reused instance counts up from the total it showed before.
 */
using UnityEngine;

public class PurchaseCelebrationDialog : MonoBehaviour
{
    public tk2dUIItem CloseButton;

    public tk2dTextMesh CreditsText;
    public tk2dTextMesh VIPText;

    public tk2dTextMesh ResourceNameText;

    public tk2dSprite CreditsIcon;
    public tk2dSprite ResourceIcon;

	public GameObject DooberSpray;

    /// <summary>
    /// At most one credit tween is kept: UpdateCredits kills the previous one before starting the
    /// next.
    /// </summary>
    private Holoville.HOTween.Tweener CreditTween;
    /// <summary>
    /// Running total the credit tween heads toward. It is added to and never reset here.
    /// </summary>
    private double targetCredits;
    private double credits;

    private Holoville.HOTween.Tweener VIPTween;
    private double vipCredits;
    private double vip;

    private void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += () =>
                {
                    gameObject.SetActive(false);
                };
        }

        CreditsText.text = string.Format("+{0:n0}", 0);
        VIPText.text = string.Format("+{0:n0} VIP", 0);
    }

    public void SetData(PurchasePackage package)
    {
        // The credit amount comes from the purchase manager's last purchased package, not from the
        // package argument, with the coupon applied.
        double creditAmount = PlatformConstants.PurchaseManager.GetCreditsAfterAppliedCoupon(PlatformConstants.PurchaseManager.LastPurchasedPackageCredits);
        if (creditAmount > 0)
        {
            UpdateCredits(creditAmount);

            if (CreditsIcon != null)
            {
                CreditsIcon.gameObject.SetActive(true);
            }

            if (ResourceIcon != null)
            {
                ResourceIcon.gameObject.SetActive(false);
            }

			if(DooberSpray != null)
			{
				DooberSpray.SetActive(true);
			}
        }
        else
        {
            // Resource path: the label reads the config's resource name in upper case followed by
            // "ADDED:". If the config is missing, the labels and icons stay as they were and
            // nothing counts up, but the spray is still hidden.
            ResourceConfig config = PlatformConstants.GetConfig<ResourceConfig>();

            if (config != null)
            {
                if (ResourceNameText != null)
                {
                    ResourceNameText.text = config.ResourceName.ToUpper() + " ADDED:";
                }

                UpdateCredits(PlatformConstants.PurchaseManager.GetCreditsAfterAppliedCoupon(package.GetGrantValue(config.ResourceName)));

                if (CreditsIcon != null)
                {
                    CreditsIcon.gameObject.SetActive(false);
                }

                if (ResourceIcon != null)
                {
                    ResourceIcon.gameObject.SetActive(true);
                }
            }

			if(DooberSpray != null)
			{
				DooberSpray.SetActive(false);
			}
        }

        // The VIP label is hidden when the package grants no "VIPPoints". Otherwise it counts up
        // to the grant.
        if ( package.GetGrantValue("VIPPoints") > 0)
        {
            UpdateVIP(package.GetGrantValue("VIPPoints"));
        }
        else
        {
            VIPText.gameObject.SetActive(false);
        }
    }

    public void UpdateCredits(double amount)
    {
        // The amounts add up. Calls of 100 and then 50 send the tween to 150, starting from
        // whatever Credits shows at that moment.
        targetCredits += amount;

        if (CreditTween != null)
        {
            CreditTween.Kill();
            CreditTween = null;
        }

        // HOTween finds the property by the string "Credits" and animates it over 2.3 seconds.
        // Renaming the property would stop the label from updating.
        CreditTween = Holoville.HOTween.HOTween.To(this, 2.3f, new Holoville.HOTween.TweenParms()
            .Prop("Credits", new Holoville.HOTween.Plugins.Core.PlugDouble(targetCredits)));
    }

    public double Credits
    {
        get { return credits; }
        set
        {
            credits = value;
            // "n0" rounds to a whole number with group separators, so 1234.6 shows as "+1,235" in
            // a culture that uses commas.
            CreditsText.text = string.Format("+{0:n0}", credits);
        }
    }

    public void UpdateVIP(double amount)
    {
        vipCredits += amount;

        if (VIPTween != null)
        {
            VIPTween.Kill();
            VIPTween = null;
        }

        VIPTween = Holoville.HOTween.HOTween.To(this, 2.3f, new Holoville.HOTween.TweenParms()
            .Prop("VIP", new Holoville.HOTween.Plugins.Core.PlugDouble(vipCredits)));
    }

    public double VIP
    {
        get { return vip; }
        set
        {
            vip = value;
            VIPText.text = string.Format("+{0:n0} VIP", vip);
        }
    }
}
