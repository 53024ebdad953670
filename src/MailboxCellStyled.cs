/*
 * Styled mailbox cell that adds a title, a gold border, remote images and three more mail types.
 * Populate repeats the base setup, shrinks long short messages, and hands each type to a handler
 * that shows its icon, texts and OK button and hooks the button to a base-class action. After
 * that, a custom icon link or full image link replaces the built-in icons, and a full image also
 * hides the texts. Both images download in a coroutine and are swapped into a tk2d sprite once
 * they arrive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RTTournaments;

/// <summary>
/// It can customize with project
/// </summary>
public class MailboxCellStyled : BaseMailboxCell
{
    /// <summary>
    /// Sprites that downloaded images are drawn into.
    /// </summary>
    public tk2dSprite WebLinkIcon;
    public tk2dSprite WebLinkFullImage;
    public GameObject GoldBorder;
    public tk2dTextMesh Title;
    /// <summary>
    /// When true, a full image mail keeps its short message visible over the image.
    /// </summary>
    public bool ShowTextAndImage = false;

    /// <summary>
    /// Does not call the base Populate but repeats its steps, so changes to the base setup do not
    /// carry over here.
    /// </summary>
    public override void Populate(MailboxDialog parent, Mail mail)
    {
        m_mail = mail;
        m_parent = parent;

        HideIcons();

        if (CloseButton != null)
        {
            CloseButton.OnClick += HideMail;
        }

        if (Message != null)
        {
            Message.text = mail.Message;
            Message.gameObject.SetActive(false);
        }

        if (ShortMessage != null)
        {
            ShortMessage.text = mail.Message;
            ShortMessage.gameObject.SetActive(false);

            // Messages that draw 140 or more characters are scaled to 80% on x and y, and z is set
            // to 1.
            if (ShortMessage.NumDrawnCharacters() >= 140)
            {
                ShortMessage.gameObject.transform.localScale = new Vector3(ShortMessage.gameObject.transform.localScale.x * 0.8f,
                    ShortMessage.gameObject.transform.localScale.y * 0.8f, 1f);
                        
            }
        }

        if (Title != null)
        {
            // An empty title hides the title mesh instead of showing blank text.
            if (!string.IsNullOrEmpty(mail.Title))
            {
                Title.text = mail.Title;
            }
            else
            {
                Title.gameObject.SetActive(false);
            }
        }

        if (TimeLeft != null)
        {
            if (!string.IsNullOrEmpty(mail.EndTimestamp))
            {
                TimeLeft.gameObject.SetActive(true);
            }
            else
            {
                TimeLeft.gameObject.SetActive(false);
            }
        }

        // Same guard as the base class: without both OKButton and ButtonText, no type handler
        // runs, even for types that never use ButtonText.
        if (OKButton != null && ButtonText != null)
        {
            switch (mail.Type)
            {
                case Mail.MailType.Message:
                    HandleMailTypeMessage();
                    break;
                case Mail.MailType.FreeCredits:
                    HandleMailTypeFreeCredits();
                    break;
                case Mail.MailType.OneTimePurchase:
                    HandleMailTypeOneTimePurchase();
                    break;
                case Mail.MailType.UpgradeApp:
                    HandleMailTypeUpgrade();
                    break;
                case Mail.MailType.Coupon:
                    HandleMailTypeCoupon();
                    break;
                case Mail.MailType.FreeSpins:
                    HandleMailFreeSpins();
                    break;
            }
        }

        // A custom icon link hides every built-in icon, including the one the type handler just
        // turned on. The sprite keeps its current image until the download replaces it.
        if (WebLinkIcon != null && !string.IsNullOrEmpty(mail.CustomIconLink))
        {
            HideIcons();
            StartCoroutine(LoadRemoteAsset(WebLinkIcon, mail.CustomIconLink));
        }

        // A full image turns the cell into a banner: icons and texts are hidden, but the OK button
        // and its wiring stay as the type handler left them.
        if (WebLinkFullImage != null && !string.IsNullOrEmpty(mail.FullImageLink))
        {
            HideIcons();
            HideMainTexts();
            StartCoroutine(LoadRemoteAsset(WebLinkFullImage, mail.FullImageLink));
        }
    }

    /// <summary>
    /// HideMainTexts is to get rid of those text on promotion banner card 
    /// </summary>
    void HideMainTexts()
    {
        if (Title != null) Title.gameObject.SetActive(false);
        if (Message != null) Message.gameObject.SetActive(false);
        if (ShortMessage != null && !ShowTextAndImage) ShortMessage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits for the download. Only when there is no error, a texture exists and the target sprite
    /// is still alive does it build a one-sprite collection named "Image" covering the whole
    /// texture, anchored at its centre. Example: a 256 by 128 texture gives the rect 0,0,256,128
    /// and the anchor 128,64. On failure the sprite is left unchanged.
    /// </summary>
    IEnumerator LoadRemoteAsset(tk2dSprite spriteToReplace, string url)
    {
        WWW www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error) && www.texture != null && spriteToReplace != null)
        {
            Texture2D tex = www.texture;
            tk2dSpriteCollectionData spriteCollection =
                tk2dSpriteCollectionData.CreateFromTexture(tex, tk2dSpriteCollectionSize.PixelsPerMeter(2), new string[] { "Image" }, new Rect[] { new Rect(0, 0, tex.width, tex.height) }, new Vector2[] { new Vector2(tex.width / 2f, tex.height / 2f) });
            spriteToReplace.SetSprite(spriteCollection, "Image");
        }
    }

    /// <summary>
    /// Plain messages get no action: OK is hidden, the long message shown, and the coupon icon,
    /// free spin icon and gold border turned off.
    /// </summary>
    private void HandleMailTypeMessage()
    {
        if (MessageIcon != null) MessageIcon.SetActive(true);
        if (OKButton != null) OKButton.gameObject.SetActive(false);
        if (Message != null) Message.gameObject.SetActive(true);
        if (CouponIcon != null) CouponIcon.SetActive(false);
        if (FreeSpinsIcon != null) FreeSpinsIcon.SetActive(false);
        if (GoldBorder != null) GoldBorder.SetActive(false);
    }

    /// <summary>
    /// The label is set on the button's first child text mesh rather than ButtonText. Populate
    /// ignores the returned value.
    /// </summary>
    private bool HandleMailFreeSpins()
    {
        if (FreeSpinsIcon != null) FreeSpinsIcon.SetActive(true);
        if (OKButton != null)
        {
            OKButton.gameObject.SetActive(true);
            OKButton.OnClick += ApplyFreeSpinResource;
            // Looks up the first text mesh under the button, hidden too (a mailbox that waits
            // behind another dialog); this fails if the button has none.
            tk2dTextMesh buttonLabel = OKButton.gameObject.GetComponentInChildren<tk2dTextMesh>(true);
                
            buttonLabel.text = "Spin";
        }
        if (Message != null) Message.gameObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Apply goes through ApplyCoupon, which opens the coupon purchase without claiming the mail.
    /// </summary>
    private bool HandleMailTypeCoupon()
    {
        if (CouponIcon != null) CouponIcon.SetActive(true);
        if (OKButton != null)
        {
            OKButton.gameObject.SetActive(true);
            OKButton.OnClick += ApplyCoupon;
            tk2dTextMesh buttonLabel = OKButton.gameObject.GetComponentInChildren<tk2dTextMesh>(true);
                
            buttonLabel.text = "Apply";
        }
        if (Message != null) Message.gameObject.SetActive(true);

        return true;
    }

    /// <summary>
    /// Unlike the base class, only ButtonText gets the label; ButtonText2 is left untouched.
    /// </summary>
    private void HandleMailTypeFreeCredits()
    {
        if (FreeCreditsIcon != null) FreeCreditsIcon.SetActive(true);
        if (CloseButton != null) CloseButton.gameObject.SetActive(false);
        if (OKButton != null)
        {
            OKButton.gameObject.SetActive(true);
            OKButton.OnClick += CollectCredits;
        }
        if (ButtonText != null) ButtonText.text = "Collect";
        if (ShortMessage != null)
            ShortMessage.gameObject.SetActive(true);
    }

    /// <summary>
    /// As with free credits, the close button is hidden, so the mail can only be acted on.
    /// </summary>
    private void HandleMailTypeUpgrade()
    {
        if (CloseButton != null) CloseButton.gameObject.SetActive(false);
        if (OKButton != null)
        {
            OKButton.gameObject.SetActive(true);
            OKButton.OnClick += UpgradeApp;
        }
        if (ButtonText != null) ButtonText.text = "Upgrade";
        if (ShortMessage != null)
        {
            ShortMessage.gameObject.SetActive(true);
        }
    }

    private void HandleMailTypeOneTimePurchase()
    {
        if (OneTimePurchaseIcon != null) OneTimePurchaseIcon.SetActive(true);
        if (OKButton != null)
        {
            OKButton.gameObject.SetActive(true); 
            OKButton.OnClick += PurchasePackage;
        }
        if (ButtonText != null) ButtonText.text = "Buy";
        if (ShortMessage != null)
        {
            ShortMessage.gameObject.SetActive(true);

            // Replaces the placeholder "xxx" in the message with the grant amount formatted by
            // Util.CreditFormat. Commit then redraws the mesh with the new text.
            ShortMessage.text = ShortMessage.text.Replace("xxx",Util.CreditFormat(m_mail.GetCreditGrantAmount()));
            ShortMessage.Commit();
        }
    }

    /// <summary>
    /// Turns off the five type icons; GoldBorder and the remote image sprites are left as they are.
    /// </summary>
    private void HideIcons()
    {
        if (OneTimePurchaseIcon != null) OneTimePurchaseIcon.SetActive(false);
        if (FreeCreditsIcon != null) FreeCreditsIcon.SetActive(false);
        if (MessageIcon != null) MessageIcon.SetActive(false);
        if (CouponIcon != null) CouponIcon.SetActive(false);
        if (FreeSpinsIcon != null) FreeSpinsIcon.SetActive(false);
    }
}
