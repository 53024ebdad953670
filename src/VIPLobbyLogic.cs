/*
 * Sets up the lobby's VIP entry points and routes their clicks to a VIP dialog. Start subscribes
 * to purchase completion, then picks an entry point. With no lounge button, only the card is
 * initialised. Otherwise the VIPLobby experiment chooses between the lounge button, which loads
 * the VIP lobby, and the card or top button, which open dialogs. VIPCardButtonClick picks a dialog
 * from the VIP config version, experiments and the user's tier, and ShowVIP2Dialog falls back to a
 * given action when VIP2 is unavailable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VIPLobbyLogic : MonoBehaviour
{
    public VIPLobbyView VIPCardView;
    public tk2dUIItem VIPCardButton;
    public tk2dSprite VIPButtonSprite;
    public tk2dTextMesh VIPButtonText;
    public Transform VIPDialogPosition;
    public tk2dUIItem VIPLoungeButton;

    private PurchaseUILogic PurchaseLogic { get; set; }

    private void Start()
    {
        PurchaseLogic = GetComponent<PurchaseUILogic>();
        if (PurchaseLogic != null)
        {
            // Paired with the removal in OnDestroy; the delegate lives on the purchase component,
            // so this handler must come off when this object goes.
            PurchaseLogic.OnPurchaseComplete = (System.Action)Delegate.Combine(PurchaseLogic.OnPurchaseComplete, new System.Action(OnPurchaseComplete));
        }

        if (VIPLoungeButton == null)
        {
            VIPCardView.Initialize(false);
            return;
        }

        VIPCardView.Initialize(true);

        // Only an experiment value of exactly 1 turns the lounge button on, which hides the card's
        // own button.
        bool vipOut = UserManager.Instance.GetExperiment("VIPLobby") == 1;
        VIPLoungeButton.gameObject.SetActive(vipOut);
        // The card's button shows while the lounge is off; where a top button exists as well, the
        // last branch below shows that one in its place.
        if (VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
        {
            VIPCardView.VIPCardButton.gameObject.SetActive(!vipOut);
            // The card's click passes false, so it goes through the full routing rather than
            // straight to the education dialog.
            VIPCardView.VIPCardButton.OnClick += delegate
            {
                VIPCardButtonClick(false);
            };
        }
        if (vipOut)
        {
            VIPLoungeButton.OnClick += delegate
            {
                StatsManager.Instance.LogEvent("vipLobbyEnterClick", new Dictionary<string, object> { { "source", "TopUIButton" } });

                // -1 marks the VIP lobby as current; VIPCardButtonClick reads the same value to
                // log VIPLobby as its source.
                UserManager.Instance.User.CurrentLobby = -1;
                Application.LoadLevel("LobbyLoader");

                // Save our page container position out
                Transform lastPosition = GameObject.Find("PageContainer").transform;
                UserManager.Instance.User.LastLobbyPosition = lastPosition.position.x;
            };
        }
        else if (VIPCardButton != null)
        {
            // Only the top button remains, so the card's button and the lounge button are hidden
            // before it is shown.
            if (VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
            {
                VIPCardView.VIPCardButton.gameObject.SetActive(false);
            }

            if (VIPLoungeButton != null && VIPLoungeButton.gameObject != null)
            {
                VIPLoungeButton.gameObject.SetActive(false);
            }

            VIPCardButton.gameObject.SetActive(true);
            VIPCardButton.OnClick += delegate
            {
                UILogic uILogic = FindObjectOfType<UILogic>();
                // The click is routed only when a UILogic exists in the scene.
                if (uILogic != null)
                {
                    VIPCardButtonClick();
                }
            };
            VIPTier vIPTierConfig = VIPUserEx.GetVIPTierConfig(UserManager.Instance.User);
            UpdateVIPButton(vIPTierConfig);
        }
    }

    public void VIPCardButtonClick(bool fromCard = false)
    {
        UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
        bool vip2Upsell = uxConfig != null && uxConfig.VIPUpsell;
        VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();

        // Order of precedence: a click from the card goes straight to education, then a version 3
        // config, then the experiments or upsell flag, and last the logged overview with the
        // member dialog.
        if (fromCard)
        {
            ShowEducationDialog();
        }
        else if (vipConfig.Version == 3)
        {
            UILogic uiLogic = FindObjectOfType<UILogic>();
            if (uiLogic != null)
            {
                // Tier index 0 gets the become-member dialog, and any other tier gets the status
                // dialog.
                if (VIPUserEx.GetVIPTierIndex(UserManager.Instance.User) == 0)
                {
                    VIPBecomeMemberDialogV3 vIP2BecomeMemberDialogV = uiLogic.DialogManager.CreateDialog<VIPBecomeMemberDialogV3>("VIPBecomeMemberDialogV3", "DialogPrefabs/");
                    uiLogic.DialogManager.Queue(vIP2BecomeMemberDialogV);
                }
                else
                {
                    VIPStatusDialogV3 vIPStatusDialog = uiLogic.DialogManager.CreateDialog<VIPStatusDialogV3>("VIPStatusDialogV3", "DialogPrefabs/");
                    vIPStatusDialog.Init(showFromButton: true);
                    uiLogic.DialogManager.Queue(vIPStatusDialog);
                }
            }
        }
        else if (UserManager.Instance.GetExperiment("BigHit_Lobby") == 1 || UserManager.Instance.GetExperiment("VivaVIPPurchaseFlow") == 1 || vip2Upsell)
        {
            int vIPTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
            // The tier picks the fallback; e.g. tier 0 falls back to become-member, tiers below 3
            // to education, and 3 and above to the member card.
            if (vIPTierIndex == 0)
            {
                ShowVIP2Dialog(ShowBecomeMemberDialog);
            }
            else if (vIPTierIndex < 3)
            {
                ShowVIP2Dialog(ShowEducationDialog);
            }
            else
            {
                ShowVIP2Dialog(ShowMemberDialog);
            }
        }
        else
        {
            string source = "lobby";
            if (UserManager.Instance.User.CurrentLobby == -1)
            {
                source = "VIPLobby";
            }

            StatsManager.Instance.LogEvent("VIPOverviewView", new Dictionary<string, object> { { "source", source } }, false, 0L, false, 1d);
            ShowVIP2Dialog(ShowMemberDialog);
        }
    }

    private void OnPurchaseComplete()
    {
        // A card view with its button is refreshed to the new tier; otherwise the top button's
        // sprite is updated.
        if (VIPCardView != null && VIPCardView.VIPCardButton != null && VIPCardView.VIPCardButton.gameObject != null)
        {
            VIPCardView.UpdateVIPCard(VIPUserEx.GetVIPTierIndex(UserManager.Instance.User));
        }
        else if (VIPButtonSprite != null)
        {
            VIPTier vIPTierConfig = VIPUserEx.GetVIPTierConfig(UserManager.Instance.User);
            UpdateVIPButton(vIPTierConfig);
        }
    }

    private void UpdateVIPButton(VIPTier tier)
    {
        if (VIPButtonSprite != null && VIPButtonText != null)
        {
            // With no tier the badge hides and the text sits at x 1; any other tier shows its
            // named sprite and moves the text to x 8.
            if (tier.Name == VIPUserEx.VIPLevelNone)
            {
                VIPButtonSprite.gameObject.SetActive(false);
                VIPButtonText.transform.localPosition = new Vector3(1f, 0f, -0.01f);
            }
            else
            {
                VIPButtonSprite.gameObject.SetActive(true);
                VIPButtonSprite.SetSprite(tier.Name);
                VIPButtonText.transform.localPosition = new Vector3(8f, 0f, -0.01f);
            }
        }
    }

    private void OnDestroy()
    {
        // Removes the handler added in Start; delegate removal matches by target and method, so a
        // new Action instance still takes the earlier one off.
        if (!(PurchaseLogic == null))
        {
            PurchaseUILogic purchaseLogic = PurchaseLogic;
            purchaseLogic.OnPurchaseComplete = (Action)Delegate.Remove(purchaseLogic.OnPurchaseComplete, new Action(OnPurchaseComplete));
        }
    }

    public void ShowBecomeMemberDialog()
    {
        UILogic uILogic = FindObjectOfType<UILogic>();
        List<PurchasePackage> packagesForPage = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage", 1);
        // Without packages for the VIP page, the purchase dialog is skipped and the member card
        // shows instead.
        if (packagesForPage != null && packagesForPage.Count > 0)
        {
            VIPBecomeMemberDialog vIPBecomeMemberDialog = uILogic.DialogManager.CreateDialog<VIPBecomeMemberDialog>("VIPBecomeMember", "DialogPrefabs/");
            vIPBecomeMemberDialog.Init();
            // Refreshes the lobby card or button once the dialog's purchase finishes.
            vIPBecomeMemberDialog.OnPurchaseComplete += OnPurchaseComplete;
            uILogic.DialogManager.Queue(vIPBecomeMemberDialog);
        }
        else
        {
            VIPCardView.ShowVIPMemberCard();
        }
    }

    public void ShowMemberDialog()
    {
        // Prefers the card view; without one, the member dialog opens at a fixed position with
        // source lobby.
        if (VIPCardView != null)
        {
            VIPCardView.ShowVIPMemberCard();
        }
        else
        {
            UILogic uILogic = FindObjectOfType<UILogic>();
            uILogic.ShowVIPMemberDialog(false, new Vector3(-340f, 220f, 0f), "lobby");
        }
    }

    public void ShowEducationDialog()
    {
        UILogic uILogic = FindObjectOfType<UILogic>();
        if (uILogic == null)
        {
            return;
        }

        List<PurchasePackage> packagesForPage = PlatformConstants.PurchaseManager.GetPackagesForPage("VIPPage", 1);
        if (packagesForPage != null && packagesForPage.Count > 0)
        {
            uILogic.ShowVIPEducationDialog(OnPurchaseComplete);
        }
        else if (!VIPUserEx.CanUseVIP2(UserManager.Instance.User) && VIPCardView != null)
        {
            VIPCardView.ShowVIPMemberCard();
        }
    }

    private void ShowVIP2Dialog(Action fallback)
    {
        UILogic uILogic = FindObjectOfType<UILogic>();
        if (uILogic == null)
        {
            return;
        }

        // Users who can use VIP2 get the VIP2 dialog, whose own fallback is the education dialog;
        // others run the given action, if there is one.
        if (VIPUserEx.CanUseVIP2(UserManager.Instance.User))
        {
            uILogic.ShowVIP2Dialog(ShowEducationDialog);
        }
        else if (fallback != null)
        {
            fallback();
        }
    }
}
