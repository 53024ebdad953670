/*
 * Sets up the lobby's buy-credits buttons and an optional time-limited special deal. Start picks
 * between a long purchase button and the standard one. For the standard layout it looks up the
 * active special deal, records when the deal's window ends in the user's "SpecialDealEnd" date,
 * and uses ToggleBuyButtons to show either the standard button or the deal-variant button plus the
 * deal button. Update then watches the deal timer and switches back to the standard button when
 * the timer reports a reset. Every purchase button opens the purchase dialog with
 * OnPurchaseComplete, and the deal button loads the special deal dialog, which ends the window
 * once used.
 */
using System;
using UnityEngine;

public class PurchaseUILogic : MonoBehaviour
{
	public tk2dUIItem PurchaseButton;
    public tk2dUIItem PurchaseButtonLong;
    public tk2dUIItem PurchaseButtonWithDeal;
    public tk2dUIItem PurchaseButtonExtra;
    public tk2dUIItem DealButton;
    public tk2dUIItem SecondaryPurchaseButton;
    public GameObject OptionalScaledParent;
    public CountdownTimer DealTimer;
    private SpecialOffer SpecialDeal;
    /// <summary>
    /// Set only when a new offer version starts its window in Start; ShowSpecialDeal opens the deal
    /// dialog only in that case.
    /// </summary>
    private bool EligibleToShow;

    public Action OnPurchaseComplete { get; set; }

    private UILogic UI { get; set; }
    
    // Use this for initialization
    private void Start () 
    {
        UI = FindObjectOfType<UILogic>();

        if (SecondaryPurchaseButton != null)
        {
            SecondaryPurchaseButton.OnClick += SecondaryPurchaseButton_OnClick;
        }

        if (PurchaseButtonExtra != null)
        {
            PurchaseButtonExtra.OnClick += PurchaseButton_OnClick;
        }

        
        // An assigned long purchase button replaces the standard one, and then no special deal is
        // looked up.
        if (PurchaseButtonLong != null)
        {
            PurchaseButtonLong.OnClick += PurchaseButton_OnClick;
            PurchaseButtonLong.gameObject.SetActive(true);
            if (PurchaseButton != null)
            {
                PurchaseButton.gameObject.SetActive(false);
            }
        }
        else
        {
            PurchaseButton.OnClick += PurchaseButton_OnClick;
            PurchaseButton.gameObject.SetActive(true);
            // The deal is handled only when both the deal-variant purchase button and the deal
            // button are assigned.
            if (PurchaseButtonWithDeal != null && DealButton != null)
            {
                PurchaseButtonWithDeal.OnClick += PurchaseButton_OnClick;
                DealButton.OnClick += DealButton_OnClick;

                SpecialDeal = SpecialOfferManager.Instance.GetActiveOffer<SpecialDealTrigger, TriggerParams>(new TriggerParams());
                if (SpecialDeal != null)
                {
                    // The user resource named by the offer's key stores the last offer version
                    // seen. A higher version starts a fresh window of Duration minutes, so a
                    // Duration of 60 ends it an hour from now.
                    if (UserManager.Instance.User.GetResource(SpecialDeal.Key).Count < SpecialDeal.OfferVersion)
                    {
                        UserManager.Instance.User.GetResource(SpecialDeal.Key).Count = SpecialDeal.OfferVersion;
                        UserManager.Instance.User.SetDate("SpecialDealEnd", DateTime.UtcNow.AddMinutes(SpecialDeal.Duration));
                        ToggleBuyButtons(true);
                        if (DealTimer != null)
                        {
                            DealTimer.SetEnd(UserManager.Instance.User.GetDate("SpecialDealEnd").Value);
                        }
                        EligibleToShow = true;
                    } 
                    else if (UserManager.Instance.User.GetDate("SpecialDealEnd") - DateTime.UtcNow > TimeSpan.Zero)
                    {
                        ToggleBuyButtons(true);
                        if (DealTimer != null)
                        {
                            DealTimer.SetEnd(UserManager.Instance.User.GetDate("SpecialDealEnd").Value);
                        }
                    }
                    else
                    {
                        ToggleBuyButtons(false);
                    }
                }
                else
                {
                    ToggleBuyButtons(false);
                }
            }
        }

        // Repaints the standard button yellow and the long button with its long yellow sprite. The
        // long sprite is used only when the collection has it, since GetSpriteIdByName returns the
        // given default of -1 for a missing name.
        if (PurchaseButtonLong != null)
        {
            if (PurchaseButton != null)
            {
                tk2dSprite[] items = PurchaseButton.GetComponentsInChildren<tk2dSprite>();
                if (items != null && items.Length > 0)
                {
                    tk2dSprite buttonSprite = items[0];
                    buttonSprite.SetSprite("ui_top_button_buycredits_yellow");
                }
            }
            if (PurchaseButtonLong != null)
            {
                tk2dSprite[] items = PurchaseButtonLong.GetComponentsInChildren<tk2dSprite>();
                if (items != null && items.Length > 0)
                {
                    tk2dSprite buttonSprite = items[0];
                    if (buttonSprite.Collection.GetSpriteIdByName("ui_top_button_buycredits_yellow_long", -1) != -1)
                    {
                        buttonSprite.SetSprite("ui_top_button_buycredits_yellow_long");
                    }
                }
            }
        }
    }

