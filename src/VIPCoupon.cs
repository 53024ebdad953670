using UnityEngine;

using Holoville.HOTween;
using Engine;

/// <summary>
/// Shows a mail's coupon percentage and optional remote icon on a VIP purchase dialog.
/// </summary>
public class VIPCoupon : MonoBehaviour
{
    public GameObject CouponContainer; //Top-level parent component with your VIPCoupon component.
    public tk2dTextMesh CouponText; // The text mesh displaying the coupon amount.
    public tk2dSprite CouponSprite; //The background sprite to your coupon object.
    public tk2dSprite IconSprite; //The icon above your coupon.

    void Awake()
    {
        //If we're using the VIPCoupon feature, verify the GUI features are linked.
        if (CouponContainer != null)
        {
            // Hidden until Init finds a coupon; with missing links it stays hidden and an error is
            // logged.
            CouponContainer.SetActive(false);
            if (CouponText == null || CouponSprite == null || IconSprite == null)
            {
                Debug.LogError("VIPCoupon feature not linked properly in the active VIPPurchaseDialog prefab.  Disabling feature GUI.");
                return;
            }
        }
    }

    public void Init(Mail mail)
    {
        // Zero or less keeps the coupon hidden; 15 shows "+15%". CouponContainer and CouponText
        // must be set when a coupon exists.
        if (mail.Coupon > 0)
        {
            CouponContainer.SetActive(true);
            CouponText.text = "+" + mail.Coupon + "%";
        }

        if (!string.IsNullOrEmpty(mail.CustomIconLink))
        {
            // StartCoroutine needs this GameObject active; the icon arrives later, after the
            // remote load.
            StartCoroutine(Util.LoadRemoteAsset(IconSprite, mail.CustomIconLink));
        }
    }
}
