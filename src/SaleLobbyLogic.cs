/*
 * On lobby start, hooks up the sale button and starts a once-a-second check that keeps the button,
 * its image and its countdown in step with the active sale. It may then open one lobby dialog. A
 * CRM intervention fired on lobby entry takes precedence and ends Start early. Otherwise an active
 * sale's dialog shows on a cooldown kept per sale, and the special deal is offered last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaleLobbyLogic : MonoBehaviour
{
    public tk2dUIItem SaleButton;
    public tk2dSprite SaleImage;
    public tk2dTextMesh SaleTimer;

    private UILogic UI { get; set; }

    private void Start()
    {
        UI = FindObjectOfType<UILogic>();

        if (SaleButton != null)
        {
            SaleButton.OnClick += SaleButton_OnClick;
        }
        StartCoroutine(SaleCheckCoroutine());

        // A value of 0 for this experiment allows interventions; when one fires, the return skips
        // both the sale dialog and the special deal below.
        if (UserManager.Instance.GetExperiment("DisableCRMIntervention") == 0)
        {
            Intervention activeIntervention = ConfigManager.Instance.GetActiveIntervention();
            if (activeIntervention != null && activeIntervention.Type == ActionFireType.OnLobbyEnter)
            {
                activeIntervention.Fire(UI);
                return;
            }
        }

        Sale activeSale = SaleManager.Instance.ActiveSale;
        if (activeSale != null)
        {
            // The dialog opens only while LastCompletedStage is null, and then only if this sale's
            // lobby dialog was never shown or its cooldown has passed.
            if (StageManager.Instance.LastCompletedStage == null)
            {
                Dictionary<string, DateTime> saleTimestamps = UserManager.Instance.User.SaleTimestamps;
                string key = activeSale.Key + "_LobbyDialog";
                if (!saleTimestamps.ContainsKey(key) || (DateTime.UtcNow - saleTimestamps[key]) >= activeSale.LobbyDialogCooldown)
                {
                    UI.ShowSaleDialog(null);
                    // Stamping after showing restarts the cooldown under this sale's own key.
                    saleTimestamps[key] = DateTime.UtcNow;
                }
            }
        }
        else if (SaleButton != null)
        {
            SaleButton.gameObject.SetActive(false);
        }

        PurchaseUILogic purchaseUILogic = FindObjectOfType<PurchaseUILogic>();
        if (purchaseUILogic != null)
        {
            purchaseUILogic.ShowSpecialDeal();
        }
    }

    private void SaleButton_OnClick()
    {
        UI.ShowSaleDialog(null);
    }

    private IEnumerator SaleCheckCoroutine()
    {
        while (true)
        {
            if (SaleManager.Instance.ActiveSale != null)
            {
                if (SaleButton != null && !SaleButton.gameObject.activeSelf)
                {
                    SaleButton.gameObject.SetActive(true);
                }

                if (SaleImage != null)
                {
                    // A sale with zero duration gets the sprite without a timer.
                    SaleImage.SetSprite(SaleManager.Instance.ActiveSale.Duration.TotalSeconds == 0.0 ? "CarouselSaleNoTimer" : "CarouselSale");
                }

                if (SaleTimer != null)
                {
                    string text = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
                    // The timer hides when the formatted time is empty, and its text is rewritten
                    // and committed only when it has changed.
                    SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(text));
                    if (SaleTimer.gameObject.activeSelf && text != SaleTimer.text)
                    {
                        SaleTimer.text = text;
                        SaleTimer.Commit();
                    }
                }
            }
            else if (SaleButton != null && SaleButton.gameObject.activeSelf)
            {
                SaleButton.gameObject.SetActive(false);
            }

            // Runs until the coroutine stops with its object, checking once a second.
            yield return new WaitForSeconds(1f);
        }
    }
}