	private void Update()
    {
        // The timer is polled only while the deal button is showing, so an expired deal hides its
        // buttons within a frame.
        if (DealButton != null && DealButton.gameObject != null && DealButton.gameObject.activeSelf &&
            DealTimer != null)
        {
            bool reset = DealTimer.UpdateTimer();
            if (reset)
            {
                ToggleBuyButtons(false);
            }
        }
    }

	private void PurchaseButton_OnClick()
	{
		string location = StatsManager.Instance.GameLocation;
		UI.ShowPurchaseDialog(location, string.Empty, OnPurchaseComplete, "MainPage");
	}
    
    private void SecondaryPurchaseButton_OnClick()
	{	
        ResourceConfig rc = PlatformConstants.GetConfig<ResourceConfig>();

        // Without a ResourceConfig the click does nothing; otherwise it opens the configured
        // purchase page instead of "MainPage".
        if(rc != null)
        {
		    string location = StatsManager.Instance.GameLocation;
            UI.ShowPurchaseDialog(location, string.Empty, OnPurchaseComplete, rc.PurchasePageName);
        }
	}

    private void DealButton_OnClick()
    {
        // This is a little unsafe since if the player hammers the button it may start loading the Special Deal more than once. losing the callback and ultimately making the timer and loader distasterous.
        UnityRunner.Instance.StartCoroutine(SpecialDealDialog.LoadSpecialDealDialog(SpecialDeal, 
            delegate()
            {
                // After the deal dialog is used, the deal end is set to now, which ends the timer
                // and hides the deal buttons on the next Update, or at once when there is no timer.
                UserManager.Instance.User.SetDate("SpecialDealEnd", DateTime.UtcNow);
                if (DealTimer != null)
                {
                    DealTimer.SetEnd(DateTime.UtcNow);
                }
                else
                {
                    ToggleBuyButtons(false);
                }
            }, 
            true));
    }

    public void ShowSpecialDeal()
    {
        if(EligibleToShow)
        {
            DealButton_OnClick();
        }

    }

    /// <summary>
    /// The standard purchase button and the deal pair are alternatives: true shows the deal-variant
    /// button and the deal button and hides the standard one, and false does the reverse. Null
    /// buttons are skipped.
    /// </summary>
    public void ToggleBuyButtons(bool DealActive)
    {
        if(PurchaseButton != null && PurchaseButton.gameObject != null)
        {
            PurchaseButton.gameObject.SetActive(!DealActive);
        }

        if (PurchaseButtonWithDeal != null && PurchaseButtonWithDeal.gameObject != null)
        {
            PurchaseButtonWithDeal.gameObject.SetActive(DealActive);
        }

        if (DealButton != null && DealButton.gameObject != null)
        {
            DealButton.gameObject.SetActive(DealActive);
        }
    }
}
