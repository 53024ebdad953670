/*
 * Runs a VIP purchase dialog with two pages: the main page, and a secondary page whose name comes
 * from ResourceConfig. Start wires each page button to Repopulate. Repopulate sets Page, updates
 * the tab sprites and row borders, logs a page view, resolves the user's tier index and calls
 * Populate. Populate loads the packages for the current Page, sorts them by price, derives a
 * resources-per-dollar base from the cheapest one, and fills each row. It then sets the sale
 * header, the VIP stacking banner and the points texts. The Populated flag limits buy-click
 * subscription to the first successful Populate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VIPPurchaseDialogWithPages : VIPPurchaseDialog
{
	/////////////////
	// UI Elements //
	/////////////////

	public tk2dUIItem MainPageButton;
	public tk2dUIItem SecondaryPageButton;

	public GameObject MainPageActiveSprite;
	public GameObject SecondaryPageActiveSprite;
	
	////////////////
	// Unity Code //
	////////////////

	/// <summary>
	/// Hook up button delegates.
	/// </summary>
	private void Start()
	{
		if(MainPageButton != null)
		{
			MainPageButton.OnClick += 
				() =>
				{
					Repopulate("MainPage");
					ToggleBorders(true);
				};
		}

		if(SecondaryPageButton != null)
		{
			// The config is read once here and captured by the handler, so if it is null when
			// Start runs, the secondary button never gets a click handler.
			ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
			if(resourceConfig != null)
			{
				SecondaryPageButton.OnClick += 
					() => 
					{
						Repopulate(resourceConfig.PurchasePageName);
						ToggleBorders(false);
					};
			}
		}
	}
	
	/////////////////
	// Initialize //
	/////////////////

	/// <summary>
	/// Initialize the dialog and subscribe a callback when a purchase completes.
	/// </summary>
	public override void Initialize(Action onPurchaseComplete, string source, string suffix = "", string page = "MainPage")
	{
		// Any page value other than exactly "MainPage" gets the secondary styling. The borders are
		// set before the base call.
		ToggleBorders(page == "MainPage");
		base.Initialize(onPurchaseComplete, source, suffix, page);
	}

	private void Repopulate(string page)
	{
		// Page has to be set before Populate runs, because Populate reads it to choose the
		// packages and the resource name.
		Page = page;
		ToggleBorders(Page == "MainPage");
		StatsManager.Instance.LogEvent("buyPageView", new Dictionary<string, object>{{"source", "VIPPurchaseDialogWithPages"},{"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()},{"page", Page}}, false, 0L, true, 0d);
		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		// The index can be -1 for a user below the first tier; Populate clamps it to 0.
		int vipTierIndex = VIPUserEx.GetVIPTierIndex(UserManager.Instance.User, config.Tiers);

		// The pipeline event is sent only when the experiment value is positive; the buyPageView
		// event above is always logged.
		if (UserManager.Instance.GetExperiment("PivDataPipeline") > 0)
		{
			PivStatManager.Instance.LogEvent("gameplay", "dialog", new Dictionary<string, object>(){{"domain", "VIPPurchaseDialogWithPages"},{"kingdom", "buyPage"},{"phylum", "open"}});
		}

		Populate(vipTierIndex, config);
	}

	/// <summary>
	/// Changes borders depending on which page is active.
	/// </summary>
	private void ToggleBorders(bool isMainPage)
	{
		if(isMainPage)
		{
			if(MainPageActiveSprite != null)
			{
				MainPageActiveSprite.SetActive(true);
			}

			if(SecondaryPageActiveSprite != null)
			{
				SecondaryPageActiveSprite.SetActive(false);
			}

			// Each row is cast to VIPPackageRowWithPages to reach its Border, so the rows are
			// expected to be of that type. Both branches follow the same pattern: one page's
			// sprite is shown, the other is hidden, and every row border is recolored.
			foreach(VIPPackageRow package in PackageRows)
			{
				(package as VIPPackageRowWithPages).Border.color = new Color(57f/255f, 195f/255f, 252f/255f);
			}
		}
		else
		{
			if(MainPageActiveSprite != null)
			{
				MainPageActiveSprite.SetActive(false);
			}

			if(SecondaryPageActiveSprite != null)
			{
				SecondaryPageActiveSprite.SetActive(true);
			}

			foreach(VIPPackageRow package in PackageRows)
			{
				(package as VIPPackageRowWithPages).Border.color = new Color(151f/255f, 61f/255f, 173f/255f);
			}
		}
	}

	/// <summary>
	/// Populate the dialog with the right packages for the user.
	/// </summary>
	public override void Populate(int tierIndex, VIPConfig config)
	{
		// With a null config or null tiers, nothing is changed, including Populated.
		if (config == null || config.Tiers == null)
		{
			return;
		}
		
		Config = config;
		
		// This clamps the tier into range. With 5 tiers, -1 becomes 0 and 7 becomes 4.
		if (tierIndex < 0)
		{
			tierIndex = 0;
		}
		else if (tierIndex >= config.Tiers.Length)
		{
			tierIndex = config.Tiers.Length - 1;
		}
		
		List<PurchasePackage> packages = PlatformConstants.PurchaseManager.GetPackagesForPage(Page, 6);
		// Subtracting p1 from p2 sorts by descending price, so the cheapest package ends up last.
		packages.Sort((p1, p2) => p2.Price - p1.Price);
		VIPTier vipTier = config.Tiers[tierIndex];
		
		Sale activeSale = SaleManager.Instance.ActiveSale;
		// A sale counts only when one is active and at least one fetched package carries the Sale
		// modifier.
		bool interstitialSaleAvailable = activeSale != null && packages.Exists(package => package.Modifier == PurchasePackage.PackageModifier.Sale);
		if (SaleContainer != null)
		{
			SaleContainer.SetActive(interstitialSaleAvailable);
		}
		
		// Sanity check that for each tier only the correct numebr of packages are defined.
		if (PackageRows.Length != packages.Count)
		{
			// Rows and packages are paired by index below, so a count mismatch stops the method
			// before any row is filled.
			throw new InvalidOperationException("VIPConfig tier " + tierIndex + " has " + (packages.Count) + " packages defined but the UI supports " + PackageRows.Length);
		}
		
		// Use the cheapest package to determine our base rate
		PurchasePackage puchasePackageForBaseValue = packages[packages.Count-1];
		// The main page reads the "Base_Credits" grant. Other pages read "Base_" plus
		// ResourceConfig.ResourceName, or keep Credits if that config is null.
		string resourceName = "Credits";

		if(Page != "MainPage")
		{
			ResourceConfig resourceConfig = PlatformConstants.GetConfig<ResourceConfig>();
			if(resourceConfig != null)
			{
				resourceName = resourceConfig.ResourceName;
			}
		}

		float resourceBase = (float)puchasePackageForBaseValue.GetGrantValue("Base_" + resourceName);
		// Price is divided by 100 to get the base rate. For example, a base grant of 1000 at a
		// price of 499 gives 1000 / 4.99 ≈ 200.4.
		float resourcesPerDollarBase = resourceBase / (puchasePackageForBaseValue.Price / 100f);
		
		for (var i = 0; i < PackageRows.Length; i++)
		{
			var package = packages[i];
			// The final argument tells the row whether it is on the main page.
			if(Page == "MainPage")
			{
				(PackageRows[i] as VIPPackageRowWithPages).Populate(package, config, resourcesPerDollarBase, interstitialSaleAvailable, true);
			}
			else
			{
				(PackageRows[i] as VIPPackageRowWithPages).Populate(package, config, resourcesPerDollarBase, interstitialSaleAvailable, false);
			}
			
			// This guard stops repeated Populate calls from subscribing OnBuyClick again, which
			// would make one click fire the handler several times.
			if (!Populated)
			{
				PackageRows[i].OnBuyClick += OnBuyClick;
			}
		}

		// The headers are reset to the non-sale state first, so switching to a page without a sale
		// restores the normal header.
		if(SaleHeader != null && Header != null)
		{
			Header.SetActive(true);
			SaleHeader.SetActive(false);
		}
		
		// With both headers present, the discount goes in the sale header and the sale container
		// is hidden. Otherwise the discount and the remaining time go in the sale container, which
		// is moved into place.
		if (interstitialSaleAvailable)
		{
			if(SaleHeader != null && Header != null)
			{
				Header.SetActive(false);
				SaleHeader.SetActive(true);

				// PercentageDiscount is a fraction; 0.25 is shown as "25%".
				SaleHeaderPercentageDiscount.text = string.Format("{0}%", SaleManager.Instance.ActiveSale.PercentageDiscount * 100f);

				if (SaleContainer != null)
				{
					SaleContainer.SetActive(false);
				}
			}
			else
			{
				if (SalePercentageDiscount != null)
				{
					SalePercentageDiscount.text = string.Format("{0}%", SaleManager.Instance.ActiveSale.PercentageDiscount * 100f);
				}
				
				string timeRemaining = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
				if (SaleTimeTitleText != null)
				{
					// Both time labels are hidden when the formatted remaining time is null or
					// empty.
					SaleTimeLeftText.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
					SaleTimeTitleText.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
					
					if (SaleTimeLeftText.gameObject.activeSelf)
					{
						SaleTimeLeftText.text = timeRemaining;
					}
				}

				// move the sale container in the VIP coin tile from the safe tes.
				if (SaleContainer != null)
				{
					SaleContainer.transform.localScale = new Vector3(VIPStackingSaleIconScale, VIPStackingSaleIconScale, 1f); // reuse the variables from VIPStacking
					SaleContainer.transform.localPosition = new Vector3(VIPStackingSaleIconX, VIPStackingSaleIconY, SaleContainer.transform.localPosition.z);
				}
			}

			// remove the main card, sale container is displayed inside a nicely positioned card
			if (CardContainer != null)
			{
				CardContainer.gameObject.SetActive(false);
			}

			// add a card to the left of the banner and stack the VIP Points header on top, tying in the VIP theme better
			if (UserManager.Instance.GetExperiment("AddsToVIP") > 0)
			{
				InitVIPCardIcon(vipTier);

				// move the sale container in the VIP coin tile from the safe tes.
				if (SaleContainer != null)
				{
					SaleContainer.transform.localScale = new Vector3(VIPStackingSaleIconScale, VIPStackingSaleIconScale, 1f);
					SaleContainer.transform.localPosition = new Vector3(VIPStackingSaleIconX, VIPStackingSaleIconY, SaleContainer.transform.localPosition.z);
				}
			}
			// The stacking banner needs both the experiment and a tier above the first; in every
			// other sale case it is hidden.
			if (UserManager.Instance.GetExperiment("AddsToVIP") > 0 && tierIndex > 0)
			{
				// VIP tier for handling VIP points on top of the discount banner ontop of the sale discount
				if (VIPStacking != null)
				{
					VIPStacking.SetActive(true);
					
					if (VIPStackingIcon != null)
					{
						VIPStackingIcon.SetSprite(vipTier.Name);
					}
					
					if (VIPStackingAmount != null)
					{
						// CreditBonusPercent is a fraction; 0.1 is shown as "10% CREDITS".
						VIPStackingAmount.text = (vipTier.CreditBonusPercent*100f)+"% CREDITS";
					}
				}
			}
			else if(VIPStacking != null)
			{
				VIPStacking.SetActive(false);
			}
		}
		else
		{
			// remove the extra banner addon
			if (VIPStacking != null)
			{
				VIPStacking.SetActive(false);
			}
			InitVIPCardIcon(vipTier);
		}
		
		if (LevelNameText != null)
		{
			LevelNameText.text = vipTier.Name.ToUpper() + " VIP";
		}
		
		double points = VIPUserEx.GetVIPPoints(UserManager.Instance.User);
		if (PointsText != null)
		{
			PointsText.text = string.Format("{0:n0}", points);
		}
		
		// This stays 0 at the top tier, so the remaining-points text is hidden there and the next
		// tier is read only when one exists.
		double pointsRemaining = 0;
		if (tierIndex + 1 < config.Tiers.Length)
		{
			// Points are truncated to int. For example, a next requirement of 5000 with 3200.7
			// points gives 1800.
			pointsRemaining = config.Tiers[tierIndex + 1].PointRequirement - (int)points;
		}
		
		if (PointsRemainingText != null)
		{
			if (pointsRemaining == 0)
			{
				PointsRemainingText.gameObject.SetActive(false);
			}
			else
			{
				VIPTier nextTierConfig = config.Tiers[tierIndex+1];
				PointsRemainingText.text = string.Format("Just {0:n0} more points to {1} VIP", pointsRemaining, nextTierConfig.Name);
			}
		}
		
		// This is set only when the method runs to completion, so a thrown mismatch leaves later
		// calls subscribing buy clicks again.
		Populated = true;
	}
}
