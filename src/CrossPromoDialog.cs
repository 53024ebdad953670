/*
 * Dialog that shows the current cross-promotion for a given placement and opens it when clicked.
 * Init must run before CrossPromoClick. Init picks the promo from CrossPromotionManager, logs a
 * view event (plus pipeline events when that experiment is on), then requests the image
 * asynchronously and shows the sprite once it arrives. CrossPromoClick passes the same promo and
 * placement to the manager, logs a close event and closes the dialog.
 */
using Engine;
using System.Collections.Generic;

public class CrossPromoDialog : DialogView
{
    public tk2dSprite CrossPromoSprite;

    protected CrossPromotion m_crossPromotion;

    protected CrossPromotion.Placement m_placement;

    public void Init(CrossPromotion.Placement placement)
    {
        m_crossPromotion = CrossPromotionManager.GetCrossPromotion();

        StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object>
        {
            { "promoID", m_crossPromotion.Id },
            { "source", placement.ToString() },
            { "version", CrossPromoConfig.ConfigVersion },
        });

        // Pipeline events are sent only when the "PivDataPipeline" experiment value is greater
        // than zero.
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("cross_promo", "cross_promo", new Dictionary<string, object>
            {
                { "value1", m_crossPromotion.GameCode },
                { "value2", placement.ToString() },
            });

            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                { "domain", placement.ToString() },
                { "kingdom", "crossPromo" },
                { "phylum", "open" },
            });
        }

        // Stored before the image request, so the same placement is used by the image lookup and
        // by a later click.
        m_placement = placement;
        CrossPromotionManager.GetCrossPromoImage(m_crossPromotion, m_placement,
            (promoSpriteData) =>
            {
                // The callback runs only after the download finishes. This check skips the sprite
                // update when the dialog's gameObject compares equal to null by then.
                if (gameObject == null)
                {
                    return;
                }

                CrossPromoSprite.GetComponent<tk2dSprite>().SetSprite(promoSpriteData, "Image");
                CrossPromoSprite.gameObject.SetActive(true);
            }
        );
    }

    /// <summary>
    /// Reuses the promo and placement saved by Init, so the click is attributed to the promo that
    /// was shown.
    /// </summary>
    public void CrossPromoClick()
    {
        CrossPromotionManager.TriggerCrossPromo(m_crossPromotion, m_placement);

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                { "domain", m_placement.ToString() }, // Placement of dialog
                { "kingdom", "crossPromo" },          // Type of Dialog
                { "phylum", "close" },
            });
        }

        Close();
    }
}
