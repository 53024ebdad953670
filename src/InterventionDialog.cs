/*
 * Shows the panel for an intervention's type, fills its text and wires the OK button. Init is
 * called after creation: it hides the three panels, enables one, and adds click handlers that
 * close the dialog and, depending on type, grant credits or open the purchase dialog.
 */
using Engine;
using System;
using UnityEngine;

public class InterventionDialog : DialogView  
{
	public GenericButton OKButton;
	public GameObject Sale;
	public GameObject XP;
	public GameObject Bonus;
	public tk2dTextMesh SaleText;
	public tk2dTextMesh XPText;
	public tk2dTextMesh XPDuration;
	public tk2dTextMesh BonusText;


	public void Init(Intervention intervention)
	{
		StatsManager.Instance.LogEvent("CRMInterventionDialogView", new System.Collections.Generic.Dictionary<string, object>() { {"Type",intervention.Type.ToString() } });
		if(Sale != null)
			Sale.SetActive(false);

		if(XP != null)
			XP.SetActive(false);

		if(Bonus != null)
			Bonus.SetActive(false);

		if(intervention.Type == InterventionType.Sale)
		{
			if(Sale != null)
				Sale.SetActive(true);

			if(SaleText != null)
				SaleText.text = "+"+intervention.Sale.PercentageDiscount*100f+"%";

			OKButton.SetText("GET CREDITS");
		}
		else if (intervention.Type == InterventionType.XP)
		{
			if(XP != null)
				XP.SetActive(true);

			if(XPText != null)
				XPText.text = (intervention.XP.XPMultiplier*100d).ToString()+"% XP";

			if(XPDuration != null && UserManager.Instance.User.Dates.ContainsKey("InterventionXPEnd"))
			{
				// Rounds up partial hours, so 90 minutes left shows "2 hours". This needs
				// "InterventionXPEnd", which Fire may not have set, so it is checked first.
				int hours = (int)Math.Ceiling((UserManager.Instance.User.Dates["InterventionXPEnd"]-DateTime.UtcNow).TotalHours);
				XPDuration.text = "Ends in "+hours.ToString()+" hours";
			}

			OKButton.SetText("THANKS!");
		}
		else
		{
			if(Bonus != null)
				Bonus.SetActive(true);

			if(BonusText != null)
				BonusText.text = Util.CreditFormat(intervention.Credits);

			OKButton.SetText("THANKS!");
		}

		// Close is attached first, and the type-specific handlers below run after it on the same
		// click.
		OKButton.gameObject.GetComponent<tk2dUIItem>().OnClick += Close;

		if(intervention.Type == InterventionType.BonusCredits)
		{
			OKButton.gameObject.GetComponent<tk2dUIItem>().OnClick += () => 
			{
				GrantCredits(intervention.Credits);
			};
		}

		if(intervention.Type == InterventionType.Sale)
		{
			UILogic ui = FindObjectOfType<UILogic>();
			if(ui != null)
			{
				OKButton.gameObject.GetComponent<tk2dUIItem>().OnClick += () => 
				{
					ui.ShowPurchaseDialog("InterventionDialog");
				};
			}
		}
	}

	/// <summary>
	/// Adds the credits to the user and records the inflow. It also stamps InterventionEnd, which
	/// lets Intervention.Fire start a new intervention afterwards.
	/// </summary>
	private void GrantCredits(double credits)
	{
		Resource res = new Resource()
		{
			Name = "Credits",
			Count = credits
		};
		UserManager.Instance.User.UpdateResource(res);
		UserManager.Instance.TrackInflow("CRMDialog", res.Count);
		UserManager.Instance.User.Dates["InterventionEnd"] = DateTime.UtcNow;
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip);
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip);
	}
}
