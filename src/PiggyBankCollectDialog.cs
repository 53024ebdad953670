/*
 * Offers the current piggy bank for purchase. Init reads the bank and its package and shows the
 * credit amount. It also shows a higher reference value when the package is cheaper, a full or
 * normal pig sprite and the break price, then logs the view with the given source. The OK button
 * starts a purchase executor only when the package grants credits, and the close button logs and
 * closes.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using Holoville.HOTween.Core;
using Assets.Payments;

public class PiggyBankCollectDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh ValueText;
	public tk2dSprite PigSprite;
	public tk2dUIItem OkButton;
	public tk2dUIItem CloseButton;
	public tk2dTextMesh BreakPrice;
	/// <summary>
	/// Set by Init and reused as the domain when the close event is logged.
	/// </summary>
	public string Source;

	public GameObject ValueObject;

	private PiggyBank BankToPurchase;
	private PurchasePackage PiggyBankPackage;


	void Start()
	{
		if (OkButton != null)
		{
			OkButton.OnClick += OkButton_OnClick;
		}

		if (CloseButton != null)
		{
			CloseButton.OnClick += CloseButton_OnClick;
		}

	}

	public void Init( string source )
	{
		BankToPurchase = PiggyBankManager.Instance.GetCurrentPiggyBank();
		PiggyBankPackage = PiggyBankManager.Instance.GetCurrentPiggyBankPackage();

		double quantity = PiggyBankPackage.GetGrantValue("Credits");
		DescriptionText.text = Util.CreditFormat( quantity );

		// Reference price for the same credits bought normally; the value label appears only when
		// the package costs less than this.
		float originalPrice = PurchaseUtils.CalculateOriginalPrice("Credits", (float)quantity);

		if ( ValueObject != null && ValueText != null)
		{
			if ( PiggyBankPackage.Price < originalPrice )
			{
				ValueObject.SetActive(true);
				ValueText.text = PurchaseUtils.SimplePriceFormat(originalPrice, true);
			}
			else
			{
				ValueObject.SetActive(false);
			}
		}

		if ( PigSprite != null )
		{
			if ( PiggyBankManager.Instance.IsPiggyBankFull() )
			{
				PigSprite.SetSprite( "piggybank_full" );
			}
			else
			{
				PigSprite.SetSprite( "piggybank_normal" );
			}
		}

		if ( OkButton != null )
		{
			GenericButton buttonText = OkButton.GetComponent<GenericButton>();

			// Price is in cents, so 299 reads "Break Now for $2.99".
			string okMessage = "Break Now for " + string.Format("${0:0.00}", ( PiggyBankPackage.Price / 100f ));

			if ( buttonText != null )
			{
				buttonText.SetText( okMessage );

				// A gray button marks an empty bank, and OkButton_OnClick likewise does nothing
				// when the package grants no credits.
				buttonText.SetBackground( quantity > 0 ? "ui_button_chrome_green" : "ui_button_chrome_gray" );
			}

			if ( BreakPrice != null )
			{
				BreakPrice.text = okMessage;
			}
		}

		Source = source;


		StatsManager.Instance.LogEvent("piggyBankView", new Dictionary<string, object>() { { "bank_type", BankToPurchase.Name }, { "bank_quantity", quantity } });
		if ( UserManager.Instance.GetExperiment("PivDataPipeline") > 0 ) {
			PivStatManager.Instance.LogEvent ("gameplay", "dialog", new Dictionary<string, object>
				{
					{"domain", source},
					{"kingdom", "piggyBank"},
					{"phylum", "open"}
				});
		}

	}
	
	void CloseButton_OnClick()
	{
		// Credits are read again from the package rather than cached from Init.
		StatsManager.Instance.LogEvent("piggyBankClose", new Dictionary<string, object> { { "bank_type", BankToPurchase.Name }, { "bank_quantity", (double)PiggyBankPackage.GetGrantValue("Credits") } });
		if ( UserManager.Instance.GetExperiment("PivDataPipeline") > 0 ) {
			PivStatManager.Instance.LogEvent ("gameplay", "dialog", new Dictionary<string, object>
				{
					{"domain", Source},
					{"kingdom", "piggyBank"},
					{"phylum", "close"}
				});
		}
		Close();
	}
	
	
	void OkButton_OnClick()
	{
		if ( PiggyBankPackage.GetGrantValue( "Credits" ) > 0 )
		{
			UILogic UILogicInstance = UILogic.FindObjectOfType<UILogic>();
			
			if ( UILogicInstance != null )
			{
				Assets.Payments.PurchaseExecutor pd = UILogicInstance.DialogManager.CreateDialog<Assets.Payments.PurchaseExecutor>( "PurchaseExecutor", "DialogPrefabs/" );
				GameObject capturedGO = gameObject;

				// Init runs before the callbacks are attached. Success hides this dialog, and
				// closing the executor closes this one too.
				pd.Init( PiggyBankPackage, "piggybank", string.Empty, true, null );
				pd.OnSuccess += () => 
				{
					if ( capturedGO != null )
					{
						capturedGO.SetActive( false );
					}
				};
				pd.OnClose += Close;
				
				UILogicInstance.DialogManager.Queue( pd, true );

			}
			// Logged whenever the package has credits, even if no UILogic was found to open the
			// purchase.
			StatsManager.Instance.LogEvent("piggyBankClickPackage", new Dictionary<string, object> { { "bank_type", BankToPurchase.Name }, { "bank_quantity", (double)PiggyBankPackage.GetGrantValue( "Credits" ) } });
		}
	}

}
