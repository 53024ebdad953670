/*
 * Shows the VIP purchase page: it reads the VIP tier configuration, sorts the main-page purchase
 * packages by price and fills one row per package, and shows the player's tier, points, progress
 * and any active sale. Initialize runs once to store context, log the page view, fill the UI and
 * wire the buttons. Populate can run again from Update when a sale ends. A buy click hands the
 * package to a purchase executor dialog, whose success and close callbacks lead back into
 * PurchaseSuccess and OnCloseInternal. Open suspends the jackpot reset logic and OnCloseInternal
 * restarts it, so every close path goes through OnCloseInternal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Payments;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class VIPPurchaseDialog : DialogView 
{
	/// <summary>
	/// Coupon mail set by UpdateCouponGUI and passed to each purchase executor so the purchase can
	/// use the coupon.
	/// </summary>
	public Mail CouponMail { get; set; }
	/// <summary>
	/// False until the first Populate finishes; later calls check it so row buy handlers are
	/// attached only once.
	/// </summary>
	protected bool Populated { get; set; }
    protected VIPConfig Config { get; set; }
	/// <summary>
	/// Appended to the "VIPDialog" source name passed to the purchase executor.
	/// </summary>
	protected string Suffix = string.Empty;
    /// <summary>
    /// Page name sent with the view and cancel stats events; Populate itself always asks for the
    /// "MainPage" packages.
    /// </summary>
    protected string Page { get; set; }
    public tk2dTextMesh LevelNameText;
	public tk2dTextMesh PointsText;
	public tk2dUIItem CloseButton;

	public GameObject PurchaseDialog;
	
	public tk2dTextMesh PointsRemainingText;

	public tk2dTextMesh VIPBonusText;
	public tk2dUIProgressBar VIPProgressBar;

	/// <summary>
	/// Packages ordered from highest to lowest price; index i matches PackageRows[i] here and in
	/// the coupon update methods.
	/// </summary>
	public List<PurchasePackage> SortedPackages;
	public VIPPackageRow[] PackageRows;

	public tk2dSlicedSprite CardSprite;
	public GameObject VIPCardMini;
	protected GameObject VIPCardMiniInstance;

	public tk2dTextMesh BonusPercentText;
	public tk2dTextMesh BonusTitle;
	public tk2dTextMesh BonusDescriptionText;
	public tk2dTextMesh BonusDescriptionTitle;
	public tk2dTextMesh BonusBecomeVIPText;

	public tk2dTextMesh SaleTimeTitleText;
	public tk2dTextMesh SaleTimeLeftText;

	public tk2dTextMesh SalePercentageDiscount;
	public GameObject SaleContainer;
    public GameObject CardContainer;
    public GameObject Header;
	public GameObject SaleHeader;
	public tk2dTextMesh SaleHeaderPercentageDiscount;

    public tk2dUIItem VIPButton;

    public GameObject VIPStacking;
    public tk2dSprite VIPStackingIcon;
    public tk2dTextMesh VIPStackingAmount;
    /// <summary>
    /// Scale and local position for SaleContainer when a sale is shown without a separate sale
    /// header.
    /// </summary>
    public float VIPStackingSaleIconScale;
    public float VIPStackingSaleIconX;
    public float VIPStackingSaleIconY;
    public tk2dTextMesh SweepstakesNumber;

	public GameObject VIPHeaderV1;
	public GameObject VIPHeaderV3;
	
	public tk2dUIItem VIPInfoButton;
    public string m_source;

    /// <summary>
    /// Backing value for TextAlpha, which the card bonus tween drives from 0 to 1.
    /// </summary>
    protected float textAlpha;

    /// <summary>
    /// Raised by PurchaseSuccess after the executor reports a successful purchase.
    /// </summary>
    protected event System.Action OnPurchaseComplete;

    public virtual void Initialize(Action onPurchaseComplete, string source, string suffix="", string page="MainPage")
    {
        // Page must be set before InitStats, because the view event reads it.
        this.Page = page;
        this.Suffix = suffix;
		this.OnPurchaseComplete = onPurchaseComplete;

	    VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
	    // The rest of the dialog depends on the tier list, so a missing config stops the dialog
	    // before anything is logged or shown.
	    if (vipConfig == null) {
		    throw new InvalidOperationException("Unable to show VIP Purchase dialog as no VIPConfig exists in PlatformConstants");
	    }

        InitStats(source);

	    if (this.VIPButton != null)
	    {
		    // The VIP button closes this dialog and logs an info click with source "VIP".
		    VIPButton.OnClick += () => {
                this.Close();
			    StatsManager.Instance.LogEvent("buyPageInfoClick", new Dictionary<string, object>()
			    {
				    {"source", "VIP"}
			    });
		    };
	    }

        // The index may fall outside the tier array; Populate clamps it.
        int tierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, vipConfig.Tiers);
		Populate(tierIndex, vipConfig);

		// CloseButton is used without a null check, so the prefab must assign it.
		this.CloseButton.OnClick += OnClose;

		if (VIPHeaderV1 != null)
		{
			// Config version 3 shows the V3 header, and only that header wires the info button;
			// other versions show the V1 header.
			if (vipConfig.Version == 3) {
				VIPHeaderV1.SetActive(false);
			} else {
				VIPHeaderV1.SetActive(true);
			}
		}
		
		if (VIPHeaderV3 != null)
		{
			if (vipConfig.Version == 3) {
				VIPHeaderV3.SetActive(true);
				// VIPInfoButton must be assigned whenever VIPHeaderV3 is present, since version 3
				// subscribes to it unchecked.
				VIPInfoButton.OnClick += ShowVIPInfoDialog;
			} else {
				VIPHeaderV3.SetActive(false);
			}
		}
	}

    /// <summary>
    /// Stores the source for the close event and logs the page view; the second pipeline event is
    /// sent only when the "PivDataPipeline" experiment value is above zero.
    /// </summary>
    public virtual void InitStats(string source)
    {
        this.m_source = source;
        StatsManager.Instance.LogEvent("buyPageView", new Dictionary<string, object> {
            { "source", source },
            { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() },
            { "page", this.Page }
        }, false, 0, true);

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                { "domain", source },
                { "kingdom", "buyPage" },
                { "phylum", "open" }
            });
        }
    }

    public event System.Action OnCloseEvent;

    public override void Open()
    {
        base.Open();
        // Paired with StartJackpotResetLogic in OnCloseInternal.
        PersistedLogicManager.Instance.SuspendJackpotResetLogic();
    }

    /// <summary>
    /// User-initiated close: logs the cancel, may offer an abandonment special offer, then shares
    /// the common close path.
    /// </summary>
    public void OnClose()
    {
        StatsManager.Instance.LogEvent("buyPageCancel", new Dictionary<string, object> {
            { "playerLevel", UserManager.Instance.User.Level.LevelNum.ToString() },
            { "page", this.Page }
        }, false, 0, true);

        if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
        {
            PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object> {
                    { "domain", this.m_source },
                    { "kingdom", "buyPage" },
                    { "phylum", "close" }
            });
        }

        // The abandon trigger fires only when the purchase manager has no last cancelled package,
        // so a cancelled purchase does not also count as an abandoned page.
        if (PlatformConstants.PurchaseManager.LastCancelledPackage == null) {
            var buyPageAbandonTrigger = new TriggerParams();
            IncentiveManager.Instance.ScheduleTriggeredNotifications<BuyPageAbandonedTrigger, TriggerParams>(buyPageAbandonTrigger);
            var specialOffer = SpecialOfferManager.Instance.GetActiveOffer<BuyPageAbandonedTrigger, TriggerParams>(buyPageAbandonTrigger);
            if (specialOffer != null) {
                // The special offer dialog is loaded on a coroutine owned by the runner instead of
                // this dialog, which is about to close.
                UnityRunner.Instance.StartCoroutine(SpecialOfferDialog.LoadSpecialOfferDialog(specialOffer));
            }
        }
        OnCloseInternal();
    }

	/// <summary>
	/// Error close skips the cancel stats and the abandon trigger and only runs the shared close
	/// steps.
	/// </summary>
	public void OnError()
	{
		OnCloseInternal();
	}

	/// <summary>
	/// Shared close path, also subscribed to the purchase executor's close event; it restarts the
	/// jackpot logic, notifies listeners, then closes the view.
	/// </summary>
	protected void OnCloseInternal()
	{
		PersistedLogicManager.Instance.StartJackpotResetLogic();
		if (OnCloseEvent != null) {
			OnCloseEvent();
		}
		Close();
	}

    /// <summary>
    /// Fills the whole dialog for one tier; it is called from Initialize and again from Update, so
    /// each visibility toggle sets both states and leaves nothing over from a previous sale.
    /// </summary>
    public virtual void Populate(int tierIndex, VIPConfig config)
    {
        if (config == null || config.Tiers == null) {
            return;
        }
        this.Config = config;

        // Clamps out-of-range indexes, e.g. -1 becomes 0 and 7 with five tiers becomes 4.
        if (tierIndex < 0) {
            tierIndex = 0;
        } else if (tierIndex >= config.Tiers.Length) {
            tierIndex = config.Tiers.Length - 1;
        }

        var packages = PlatformConstants.PurchaseManager.GetPackagesForPage("MainPage", 6);

        // Descending by price, so the first row holds the most expensive package and the last
        // element is the cheapest.
        packages.Sort((PurchasePackage p1, PurchasePackage p2) => {
            return p2.Price - p1.Price;
        });

        this.SortedPackages = packages;

        var tierConfig = config.Tiers[tierIndex];

        var sale = SaleManager.Instance.ActiveSale;
        // Sale styling needs both an active sale and at least one package marked with the Sale
        // modifier.
        var saleAvailable = sale != null && packages.Exists(package => package.Modifier == PurchasePackage.PackageModifier.Sale);

        if (this.SweepstakesNumber != null && SweepstakesMananger.Instance.GetActiveSweepstakesOrNull() != null) {
            this.SweepstakesNumber.text = SweepstakesMananger.Instance.GetActiveSweepstakesCount().ToString();
        }
        if (this.SaleContainer != null) {
            this.SaleContainer.SetActive(saleAvailable);
        }

        // Each package needs exactly one row, because rows and packages are paired by index below.
        if (this.PackageRows.Length != packages.Count)
        {
            throw new InvalidOperationException("VIPConfig tier " + tierIndex + " has " + packages.Count + " packages defined but the UI supports " + PackageRows.Length);
        }

        // The cheapest package sets the baseline credits per price unit for every row, e.g. 1000
        // base credits at Price 199 gives 1000 / 1.99 ≈ 502.5.
        var lastPackage = packages[packages.Count-1];
        var baseCredits = (float) lastPackage.GetGrantValue("Base_Credits");
        var basePrice = baseCredits / ((lastPackage.Price / 100f));

        for (int i = 0; i < PackageRows.Length; i++) {
            var package = packages[i];
            var packageRow = PackageRows[i];

            packageRow.Populate(package, config, basePrice, saleAvailable);

            // Rows keep their buy handler across repopulation, so it is added only on the first
            // pass.
            if (!Populated) {
                packageRow.OnBuyClick += OnBuyClick;
            }
        }

        // Resets to the normal header first, so a repopulate after a sale ends brings the normal
        // header back.
        if (this.SaleHeader != null && this.Header != null) {

            this.Header.SetActive(true);
            this.SaleHeader.SetActive(false);
        }

	    if (saleAvailable)
	    {
            // With both headers present, the sale discount goes in the sale header and the
            // separate sale badge is hidden; a PercentageDiscount of 0.3 shows "30%".
            if (this.SaleHeader != null && this.Header != null) {
                this.Header.SetActive(false);
                this.SaleHeader.SetActive(true);
                this.SaleHeaderPercentageDiscount.text = String.Format("{0}%", SaleManager.Instance.ActiveSale.PercentageDiscount * 100f);
                if (this.SaleContainer != null) {
                    this.SaleContainer.SetActive(false);
                }
            } else {
                // Without a sale header, the SaleContainer badge carries the discount and
                // countdown and is moved by the inspector values.
                if (this.SalePercentageDiscount != null) {
                    this.SalePercentageDiscount.text = String.Format("{0}%", SaleManager.Instance.ActiveSale.PercentageDiscount*100f);
                }

                var remainingTime = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
                if (SaleTimeTitleText != null) {
                    // An empty remaining-time string hides both the countdown label and its title.
                    SaleTimeLeftText.gameObject.SetActive(!String.IsNullOrEmpty(remainingTime));
                    SaleTimeTitleText.gameObject.SetActive(!String.IsNullOrEmpty(remainingTime));
                    if (SaleTimeLeftText.gameObject.activeSelf) {
                        SaleTimeLeftText.text = remainingTime;
                    }
                }

                if (this.SaleContainer != null) {
                    this.SaleContainer.transform.localScale = new Vector3(this.VIPStackingSaleIconScale, this.VIPStackingSaleIconScale, 1f);
                    this.SaleContainer.transform.localPosition = new Vector3(this.VIPStackingSaleIconX, this.VIPStackingSaleIconY, this.SaleContainer.transform.localPosition.z);
                }
            }

		    if(this.CardContainer != null)
		    {
			    // The VIP card is hidden during a sale and shown again below only when the
			    // "AddsToVIP" experiment is active.
			    this.CardContainer.gameObject.SetActive(false);
		    }

            if (UserManager.Instance.GetExperiment("AddsToVIP") > 0) {
                InitVIPCardIcon(tierConfig);

                if (this.SaleContainer != null) {
                    this.SaleContainer.transform.localScale = new Vector3(this.VIPStackingSaleIconScale, this.VIPStackingSaleIconScale, 1f);
                    this.SaleContainer.transform.localPosition = new Vector3(this.VIPStackingSaleIconX, this.VIPStackingSaleIconY, this.SaleContainer.transform.localPosition.z);
                }
            }

            // The stacking badge adds the tier's credit bonus to the sale view, and only for tiers
            // above index 0; e.g. 0.25 shows "25% CREDITS".
            if (UserManager.Instance.GetExperiment("AddsToVIP") > 0 && tierIndex > 0) 
            {
                if (this.VIPStacking != null) {
                    this.VIPStacking.SetActive(true);

                    if (this.VIPStackingIcon != null) {
                        this.VIPStackingIcon.SetSprite(tierConfig.Name);
                    }
                    if (this.VIPStackingAmount != null) {
                        this.VIPStackingAmount.text = tierConfig.CreditBonusPercent*100f + "% CREDITS";
                    }
                }
            } else {
                if (this.VIPStacking != null) {
                    this.VIPStacking.SetActive(false);
                }
            }
	    }
	    else
	    {
            if (this.VIPStacking != null) {
                this.VIPStacking.SetActive(false);
            }
            // Without a sale, stacking is hidden and the VIP card is always shown.
            InitVIPCardIcon(tierConfig);
        }

	    if (LevelNameText != null) {
		    LevelNameText.text = tierConfig.Name.ToUpper() + " VIP";
		}

        var vipPoints = VIPUserEx.GetVIPPoints(UserManager.Instance.User);
	    if (PointsText != null) {
		    PointsText.text = string.Format("{0:n0}", vipPoints);
		}

	    // Points still needed for the next tier; it stays 0 at the top tier, which hides the
	    // remaining-points text.
	    var next = 0D;
	    if (tierIndex + 1 < config.Tiers.Length)
	    {
	        next = config.Tiers[tierIndex + 1].PointRequirement - (int)vipPoints;
	    }

	    if (PointsRemainingText != null) {
		    if (next == 0D)
		    {
			    PointsRemainingText.gameObject.SetActive(false);
		    } else {
			    // Reached only when next is nonzero, which needs a next tier to exist, so
			    // tierIndex + 1 is in range.
			    var nextTier = config.Tiers[tierIndex+1];
			    PointsRemainingText.text = string.Format("Just {0:n0} more points to {1} VIP", next, nextTier.Name);
		    }
		}

	    if (VIPBonusText != null) {
		    // A zero bonus gets generic wording in place of "0%".
		    if (tierConfig.CreditBonusPercent*100f <= 0)
		    {
                VIPBonusText.text = "VIP GET MORE ON EACH PURCHASE";
            } else {
                VIPBonusText.text = string.Format("VIP GET {0}% MORE EACH PURCHASE", tierConfig.CreditBonusPercent*100f);
		    }
		}

	    if (VIPProgressBar != null) {
		    if (tierIndex + 1 < config.Tiers.Length)
		    {
			    var nextTier = config.Tiers[tierIndex+1];
			    // Fraction of the way from this tier's requirement to the next one's, e.g. 1500
			    // points between 1000 and 3000 gives 500 / 2000 = 0.25; the top tier shows a full
			    // bar.
			    VIPProgressBar.Value = (float) ((vipPoints - tierConfig.PointRequirement) / (nextTier.PointRequirement - tierConfig.PointRequirement));
		    } else {
			    VIPProgressBar.Value = 1;
		    }
		}

		Populated = true;
    }

    /// <summary>
    /// Shows the VIP card, makes it open the member dialog, and switches the bonus labels between
    /// the no-VIP prompt and the tier's bonus details.
    /// </summary>
    protected void InitVIPCardIcon(VIPTier tierConfig) {
        if (this.CardContainer != null) {
            this.CardContainer.gameObject.SetActive(true);

            var itemButton = this.CardContainer.GetComponent<tk2dUIItem>();
            if (itemButton != null) {
                itemButton.OnClick += this.ShowVIPMemberDialog;
            }

            // Players with no VIP level see only the "become VIP" text and the bronze card art.
            if (tierConfig.Name == VIPUserEx.VIPLevelNone) {
                if (this.BonusPercentText != null && this.BonusPercentText.gameObject != null) {
                    this.BonusPercentText.gameObject.SetActive(false);
                }
                if (this.BonusTitle != null && this.BonusTitle.gameObject != null) {
                    this.BonusTitle.gameObject.SetActive(false);
                }
                if (this.BonusDescriptionText != null && this.BonusDescriptionText.gameObject != null) {
                    this.BonusDescriptionText.gameObject.SetActive(false);
                }
                if (this.BonusDescriptionTitle != null && this.BonusDescriptionTitle.gameObject != null) {
                    this.BonusDescriptionTitle.gameObject.SetActive(false);
                }
                if (this.BonusBecomeVIPText != null && this.BonusBecomeVIPText.gameObject != null) {
                    this.BonusBecomeVIPText.gameObject.SetActive(true);
                }

                // The prefab uses either a sliced card sprite or a spawned mini card; the sprite
                // takes priority when both are assigned.
                if (this.CardSprite != null) {
                    this.CardSprite.SetSprite("BronzeCardBg");
                } else if (this.VIPCardMini != null) {
                    this.VIPCardMiniInstance = Util.InstantiateOnParent(VIPCardMini, this.CardContainer.transform);
                    var cardScript = this.VIPCardMiniInstance.GetComponent<VIPCardMini>();
                    cardScript.Init();

                    this.VIPCardMiniInstance.transform.localPosition = new Vector3(-3.15f, -0.86f);
                    this.VIPCardMiniInstance.transform.localRotation = Quaternion.Euler(0, 0, 10);
                }
            } else {
                if (this.BonusPercentText != null && this.BonusPercentText.gameObject != null) {
                    this.BonusPercentText.gameObject.SetActive(true);
                }
                if (this.BonusTitle != null && this.BonusTitle.gameObject != null) {
                    this.BonusTitle.gameObject.SetActive(true);
                }
                if (this.BonusDescriptionText != null && this.BonusDescriptionText.gameObject != null) {
                    this.BonusDescriptionText.gameObject.SetActive(true);
                }
                if (this.BonusDescriptionTitle != null && this.BonusDescriptionTitle.gameObject != null) {
                    this.BonusDescriptionTitle.gameObject.SetActive(true);
                }
                if (this.BonusBecomeVIPText != null && this.BonusBecomeVIPText.gameObject != null) {
                    this.BonusBecomeVIPText.gameObject.SetActive(false);
                }

                if (this.CardSprite != null) {
                    // Card art is found by naming convention: tier name plus "CardBg".
                    this.CardSprite.SetSprite(tierConfig.Name + "CardBg");
                } else if (this.VIPCardMini != null) {
                    this.VIPCardMiniInstance = Util.InstantiateOnParent(VIPCardMini, this.CardContainer.transform);
                    var cardScript = this.VIPCardMiniInstance.GetComponent<VIPCardMini>();
                    cardScript.Init();

                    this.VIPCardMiniInstance.transform.localPosition = new Vector3(-3.15f, -0.86f);
                    this.VIPCardMiniInstance.transform.localRotation = Quaternion.Euler(0, 0, 10);
                }

                // The description and percentage labels below are used without null checks, so a
                // tier card prefab needs all four bonus labels.
                this.BonusDescriptionText.text = tierConfig.Name.ToUpper() + "\nVIP";

                if (tierConfig.CreditBonusPercent == 0f) {
                    this.BonusPercentText.gameObject.SetActive(false);
                    this.BonusTitle.gameObject.SetActive(false);
                } else {
                    // Formats the fraction as a whole percent, e.g. 0.25 gives 25 percent.
                    this.BonusPercentText.text = string.Format("{0:p0}", tierConfig.CreditBonusPercent);

                    // Percentage and title start fully transparent so the tween can fade them in.
                    Color color = this.BonusPercentText.color;
                    color.a = 0;
                    this.BonusPercentText.color = color;

                    color = this.BonusTitle.color;
                    color.a = 0;
                    this.BonusTitle.color = color;

                    // After a 2 second pause, TextAlpha goes from 0 to 1 over 1 second, which
                    // swaps the description for the percentage, then the card grows to 0.6 scale
                    // and settles at 0.5.
                    var seq = new Sequence();
                    seq.AppendInterval(2);
                    // HOTween finds the property by the name "TextAlpha", so renaming that
                    // property breaks the fade.
                    seq.Append(HOTween.To(this,
                        1f,    // animation time
                        new TweenParms().Prop("TextAlpha", new PlugFloat(1))
                    ));
                    seq.Append(HOTween.To(this.CardContainer.transform,
                        0.4f,    // animation time
                        new TweenParms().Prop("localScale", new PlugVector3(new Vector3(0.6f, 0.6f, 0.6f)))
                    ));
                    seq.Append(HOTween.To(this.CardContainer.transform,
                        0.4f,    // animation time
                        new TweenParms().Prop("localScale", new PlugVector3(new Vector3(0.5f, 0.5f, 0.5f)))
                    ));
                    seq.Play();
                }
            }
        }
    }

    /// <summary>
    /// Opens the VIP member dialog, then queues a new purchase dialog with source "afterVIPDialog"
    /// and closes this one.
    /// </summary>
    protected void ShowVIPMemberDialog()
    {
        var uiLogic = FindObjectOfType<UILogic>();
        if (uiLogic != null) {
            VIPMemberDialog dialog;
            // The slot machine UI variant is used only when the "VIP_UIv2" experiment equals 1 and
            // a slot machine UI exists; otherwise the member dialog opens at a fixed position.
            if (UserManager.Instance.GetExperiment("VIP_UIv2") == 1 && uiLogic.CurrentSlotMachineUI != null)
                dialog = uiLogic.CurrentSlotMachineUI.UIShowVIPMemberDialog("VIPLevelUp", false);
            else
                dialog = uiLogic.ShowVIPMemberDialog(false, new Vector3(-340f, 220f, 0f), "VIPLevelUp");

            uiLogic.ShowPurchaseDialog("afterVIPDialog");
            this.Close();
        }
    }

    /// <summary>
    /// Cross-fades two label pairs: the percentage and its title take the value as alpha, while the
    /// description and its title take 1 minus it.
    /// </summary>
    public float TextAlpha {
        get {
            return this.textAlpha;
        }
        set {
            this.textAlpha = value;
            Color color = this.BonusPercentText.color;
            color.a = this.textAlpha;
            this.BonusPercentText.color = color;

            color = this.BonusTitle.color;
            color.a = this.textAlpha;
            this.BonusTitle.color = color;

            color = this.BonusDescriptionText.color;
            color.a = 1f - this.textAlpha;
            this.BonusDescriptionText.color = color;

            color = this.BonusDescriptionTitle.color;
            color.a = 1f - this.textAlpha;
            this.BonusDescriptionTitle.color = color;
        }
    }

    /// <summary>
    /// Starts the dialog at 20 percent of its current scale and tweens back to the full scale over
    /// 0.3 seconds, e.g. 1 to 0.2 and back to 1.
    /// </summary>
    public void AnimateIn()
    {
        var finalScale = this.transform.localScale;
        var initialScale = this.transform.localScale;
        initialScale.Scale(new Vector3(0.2f, 0.2f, 0.2f));
        this.transform.localScale = initialScale;
        HOTween.To(this.gameObject.transform, 0.3f, new TweenParms().Prop("localScale", finalScale));
    }

	/// <summary>
	/// Hands the chosen package to a purchase executor dialog; nothing happens if no UILogic is in
	/// the scene.
	/// </summary>
	protected virtual void OnBuyClick(PurchasePackage package) {
        Debug.Log("Purchasing package " + package.Name + " from ID:" + package.PlatformId);
        var uiLogic = FindObjectOfType<UILogic>();
        if (uiLogic == null) {
            return;
        }

        PurchaseExecutor executor;
        var sweepstakes = SweepstakesMananger.Instance.GetActiveSweepstakesOrNull();
        // A sweepstakes that awards tickets on purchase uses its own executor prefab.
        if (sweepstakes != null && sweepstakes.AwardTicketsOnPurchaseData != null) {
            executor = uiLogic.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor_sweepstakes", "DialogPrefabs/");
        } else {
            executor = uiLogic.DialogManager.CreateDialog<PurchaseExecutor>("PurchaseExecutor", "DialogPrefabs/");
        }
        // Closing the executor also closes this dialog, and a success runs PurchaseSuccess.
        executor.OnClose += this.OnCloseInternal;
        executor.OnSuccess += this.PurchaseSuccess;
        // The source is "VIPDialog" plus the suffix, e.g. suffix "_Lobby" gives "VIPDialog_Lobby".
        executor.Init(package, "VIPDialog" + (this.Suffix ?? String.Empty), string.Empty, true, this.CouponMail);
        uiLogic.DialogManager.Queue(executor, true);

        // Email collection is attempted only for sweepstakes that ask for it and when the manager
        // says the email dialog should show.
        if (sweepstakes != null && sweepstakes.CollectEmailOnPurchase && SweepstakesMananger.Instance.ShouldShowEmailDialog()) {
            EmailRequestManager.Instance.AttemptToCollectSweepstakes("VIPPurchaseDialog");
        }
    }

	/// <summary>
	/// Runs every frame: repopulates once the sale ends while the sale badge is visible, and
	/// otherwise keeps the countdown text current.
	/// </summary>
	public void Update()
	{
		var sale = SaleManager.Instance.ActiveSale;
		var saleAvailable = sale != null;

		if (SaleContainer != null && SaleContainer.activeSelf && !saleAvailable) {
			// Repopulating with no active sale hides the sale badge, so this runs once per sale
			// end rather than every frame.
			Populate(VIPUserEx.GetVIPTierIndex(UserManager.Instance.User), this.Config);
		}

		if (!saleAvailable)
		{
			return;
		}

        var remainingTime = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
        if (SaleTimeLeftText != null) {
            SaleTimeLeftText.gameObject.SetActive(!String.IsNullOrEmpty(remainingTime));
            if (SaleTimeLeftText.gameObject.activeSelf) {
                SaleTimeLeftText.text = remainingTime;
            }
        }
    }

	/// <summary>
	/// Executor success callback: hides the purchase content, notifies the caller, then updates the
	/// purchase challenge and tries the purchase seed grant.
	/// </summary>
	protected void PurchaseSuccess() {
		if (PurchaseDialog != null)
		{
			PurchaseDialog.SetActive(false);
		}

		if (OnPurchaseComplete != null) {
			OnPurchaseComplete();
		}

		var uiLogic = FindObjectOfType<UILogic>();
		ChallengeManager.Instance.UpdatePurchaseChallenge(uiLogic, UserManager.Instance.User, true);

        RemoteSeedConfig.TryGrantPurchaseSeed();
    }

	/// <summary>
	/// Recomputes each row's credits for a coupon value; it does nothing until Populate has stored
	/// the sorted packages.
	/// </summary>
	public void UpdateToCouponAmount(double coupon) {
        if (this.SortedPackages == null) {
            return;
        }

        for (int i = 0; i < PackageRows.Length; i++) {
            var package = this.SortedPackages[i];
            var packageRow = this.PackageRows[i];

            var credits = package.GetGrantValue("Credits");
            packageRow.UpdateCredits(credits, coupon, 2);
        }
    }

    /// <summary>
    /// Same row update using the mail's coupon, then gives the mail to any VIPCoupon in the scene
    /// and stores it for later purchases.
    /// </summary>
    public void UpdateCouponGUI(Mail mail) {
        if (this.SortedPackages == null) {
            return;
        }

        var coupon = mail.Coupon;

        for (int i = 0; i < PackageRows.Length; i++) {
            var package = this.SortedPackages[i];
            var packageRow = this.PackageRows[i];

            var credits = package.GetGrantValue("Credits");
            packageRow.UpdateCredits(credits, coupon, 2);
        }

		VIPCoupon vipCoupon = FindObjectOfType<VIPCoupon>();
		if (vipCoupon != null)
		{
			vipCoupon.Init(mail);
			// The mail is kept only when a VIPCoupon view exists to show it.
			CouponMail = mail;
		}
    }
	
	/// <summary>
	/// Queues the VIP benefits dialog when a UILogic exists; this dialog closes either way.
	/// </summary>
	public void ShowVIPInfoDialog()
	{
		var uiLogic = FindObjectOfType<UILogic>();
        if (uiLogic != null) {
			VIPBenefitsDialog dialog = uiLogic.DialogManager.CreateDialog<VIPBenefitsDialog>("VIPBenefitsDialog", "DialogPrefabs/");
			dialog.Init();
			uiLogic.DialogManager.Queue(dialog);
		}
		Close();
	}
}
