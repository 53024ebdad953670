/*
 * Adds a cross-promotion image to the out-of-credits dialog. Init fetches the current promotion,
 * logs its view and loads its image asynchronously, and a click triggers the promotion and closes
 * the dialog with the close event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OutOfCreditsDialogXPromo : OutOfCreditsDialogV2
{
	protected CrossPromotion m_crossPromotion;
	public tk2dSprite CrossPromoSprite;

	public override void Init(Action onPurchaseComplete)
	{
		base.Init(onPurchaseComplete);		
		m_crossPromotion = CrossPromotionManager.GetCrossPromotion ();
		StatsManager.Instance.LogEvent("CrossPromoView", new Dictionary<string, object>() { { "promoID", m_crossPromotion.Id }, { "source", CrossPromotion.Placement.Ooc.ToString() }, { "version", "2" } });
		CrossPromotionManager.GetCrossPromoImage (m_crossPromotion, CrossPromotion.Placement.Ooc, promoSpriteData =>
			{
				// The image may arrive after the dialog is destroyed, so the callback stops if the
				// object is gone.
				if (gameObject == null)
					return;

				CrossPromoSprite.gameObject.GetComponent<tk2dSprite>().SetSprite(promoSpriteData, "Image");
				CrossPromoSprite.gameObject.SetActive(true);
			});
	}
	public void CrossPromoClick()
	{	
		CrossPromotionManager.TriggerCrossPromo (m_crossPromotion, CrossPromotion.Placement.Ooc);
		CloseDialog();
	}
}
