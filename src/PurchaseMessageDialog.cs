/*
 * Reuses one message dialog for the waiting, success and error states of a purchase. Every Show
 * call activates the object, counts the showing, stores the package id for a later support email,
 * and turns the close and support buttons on or off. ShowError switches to the longer text and the
 * support button once three showings of any kind have already happened. The support button sends a
 * "PaymentFailure" email carrying the stored package id, the current UTC time and the time zone
 * name.
 */
using System;
using UnityEngine;

public class PurchaseMessageDialog : MonoBehaviour
{
    public const string DefaultWaitingText = "Waiting for purchase data...";

    public const string DefaultSuccessText = "Purchase Successful! Good luck!";
    public const string DefaultErrorText = "We were unable to process your order at this time. Please check your internet connection or try again in 30 minutes.";
    public const string DefaultError2Text = "We were unable to process your order at this time. Please check your internet connection or try again in 30 minutes.  For additional support, please contact customer service.";

    public tk2dUIItem CustomerSupportButton;

    public tk2dUIItem CloseButton;

    public tk2dTextMesh Text;

    /// <summary>
    /// Counts every Show call on this instance, including waiting and success ones. Nothing here
    /// resets it.
    /// </summary>
    public int TimesShown { get; private set; }

    /// <summary>
    /// Package id from the latest Show. It is null after ShowSuccess or ShowWaiting.
    /// </summary>
    private string SelectedPackage { get; set; }

    private void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }

        if (CustomerSupportButton != null)
        {
            CustomerSupportButton.OnClick += CustomerSupportButton_OnClick;
        }
    }

    private void CloseButton_OnClick()
    {
        gameObject.SetActive(false);
    }

    public void Show(string text, string packageId, bool showCloseButton, bool showCustomerSupportButton)
    {
        gameObject.SetActive(true);

        TimesShown++;

        SelectedPackage = packageId;

        if (Text != null)
        {
            Text.text = text;
        }

        if (CloseButton != null)
        {
            CloseButton.gameObject.SetActive(showCloseButton);
        }

        if (CustomerSupportButton != null)
        {
            CustomerSupportButton.gameObject.SetActive(showCustomerSupportButton);
        }
    }

    public void ShowSuccess()
    {
        Show(DefaultSuccessText, null, true, false);
    }

    public void ShowWaiting()
    {
        // No buttons are shown, so only another Show call or code elsewhere replaces or closes the
        // waiting text.
        Show(DefaultWaitingText, null, false, false);
    }

    public void ShowError(string packageId)
    {
        // The count is read before Show increments it. With the sequence waiting, error, waiting,
        // error, TimesShown is 3 at the second error, so the long text and the support button
        // appear.
        bool showEmailSupport = TimesShown >= 3;

        string message = showEmailSupport ? DefaultError2Text : DefaultErrorText;

        Show(message, packageId, true, showEmailSupport);
    }

    private void CustomerSupportButton_OnClick()
    {
        // If anything in the first call throws, including the time zone lookup, the email is sent
        // again with an empty time zone. A throw from the second call is not caught.
        try
        {
            UserManager.Instance.InvokeSupportEmail("PaymentFailure", new PurchaseFailedPayload()
            {
                PackageName = SelectedPackage,
                PurchaseTime = DateTime.UtcNow,
                TimeZone = TimeZone.CurrentTimeZone.StandardName
            });
        }
        catch
        {
            UserManager.Instance.InvokeSupportEmail("PaymentFailure", new PurchaseFailedPayload()
            {
                PackageName = SelectedPackage,
                PurchaseTime = DateTime.UtcNow,
                TimeZone = string.Empty
            });
        }
    }
}
