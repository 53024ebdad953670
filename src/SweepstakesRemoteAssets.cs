/*
 * Loads an active sweepstakes' remote images into the assigned sprites when the object starts.
 * With no active event, it hides the optional container and loads nothing. Otherwise it shows the
 * container and starts one coroutine per assigned sprite. Each coroutine passes the URL stored
 * under a fixed ImageURLs key, so every assigned sprite needs its key in the event config, or the
 * lookup throws.
 */
using UnityEngine;

public class SweepstakesRemoteAssets : MonoBehaviour {

    public GameObject SweepstakesContainer;
    public tk2dSprite PurchaseBannerSprite;
    public tk2dSprite TicketSprite;
    public tk2dSprite EntryHeaderSprite;
    public tk2dSprite ForfeitHeaderSprite;
    public tk2dSprite LobbyBuyCreditsSprite;

    void Start () {
	    SweepstakesEvent activeEvent = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();

        // The container is hidden when no event is active and shown otherwise; without a
        // container, the method still stops when there is no event.
        if(this.SweepstakesContainer != null)
        {
            if (activeEvent == null) // NO SWEEPSTAKE! NO ASSETS!
            {
                SweepstakesContainer.SetActive(false);
                return;
            }
            SweepstakesContainer.SetActive(true);
        }
        else if (activeEvent == null)
        {
            return;
        }

        // The banner is skipped while VIPDeluxePurchaseDialog.InstanceBannerOverride is set,
        // leaving that override in place.
        if (this.PurchaseBannerSprite != null && VIPDeluxePurchaseDialog.InstanceBannerOverride == null)
        {
            // Each load runs as a coroutine on this component, so it stops if this object is
            // destroyed.
            base.StartCoroutine(Util.LoadRemoteAsset(this.PurchaseBannerSprite, activeEvent.ImageURLs["PurchaseBanner"] as string, 0.0156f, 0.0156f, TextureFormat.Alpha8, 0f));
        }

        if (this.TicketSprite != null)
        {
            base.StartCoroutine(Util.LoadRemoteAsset(this.TicketSprite, activeEvent.ImageURLs["Ticket"] as string, 0.01f, 0.01f, TextureFormat.Alpha8, 0f));
        }

        if(this.EntryHeaderSprite != null)
        {
            base.StartCoroutine(Util.LoadRemoteAsset(this.EntryHeaderSprite, activeEvent.ImageURLs["EntryHeader"] as string, 0.4f, 0.4f, TextureFormat.Alpha8, 0f));
        }

        if (this.ForfeitHeaderSprite != null)
        {
            base.StartCoroutine(Util.LoadRemoteAsset(this.ForfeitHeaderSprite, activeEvent.ImageURLs["ForfeitHeader"] as string, 0.4f, 0.4f, TextureFormat.Alpha8, 0f));
        }

        if (this.LobbyBuyCreditsSprite != null)
        {
            base.StartCoroutine(Util.LoadRemoteAsset(this.LobbyBuyCreditsSprite, activeEvent.ImageURLs["LobbyBuyCredits"] as string, 0.05f, 0.05f, TextureFormat.Alpha8, 0f));
        }
    }
}
