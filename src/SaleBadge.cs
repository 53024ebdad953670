/*
 * Shows a sale button with the active sale's discount and a wheel or star icon, and opens the
 * purchase dialog when clicked. The button is shown only while a sale is active and the "MainPage"
 * packages include one marked as a sale. A coroutine hides it each second once the sale ends.
 */
using UnityEngine;
using System.Collections;

public class SaleBadge : MonoBehaviour
{
	public tk2dUIItem SaleButton;
	public GameObject Wheel;
	public GameObject Star;
	public tk2dTextMesh SaleTimer;
	public bool LongSalesText = false;

	private UILogic UI {get; set;}
	
	void Start () 
	{
		if (SaleButton != null && SaleButton.gameObject != null)
		{
			Activate();
		}
	}

	public void Activate()
	{
		UI = FindObjectOfType<UILogic>();
		if (SaleButton != null)
		{
			SaleButton.OnClick += UI.UIShowPurchaseDialog;
		}
		InitSaleButton();
	}
	
	public void InitSaleButton()
	{
		if (SaleButton != null)
		{
			SaleButton.gameObject.SetActive(false);
		}
		Sale activeSale = SaleManager.Instance.ActiveSale;
		if (activeSale != null && SaleTimer != null)
		{
			// The discount is formatted as a whole percentage, so 0.25 reads as 25 percent.
			// Spin-wheel sales add "+", and other sales add " BONUS!" when LongSalesText is set.
			SaleTimer.text = string.Format("{0:p0}", activeSale.PercentageDiscount);
			
			if (activeSale.IsActionType(SaleActionType.SpinWheel))
			{
				if (Star != null && Wheel != null)
				{
					Star.gameObject.SetActive(false);
					Wheel.gameObject.SetActive(true);
				}
				SaleTimer.text = SaleTimer.text + "+";
			}
			else
			{
				if (Star != null && Wheel != null)
				{
					Star.gameObject.SetActive(true);
					Wheel.gameObject.SetActive(false);
				}
				if (LongSalesText)
				{
					SaleTimer.text = SaleTimer.text + " BONUS!";
				}
			}
		}
		
		var currentPackages = PlatformConstants.PurchaseManager.GetPackagesForPage("MainPage");
		bool eligibility = SaleManager.Instance.ActiveSale != null && currentPackages.Exists(package => package.Modifier == PurchasePackage.PackageModifier.Sale);
		if (SaleButton != null)
		{
			SaleButton.gameObject.SetActive(eligibility);
		}
		// StartCoroutine needs an active object, so the once-a-second check starts only when this
		// object is active in the hierarchy.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(SaleButtonCheckCoroutine());
		}
	}

	IEnumerator SaleButtonCheckCoroutine()
	{
		while (true)
		{
			if (SaleManager.Instance.ActiveSale == null &&
				SaleButton != null && SaleButton.gameObject != null)
			{
				SaleButton.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(1);
		}
	}
}
