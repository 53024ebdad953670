using System;
using Engine.Config;
using UnityEngine;

[Serializable]
public class VIPLobbyView
{
    /// <summary>
    /// The card art is parented under this button, and the button's transform is used as the
    /// fly-from point when no art is created.
    /// </summary>
    public tk2dUIItem VIPCardButton;
    public GameObject[] VIPCardTierPrefab;
    public GameObject ModalBG;
    public Transform CardHolder;
    
    //info about where the card (or arrow of vip points earned) animates from
    //if card is not instantiated we just use the position of the button
    public Transform FlyFromPosition;

    private UILogic UI;

    //Instance of a VIP card
    private GameObject VIPCardInstance { get; set; }

    /// <summary>
    /// createButtonArt chooses between instantiating card art for the user's tier and animating the
    /// dialog from the bare button.
    /// </summary>
    public void Initialize(bool createButtonArt)
    {
        UI = UnityEngine.Object.FindObjectOfType<UILogic>();

        if (ModalBG == null && UI != null)
        {
            ModalBG = UI.ModalBG;
        }
        
        // It's much more involved than it should be to track which old users should get
        // the VIP grandfather reward. The calculation depends on fields that are only
        // available after the user has been loaded from the server. Checking at this
        // point is the earliest we can run the check, and it's very early.
        VIPMemberDialog.TryGrandFatherReward();

        if (VIPCardButton != null)
        {
            VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
            
            if (config == null)
            {
                // Without a VIPConfig no card is drawn and FlyFromPosition stays as assigned, but
                // the grandfather check above has already run.
                return;
            }

            int whichTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, config.Tiers);

            if (createButtonArt)
            {
                UpdateVIPCard(whichTierIndex);
            }
            else
            {
                FlyFromPosition = VIPCardButton.transform;
            }
        }
    }

    /// <summary>
    /// Replaces any existing card with the prefab for vipTier; an out-of-range index or a null
    /// prefab leaves no card at all.
    /// </summary>
    public void UpdateVIPCard(int vipTier)
    {
        if (VIPCardInstance != null)
        {
            UnityEngine.Object.Destroy(VIPCardInstance);
        }

        // The card is only built while the button is active in its own hierarchy, so a hidden
        // button gets no card.
        if (VIPCardButton != null && VIPCardButton.gameObject.activeSelf && VIPCardTierPrefab != null && vipTier < VIPCardTierPrefab.Length && VIPCardTierPrefab[vipTier] != null)
        {
            GameObject card = UnityEngine.Object.Instantiate<GameObject>(VIPCardTierPrefab[vipTier]);
            card.transform.parent = VIPCardButton.transform;
            card.transform.localPosition = Vector3.zero;

            if (CardHolder != null)
            {
                card.transform.parent = CardHolder;
                card.transform.localPosition = Vector3.zero;
                card.transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                   // With no CardHolder the card stays under the button at 24x scale, which
                   // assumes the button's own scale is small.
                   card.transform.localScale = new Vector3(24, 24, 24);
            }
            
            VIPCardInstance = card;
        }
    }

    //Show the VIP member card dialog
    public void ShowVIPMemberCard()
    {
        int currentTier = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User);
        // The intro banner plays only when the tier differs from the last one the dialog recorded.
        // Init records the new tier, so each tier-up shows the intro once.
        bool showIntro = currentTier != VIPUserEx.LastSeenVIPTier(UserManager.Instance.User);
        
        // VIP Upsell: only show intro on tier bump, and exclude the None tier
        // Unlike our normal VIP dialog, we show elements of the 'Member' tier -- that's
        // why we need this special case.
        UXConfig uxConfig = PlatformConstants.GetConfig<UXConfig>();
        bool vipUpsell = uxConfig != null ? uxConfig.VIPUpsell : false;
        if (vipUpsell && currentTier == 0)
        {
            showIntro = false;
        }
        
        // Animate to the location of the card button
        if (FlyFromPosition == null && VIPCardInstance != null)
        {
            // Only used when nothing was assigned, so an explicit FlyFromPosition or the button
            // transform takes priority over the card.
            FlyFromPosition = VIPCardInstance.transform;
        }
        
        if (FlyFromPosition != null)
        {
            UI.ShowVIPMemberDialog(showIntro, FlyFromPosition.position, "lobby");
        }
        else
        {
            // Vector3.zero tells AnimateIn and AnimateOut to skip the position tween, so the
            // dialog only scales in place.
            UI.ShowVIPMemberDialog(showIntro, Vector3.zero, "lobby");
        }
    }
}
