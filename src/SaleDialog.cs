/*
 * Fills a sale dialog from the active sale and from the "SalePage" purchase packages, and wires
 * each purchase button to open a purchase dialog. Initialize must be called first: it records the
 * source (FTUE or standard) and the callback. It then calls Setup, which builds the discount,
 * price, badge and VIP labels, starts a once-a-second check coroutine and logs a view event.
 * Purchases go through a PurchaseExecutor queued on the UILogic dialog manager. A successful
 * purchase hides this dialog and runs the callback, and closing the executor closes this dialog.
 * Close raises OnClosed before the base close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SaleDialog : DialogView
{
    /// <summary>
    /// Number of packages requested for "SalePage". The loop indexes by PurchaseButtons.Length, so
    /// CreditAmount, WasCost, NowCost, BadgeSprites and both package lists need at least that many
    /// entries.
    /// </summary>
    public int NumberOfSlots = 3;

    public Transform scaleRoot;
    public tk2dTextMesh PercentageDiscount;
    public tk2dTextMesh BonusDiscountText;
    public tk2dTextMesh EndsInText;
    public tk2dTextMesh SaleTimer;
    public tk2dUIItem CloseButton;
    public tk2dSprite SaleText;
    public event Action OnClosed;
    public GameObject Star;
    public GameObject Wheel;
    public tk2dUIItem[] PurchaseButtons;
    public tk2dTextMesh[] CreditAmount;
    public tk2dTextMesh[] WasCost;
    public tk2dTextMesh[] NowCost;
    public tk2dTextMesh[] VIPPointText;

    public GameObject LeftBacking;
    public tk2dSprite LeftCoins;
    public GameObject RightBacking;
    public tk2dSprite RightCoins;
    public GameObject VIPStacking;
    public tk2dSprite VIPStackingIcon;
    public tk2dTextMesh VIPStackingAmount;

    private Action OnPurchaseComplete;

    private const string FTUE = "FTUESaleDialog";
    private const string STANDARD = "saleDialog";
    /// <summary>
    /// Number of one-second ticks of SaleCheckCoroutine after which the dialog closes even while
    /// the sale is still active.
    /// </summary>
    private const float DIALOG_TIMEOUT = 20f;
    private string Source;

    private void Setup()
    {
        // Setup reads members of this sale without a null check, so a sale must be active when
        // Initialize is called.
        Sale activeSale = SaleManager.Instance.ActiveSale;

        if (PercentageDiscount != null)
        {
            // The discount is a fraction, so 0.5 displays as "50%".
            PercentageDiscount.text = string.Format("{0}%", (activeSale.PercentageDiscount * 100));
            PercentageDiscount.Commit();
        }

        if (activeSale.IsActionType(SaleActionType.SpinWheel))
        {
            if (Star != null)
            {
                Star.SetActive(false);
            }
            if (Wheel != null)
            {
                Wheel.SetActive(true);
            }
            // Appends "+" for sales with the SpinWheel action, so 0.5 displays as "50%+".
            PercentageDiscount.text += "+";
        }
        else
        {
            if (Star != null)
            {
                Star.SetActive(true);
            }
            if (Wheel != null)
            {
                Wheel.SetActive(false);
            }
        }

        CloseButton.OnClick += CloseButton_OnClick;
        VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
        if (vipConfig == null)
        {
            throw new InvalidOperationException("Unable to show VIP Purchase dialog as no VIPConfig exists in PlatformConstants");
        }
        // A vipIndex of 0 turns the VIP stacking panel off below; only tiers above index 0 can
        // show it.
        int vipIndex = UserManager.Instance.User.GetVIPTierIndex(vipConfig.Tiers);

        List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage("SalePage", NumberOfSlots);
        List<DisplayPackage> displayPackages = PlatformConstants.PurchaseManager.GetDisplayPackagesForPage("SalePage", NumberOfSlots);
        // Sorts by price ascending, so button 0 gets the cheapest package. The sort is in place on
        // the list the click handlers capture, so clicks use the same order.
        packages.Sort((p1, p2) => p1.Price - p2.Price);

        for (int i = 0; i < PurchaseButtons.Length; i++)
        {
            // Copies i so that each click lambda keeps its own index rather than the loop
            // variable's final value.
            int capturedIndex = i;
            PurchaseButtons[i].OnClick += () => OnPurchaseClick(packages[capturedIndex]);

            PurchasePackage package = packages[i];
            CreditAmount[i].text = string.Format("{0:N0}", package.GetGrantValue("Credits"));
            CreditAmount[i].Commit();

            // Prices are stored in cents: an OriginalPrice of 1999 shows "WAS $19.99".
            WasCost[i].text = string.Format("WAS ${0:0.00}", (package.OriginalPrice / 100f));
            WasCost[i].Commit();

            DisplayPackage displayPackage = displayPackages[i];
            string badgeString = displayPackage.BadgeText;
            // An empty badge text leaves the badge as the prefab has it. Any other text shows the
            // badge, and texts other than the two known ones keep the prefab's sprite.
            if (!displayPackage.BadgeText.Equals(string.Empty))
            {
                if (badgeString.Equals("BestDeal"))
                {
                    BadgeSprites[i].GetComponent<tk2dSprite>().SetSprite("best_deal_b");
                }
                else if (badgeString.Equals("MostPopular"))
                {
                    BadgeSprites[i].GetComponent<tk2dSprite>().SetSprite("most_popular_b");
                }

                BadgeSprites[i].gameObject.SetActive(true);
            }

            GenericButton button = PurchaseButtons[i].gameObject.GetComponent<GenericButton>();
            if (button != null)
            {
                button.SetText(string.Format("${0:0.00}", (package.Price / 100f)));
            }

            if (NowCost[i] != null)
            {
                NowCost[i].text = string.Format("${0:0.00}", (package.Price / 100f));
            }

            // VIPPointText may be shorter than the buttons, and slots past its end are skipped.
            // When a package has no VIP points, its credit label moves down 1 unit and is
            // stretched to 1.5 times its height.
            if (i < VIPPointText.Length)
            {
                if (package.GetGrantValue("VIPPoints") > 0)
                {
                    VIPPointText[i].gameObject.SetActive(true);
                    VIPPointText[i].text = string.Format("+{0:n0} VIP", package.GetGrantValue("VIPPoints"));
                }
                else
                {
                    VIPPointText[i].gameObject.SetActive(false);
                    CreditAmount[i].transform.localPosition = new Vector3(CreditAmount[i].transform.localPosition.x,
                                                                          CreditAmount[i].transform.localPosition.y - 1f,
                                                                          CreditAmount[i].transform.localPosition.z);
                    CreditAmount[i].transform.localScale = new Vector3(1f, 1.5f, 1f);
                }
            }
        }

        // The first tick runs immediately, so the dialog closes at once if no sale is active.
        StartCoroutine(SaleCheckCoroutine());

        if (SaleText != null)
        {
            // Swaps the title sprite only when the collection holds a sprite named by
            // TitleGraphicOverride; -1 means there is none.
            int index = SaleText.Collection.GetSpriteIdByName(activeSale.TitleGraphicOverride);
            if (index != -1)
            {
                SaleText.SetSprite(activeSale.TitleGraphicOverride);
            }
        }

        if (UserManager.Instance.GetExperiment("AddsToVIP") > 0 && vipIndex > 0)
        {
            if (VIPStacking != null)
            {
                VIPStacking.SetActive(true);
                VIPTier tier = vipConfig.Tiers[vipIndex];
                if (VIPStackingIcon != null)
                {
                    VIPStackingIcon.SetSprite(tier.Name);
                }

                if (VIPStackingAmount != null)
                {
                    // CreditBonusPercent is a fraction: 0.25 displays as "25% CREDITS".
                    VIPStackingAmount.text = (tier.CreditBonusPercent * 100f) + "% CREDITS";
                }
            }
        }
        else
        {
            if (VIPStacking != null)
            {
                VIPStacking.SetActive(false);
            }
        }
        // Log event
        StatsManager.Instance.LogEvent("saleDialogView",
                                       new Dictionary<string, object>
            {
                { "sale", activeSale.Key },
                { "type", Source }
            });
        
        // Piv stats
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            // "kingdom" is always the standard name, while "domain" carries whether the dialog
            // came from the FTUE or the standard flow.
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                { "domain", Source },
                { "kingdom", STANDARD },
                { "phylum", "open" }
            });
        }
    }

    public void Initialize(Action onPurchaseComplete, bool isFTUE)
    {
        // Must come before Setup, which logs Source.
        Source = isFTUE ? FTUE : STANDARD;
        this.OnPurchaseComplete = onPurchaseComplete;
        Setup();
    }

    public tk2dSprite[] BadgeSprites;

    private IEnumerator SaleCheckCoroutine()
    {
        float time = 0f;
        while (true)
        {
            // Counts ticks, not measured time. The first tick sets time to 1 at start, so time
            // reaches 20 on the 20th tick, about 19 seconds in, and the dialog closes.
            time++;
            // Closes once the sale has ended or the tick limit is reached.
            if (SaleManager.Instance.ActiveSale != null && time < DIALOG_TIMEOUT)
            {
                var timeText = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);

                // The "ends in" label and the timer are shown only while the formatted remaining
                // time is non-empty.
                if (EndsInText != null)
                    EndsInText.gameObject.SetActive(!string.IsNullOrEmpty(timeText));

                if (SaleTimer != null)
                {
                    SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(timeText));
                    // Assigns and commits only when the text changes, so Commit does not run every
                    // second.
                    if (SaleTimer.gameObject.activeSelf && timeText != SaleTimer.text)
                    {
                        SaleTimer.text = timeText;
                        SaleTimer.Commit();
                    }
                }
            }
            else
            {
                Close();
            }

            yield return new WaitForSeconds(1f);
        }
    }

    public void OnPurchaseClick(PurchasePackage package)
    {
        // With no active sale, the executor is given an empty sale key.
        string saleKey = SaleManager.Instance.ActiveSale == null ? string.Empty : SaleManager.Instance.ActiveSale.Key;

        var ui = FindObjectOfType<UILogic>();
        if (ui != null)
        {
            var executor = ui.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
            // The captured GameObject is checked with Unity's null check before hiding, because it
            // may have been destroyed by the time the purchase succeeds.
            var capturedGO = gameObject;
            executor.OnSuccess += () =>
            {
                if (capturedGO != null)
                {
                    capturedGO.SetActive(false);
                }
                if (this.OnPurchaseComplete != null)
                {
                    this.OnPurchaseComplete();
                }
            };
            // When the executor raises OnClose, this sale dialog closes as well.
            executor.OnClose += this.Close;
            executor.Init(package, Source, saleKey);
            ui.DialogManager.Queue(executor, true);
        }
    }

    public override void Close()
    {
        if (OnClosed != null)
        {
            OnClosed();
        }

        base.Close();
    }

    #region Analytics

    private void CloseButton_OnClick()
    {
        // Closes first, then logs. The active sale is read again and logged as "n/a" when it is
        // gone.
        Close();

        Sale activeSale = SaleManager.Instance.ActiveSale;
        StatsManager.Instance.LogEvent("saleDialogCancel",
                                        new Dictionary<string, object>
            {
                { "sale", activeSale != null ? activeSale.Key : "n/a" },
                { "type", Source }
            });
        
        // Piv stats
        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>
            {
                { "domain", Source },
                { "kingdom", STANDARD },
                { "phylum", "close" }
            });
        }
    }

    #endregion Analytics
}
