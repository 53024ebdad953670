using UnityEngine;

/// <summary>
/// A carousel banner for a cross promotion: shows the promotion's carousel image; a tap opens the
/// promoted game's store page.
/// </summary>
public class CarouselCrossPromoLogic : CarouselLogic
{
    public tk2dSprite Sprite;

    private CrossPromotion crossPromotion;

    public void SetCrossPromo(CrossPromotion promotion)
    {
        crossPromotion = promotion;
        StatsSource = "CrossPromo_" + promotion.Id;
        CrossPromotionManager.GetCrossPromoImage(promotion, CrossPromotion.Placement.CarouselTall, SetSprite);
    }

    protected override void OnClick()
    {
        CrossPromotionManager.TriggerCrossPromo(crossPromotion, CrossPromotion.Placement.CarouselTall);
    }

    private void SetSprite(tk2dSpriteCollectionData promoSpriteData)
    {
        if (Sprite != null)
        {
            Sprite.SetSprite(promoSpriteData, "Image");
            Sprite.gameObject.SetActive(true);
        }
    }
}
