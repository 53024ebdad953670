/*
 * Machine-placement promo tile. On enable it fetches the current promo and requests its Machine
 * image. SetSprite shows the image and only then wires ClickableArea so that a click opens that
 * promo.
 */
using Engine;
using UnityEngine;

public class CrossPromoMachineLogic : MonoBehaviour
{
    public tk2dSprite Sprite;
    public tk2dUIItem ClickableArea;

    private CrossPromotion CrossPromotion;

    public void OnEnable()
    {
        // Read again on every enable, so the tile follows whatever promo the manager currently
        // returns.
        CrossPromotion = CrossPromotionManager.GetCrossPromotion();
        if (CrossPromotion == null)
        {
            return;
        }
        CrossPromotionManager.GetCrossPromoImage(CrossPromotion, CrossPromotion.Placement.Machine, SetSprite);
    }

    public void Click()
    {
        CrossPromotionManager.TriggerCrossPromo(CrossPromotion, CrossPromotion.Placement.Machine);
    }

    public void SetSprite(tk2dSpriteCollectionData promoSpriteData)
    {
        Sprite.SetSprite(promoSpriteData, "Image");
        Sprite.gameObject.SetActive(true);

        // Removing the handler before adding it keeps exactly one Click handler, even though
        // SetSprite runs after every enable.
        ClickableArea.OnClick -= Click;
        ClickableArea.OnClick += Click;
    }
}
