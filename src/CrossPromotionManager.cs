/*
 * Static entry point for cross-promotions. Init starts the config download, and nothing is
 * returned or downloaded until it has loaded. GetCrossPromotion returns a cached promo while it
 * and its campaign stay valid; otherwise it takes the first promo offered by the campaigns in
 * priority order. GetCrossPromoImage downloads the placement's image, builds a one-sprite "Image"
 * collection, caches it by URL, and only then records a view and calls back. TriggerCrossPromo
 * records the click, saves the user, opens the promo URL and logs the click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;
using UnityEngine.Networking;

public static class CrossPromotionManager
{
    private static readonly CrossPromoConfig s_config = new CrossPromoConfig();
    /// <summary>
    /// Built sprite collections keyed by image URL, shared by every promo and placement that uses
    /// the same URL.
    /// </summary>
    private static readonly Dictionary<string, tk2dSpriteCollectionData> s_loadedSprites = new Dictionary<string, tk2dSpriteCollectionData>(); 
    /// <summary>
    /// Last promo returned. Reusing it avoids calling the campaigns again, since each call can
    /// advance and save a Cycle or Random offset.
    /// </summary>
    private static CrossPromotion s_cachedPromo;

    public static List<CrossPromotionCampaign> Campaigns
    {
        get
        {
            return s_config.Campaigns;
        }
    }

    /// <summary>
    /// Loaded stays false until the started coroutine finishes, so GetCrossPromotion returns null
    /// until then.
    /// </summary>
    public static void Init()
    {
        UnityRunner.Instance.StartCoroutine(s_config.LoadFromWeb());
    }

    public static CrossPromotion GetCrossPromotion()
    {
        if (!s_config.Loaded)
        {
            return null;
        }

        // This check comes before the cache, so a disabled experiment also hides a cached promo.
        // Any non-zero value disables, including negative ones.
        if (UserManager.Instance.GetExperiment("CrossPromoDisabled") != 0)
        {
            // Experiment has the cross promo as disabled
            return null;
        }

        // Both the promo's own conditions and its campaign must still pass. A campaign retired by
        // its click or time limit forces a new pick.
        if (s_cachedPromo != null && s_cachedPromo.IsValid() && s_cachedPromo.Campaign.IsValid())
        {
            return s_cachedPromo;
        }

        // A campaign that ends up returning null may still have advanced and saved its offset
        // before moving on.
        foreach (var campaign in Campaigns)
        {
            var crossPromot = campaign.GetCrossPromotion();
            if (crossPromot != null)
            {
                s_cachedPromo = crossPromot;
                return crossPromot;
            }
        }

        return null;
    }

    public static void GetCrossPromoImage(CrossPromotion promo, CrossPromotion.Placement placement, Action<tk2dSpriteCollectionData> onImageLoaded)
    {
        UnityRunner.Instance.StartCoroutine(LoadCrossPromoImage(promo, placement, onImageLoaded));
    }

    /// <summary>
    /// Returns without ever calling onImageLoaded when the config is not loaded, the placement has
    /// no URL, or the download fails.
    /// </summary>
    public static IEnumerator LoadCrossPromoImage(CrossPromotion promo, CrossPromotion.Placement placement, Action<tk2dSpriteCollectionData> onImageLoaded)
    {
        if (!s_config.Loaded)
        {
            yield break;
        }

        var imageUrl = promo.Placements.ContainsKey(placement) ? promo.Placements[placement] : string.Empty;
        if (string.IsNullOrEmpty(imageUrl))
        {
            yield break;
        }

        // A cached entry is reused only while it and its material are non-null; otherwise it is
        // removed and downloaded again.
        if (s_loadedSprites.ContainsKey(imageUrl))
        {
            if (s_loadedSprites[imageUrl] != null && s_loadedSprites[imageUrl].material != null)
            {
                OnImageReady(promo, placement, onImageLoaded, s_loadedSprites[imageUrl]);
                yield break;
            }
            else
            {
                s_loadedSprites.Remove(imageUrl);
            }
        }
        
        Debug.Log("Attempting load of: " + imageUrl);
        var imageDownload = UnityWebRequestTexture.GetTexture(imageUrl);
        yield return imageDownload.Send();

        try
        {
            if (imageDownload.IsSuccessfulRequest())
            {
                var texture = (imageDownload.downloadHandler as DownloadHandlerTexture).texture;
                // Builds one sprite named "Image" covering the whole texture at 32 pixels per
                // meter, anchored at its centre. For example, a 256x128 texture gets the anchor
                // (128, 64). Callers select the sprite by that name.
                var spriteData = tk2dSpriteCollectionData.CreateFromTexture(
                    texture,
                    tk2dSpriteCollectionSize.PixelsPerMeter(32f),
                    new[] { "Image" },
                    new[] { new Rect(0, 0, texture.width, texture.height) },
                    new[] { new Vector2(texture.width / 2f, texture.height / 2f) });

                s_loadedSprites[imageUrl] = spriteData;
                OnImageReady(promo, placement, onImageLoaded, spriteData);
            }
            else
            {
                // Turns a failed request into an exception, so the same catch logs both failed
                // requests and errors from building the sprite.
                throw new Exception();
            }
        }
        catch
        {
            StatsManager.Instance.LogEvent("TextureDownloadFailed", new Dictionary<string, object>()
                {
                    {"source", "CrossPromotionManager"}
                });

            Debug.LogError("Error loading image: " + imageUrl + " " + imageDownload.error);
        }
    }

    /// <summary>
    /// The view is counted before the callback. If it pushes the campaign past TimeLimit, the image
    /// is still shown this time.
    /// </summary>
    private static void OnImageReady(CrossPromotion crossPromotion, CrossPromotion.Placement placement, Action<tk2dSpriteCollectionData> onImageLoaded, tk2dSpriteCollectionData image)
    {
        crossPromotion.Campaign.CrossPromoView(crossPromotion);

        StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object>
           {
               { "promoID", crossPromotion.Id },
               { "source", placement.ToString() },
               { "version", CrossPromoConfig.ConfigVersion }
           });

        onImageLoaded(image);
    }

    public static void TriggerCrossPromo(CrossPromotion crossPromotion, CrossPromotion.Placement placement)
    {
        if (crossPromotion == null)
        {
            return;
        }

        crossPromotion.Campaign.CrossPromoClick(crossPromotion);
        // The user is saved before the URL is opened, so the updated click record is stored first.
        UserManager.Instance.Save(true);
        var url = Util.SetAdjustParams(crossPromotion.Url, crossPromotion.Id, "Game", PlatformConstants.LINK_SCHEME);
        Util.OpenURL(url);

        StatsManager.Instance.LogEvent("CrossPromoClick", new Dictionary<string, object>
           {
               { "promoID", crossPromotion.Id },
               { "source", placement.ToString() },
               { "version", CrossPromoConfig.ConfigVersion }
            });
    }
}
