/*
 * Shows a special-offer popup that prices a purchase package and hands the actual purchase to a
 * separate purchase dialog. The static coroutine can download the offer's image first, then
 * creates the dialog from the offer's prefab, fills it through Initialize and queues it.
 * Initialize looks up the package by name, writes the discount, credits and old and new prices
 * into whichever text meshes are assigned, and wires the buttons. Buying queues a
 * PurchaseExecutor: a successful purchase hides this dialog, and closing the executor runs Close,
 * which stamps the offer's LastViewed time and raises OnClosed.
 */
using Assets.Payments;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using Engine.Config;


public class SpecialOfferDialog : DialogView
{
    /// <summary>
    /// Raised from Close before the base dialog closes, including when the close comes from the
    /// purchase executor.
    /// </summary>
    public event Action OnClosed;
    public Transform scaleRoot;
    public tk2dTextMesh PercentageDiscount;
	public tk2dTextMesh PercentageDiscountShadow;
    public tk2dUIItem CloseButton;
    public tk2dUIItem PurchaseButton;
    public tk2dTextMesh CreditAmount;
    public tk2dTextMesh WasDollarCost;
	public tk2dTextMesh WasCentCost;
    public tk2dTextMesh NowDollarCost;
	public tk2dTextMesh NowDollarCostShadow;
    public tk2dTextMesh NowCentCost;
	public tk2dTextMesh NowCentCostShadow;
    public tk2dSprite OfferImage;

    /// <summary>
    /// Set by Initialize. Close and the stat events read its Key, so Initialize must have run with
    /// a non-null offer before the dialog closes.
    /// </summary>
    private SpecialOffer CurrentOffer;
    /// <summary>
    /// Looked up from offer.PackageName; the purchase button passes this package to the purchase
    /// executor.
    /// </summary>
    private PurchasePackage Package;
    /// <summary>
    /// Run after a successful purchase. The coroutine always passes null, so only direct callers of
    /// Initialize supply one.
    /// </summary>
    private Action ExternalOnPurchaseComplete;


    /// <summary>
    /// Must run as a coroutine. When the offer has an ImageURL, the dialog is created only if the
    /// download succeeds and yields a texture, so a failed download shows no offer. Without a URL
    /// the dialog is created from the prefab at once.
    /// </summary>
    public static IEnumerator LoadSpecialOfferDialog(SpecialOffer offer)
    {
        UILogic UI = FindObjectOfType<UILogic>();
        SpecialOfferDialog specialOfferInstance = null;

        if (offer != null && UI != null)
        {
            //Check if this offer has its own image and try to load it.
            if (!String.IsNullOrEmpty(offer.ImageURL))
            {
                UnityWebRequest www = UnityWebRequestTexture.GetTexture(offer.ImageURL);

                if (www != null)
                {
                    // Waits for the request to finish before its result is inspected.
                    yield return www.Send();
                }

                // Any exception while reading the response or building the dialog is swallowed and
                // logged as TextureDownloadFailed. The dialog is queued only if it had already
                // been created by then.
                try
                {
                    if (www.IsSuccessfulRequest() && (www.downloadHandler != null) && (((DownloadHandlerTexture)www.downloadHandler).texture != null))
                    {
                        specialOfferInstance = UI.DialogManager.CreateDialog<SpecialOfferDialog>(offer.PrefabName);
                        specialOfferInstance.Initialize(offer, null, ((DownloadHandlerTexture)www.downloadHandler).texture);
                    }
                }
                catch
                {
                    StatsManager.Instance.LogEvent("TextureDownloadFailed", new Dictionary<string, object> { { "source", "SpecialOfferDialog" } });
                }
            }
            else 
            {
                specialOfferInstance = UI.DialogManager.CreateDialog<SpecialOfferDialog>(offer.PrefabName);
                if (specialOfferInstance != null)
                {
                    specialOfferInstance.Initialize(offer, null, null);
                }
            }
            
            if (specialOfferInstance != null)
            {
                // isHighPriority false lets the offer wait behind whatever dialog is already showing.
                UI.DialogManager.Queue(specialOfferInstance, isHighPriority: false);
            }
        }
    }

    void Start()
    {
    }

    /// <summary>
    /// Call this once, because each call adds another click handler to both buttons. Every text
    /// mesh is optional and skipped when unassigned, but CloseButton and PurchaseButton must be
    /// set. A null offer or an unknown package logs an error and returns before the buttons are
    /// wired.
    /// </summary>
    public void Initialize(SpecialOffer offer, Action onPurchaseComplete = null, Texture2D offerImageOverride = null)
    {
        if (offer == null)
        {
            Debug.LogError("Missing offer in SpecialOfferDialog");
            return;
        }
        
        CurrentOffer = offer;
		Package = PlatformConstants.PurchaseManager.GetPackageByName(offer.PackageName);

		if(Package == null)
		{
            Debug.LogError("Invalid package set in Special Offer: " + offer.PackageName);
            return;
		}

        if (PercentageDiscount != null && PercentageDiscount.gameObject != null)
        {
			// The discount is a fraction. For example, 0.25 becomes Floor(25) and shows as "25",
			// with no percent sign.
			PercentageDiscount.text = string.Format("{0:n0}", Mathf.Floor(CurrentOffer.PercentageDiscount*100.0f));
			if (PercentageDiscountShadow != null)
			{
				PercentageDiscountShadow.text = PercentageDiscount.text;
			}
        }

		CloseButton.OnClick += CloseButton_OnClick;
        PurchaseButton.OnClick += PurchaseButton_OnClick;

        if (CreditAmount != null)
        {
			CreditAmount.text = string.Format("{0:n0}", Package.GetGrantValue("Credits"));
		}

        // With no OldPriceFormat, the price is split across two meshes: an OriginalPrice of 1999
        // shows "$19" and ".99". With a format, one mesh gets the price divided by 100 as a float,
        // which is 19.99 here, and the cents mesh is left unchanged.
        if(String.IsNullOrEmpty(offer.OldPriceFormat))
        {
            if (WasDollarCost != null)
            {
				WasDollarCost.text = string.Format("${0:n0}", Mathf.Floor(Package.OriginalPrice / 100.0f));
            }

            if(WasCentCost != null && WasCentCost.gameObject != null)
            {
				WasCentCost.text = string.Format(".{0:00}", (Package.OriginalPrice % 100));
            }
        }
        else
        {
            if (WasDollarCost != null)
            {
				WasDollarCost.text = string.Format(offer.OldPriceFormat, (Package.OriginalPrice / 100.0f));
            }
        }

        // The new price follows the same two paths as the old price. Its shadow meshes are copied
        // in the split path but not in the format path.
        if (String.IsNullOrEmpty(offer.NewPriceFormat))
        {
            if (NowDollarCost != null)
            {
				NowDollarCost.text = string.Format("${0:n0}", Mathf.Floor(Package.Price / 100.0f));
                if (NowDollarCostShadow != null)
                {
                    NowDollarCostShadow.text = NowDollarCost.text;
                }
            }

            if(NowCentCost != null  && NowCentCost.gameObject != null)
            {
				NowCentCost.text = string.Format(".{0:00}", (Package.Price % 100));
                if (NowCentCostShadow != null)
                {
                    NowCentCostShadow.text = NowCentCost.text;
                }
            }
        }
        else
        {
            if (NowDollarCost != null)
            {
				NowDollarCost.text = string.Format(offer.NewPriceFormat, (Package.Price / 100.0f));
            }
        }

        ExternalOnPurchaseComplete = onPurchaseComplete;

        if(offerImageOverride != null)
        {
            // Builds a one-sprite collection named "Image" from the downloaded texture, at 33
            // pixels per meter. The sprite covers the whole texture and is anchored at its centre.
            tk2dSpriteCollectionData collection= tk2dSpriteCollectionData.CreateFromTexture(offerImageOverride, tk2dSpriteCollectionSize.PixelsPerMeter(33.0f),
                new string[] { "Image" }, 
                new Rect[] { new Rect(0, 0, offerImageOverride.width, offerImageOverride.height) },
                new Vector2[] { new Vector2(offerImageOverride.width / 2.0f, offerImageOverride.height / 2.0f) });

            OfferImage.SetSprite(collection, "Image");
            OfferImage.SortingOrder = 3;
            OfferImage.gameObject.SetActive(true);
        }

        StatsManager.Instance.LogEvent("offerDialogView", new Dictionary<string, object> { { "offerName", CurrentOffer.Key } });
    }

    /// <summary>
    /// Queues a PurchaseExecutor for this offer's package. The click event is logged even when no
    /// UILogic is found.
    /// </summary>
    public void PurchaseButton_OnClick()
    {
        UILogic UI = FindObjectOfType<UILogic>();

        if(UI != null)
        {
            PurchaseExecutor purchase = UI.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor");
            // The GameObject is captured so the success callback can check whether the dialog was
            // destroyed before the purchase finished.
            GameObject capturedGO = this.gameObject;
            purchase.OnSuccess      += new Action(() =>
            {
                if(capturedGO != null)
                {
                    capturedGO.SetActive(false);
                }
                if(ExternalOnPurchaseComplete != null)
                {
                    this.ExternalOnPurchaseComplete();
                }
            });
            // Closing the executor also closes this dialog, so LastViewed and OnClosed fire
            // whether or not the purchase succeeded.
            purchase.OnClose += Close;
            purchase.Init(Package, "SpecialOffer", Package.Name);
            UI.DialogManager.Queue(purchase);
        }

        StatsManager.Instance.LogEvent("offerDialogClick", new Dictionary<string, object> { { "offerName", CurrentOffer.Key } });
    }

    /// <summary>
    /// LastViewed is stamped in UTC before listeners are notified, so an OnClosed handler already
    /// sees the new time.
    /// </summary>
    public override void Close()
    {
        CurrentOffer.LastViewed = DateTime.UtcNow;

        if(OnClosed != null)
        {
            OnClosed();
        }

        base.Close();
        StatsManager.Instance.LogEvent("offerDialogCancel", new Dictionary<string, object> { { "offerName", CurrentOffer.Key } });
    }

    private void CloseButton_OnClick()
    {
        Close();
    }

}
