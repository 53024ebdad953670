/*
 * Describes one offer (sale, XP bonus, RTP adjustment or bonus credits) built from flat config
 * values, and applies it to the current user. IsValid gates by cohort and by any intervention name
 * already stored on the user. Fire records start dates and logs the event, then, when given a UI,
 * pushes the effect into the matching manager and queues an InterventionDialog subject to a
 * cooldown. State is shared through the user's date keys and the stored "Intervention" string.
 */
using System;
using System.Collections.Generic;
using Engine;

public class Intervention
{
	public InterventionType Type;
	public double Credits;
	public BonusXPModifier XP;
	public double RTPAdjustment;
	public Sale Sale;
	public string Cohort;
	public string Name;
	public int Priority;
	public TimeSpan DialogCooldown;
	public TimeSpan Duration;

	/// <summary>
	/// dialogCD is in days and duration in hours. Only the fields for the chosen type are filled,
	/// and an unknown type string leaves Type at its default.
	/// </summary>
	public Intervention(string name, string type, string cohort, int priority, int dialogCD, double xp, int duration, double rtp, double credits, double sale)
	{
		Name = name;
		Cohort = cohort;
		Priority = priority;
		DialogCooldown = TimeSpan.FromDays(dialogCD);


		switch(type)
		{
			case "Sale":
				Type = InterventionType.Sale;
				Duration = TimeSpan.FromHours(duration);
				Sale = new Sale(Name, "sale_text", -1, (float)sale, new List<IModuleDataObject>(), new List<Condition>(), TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromMinutes(30), false, null, SaleActionType.Standard, string.Empty, false);
				break;
			case "XP":
				var selectedMachineNames = new List<String>();
				selectedMachineNames.Add("All");
				Type = InterventionType.XP;
				Duration = TimeSpan.FromHours(duration);
				XP = new BonusXPModifier(selectedMachineNames, xp);
				break;
			case "RTP":
				Type = InterventionType.RTP;
				RTPAdjustment = rtp;
				break;
			case "BonusCredits":
				Type = InterventionType.BonusCredits;
				Credits = credits;
				break;
			default:
				break;
		}
	}

	public bool IsValid()
	{
		User user = UserManager.Instance.User;
		// Once a user has an intervention name stored, only the intervention with that same name
		// stays valid.
		if (user.Strings.ContainsKey("Intervention") && Name != user.Strings["Intervention"])
			return false;
		
		return ConfigManager.Instance.IsValidCohort(Cohort);
	}

	public void Fire(UILogic ui)
	{
		User user = UserManager.Instance.User;
		if(Type != InterventionType.RTP)
		{
			// A new non-RTP intervention starts only if none has started yet or the last one ended
			// after it started. Otherwise the dates and stored name stay as they are, but the
			// effect and dialog below still apply.
			if (!user.Dates.ContainsKey("InterventionStart") || (user.Dates.ContainsKey("InterventionEnd") && user.Dates["InterventionEnd"] > user.Dates["InterventionStart"]))
			{
				StatsManager.Instance.LogEvent("CRMIntervention", new Dictionary<string, object>() { { "Name", Name }, {"Type", Type.ToString()}, {"Churn", Talvirio.RocketNetwork.PayerChurnProbability}, {"MedianWallet", Talvirio.RocketNetwork.MedianWallet}, {"Wallet",user.Credits} });
				user.Dates["InterventionStart"] = DateTime.UtcNow;
				// The XP end date is written only when absent, so a later XP intervention keeps
				// the first end time.
				if(Type == InterventionType.XP && (!user.Dates.ContainsKey("InterventionXPEnd"))) {
					user.Dates["InterventionXPEnd"] = DateTime.UtcNow + Duration;
				}
				// Bonus credits store no name, so they don't tie IsValid to this intervention.
				if(Type != InterventionType.BonusCredits)
					user.Strings["Intervention"] = Name;
			}
		}
		else
		{
			// RTP keeps its own start date and logs only the first time.
			if(!user.Dates.ContainsKey("InterventionRTPStart"))
			{
				user.Dates["InterventionRTPStart"] = DateTime.UtcNow;
				StatsManager.Instance.LogEvent("CRMIntervention", new Dictionary<string, object>() { { "Name", Name }, {"Type", Type.ToString()}, {"Churn", Talvirio.RocketNetwork.PayerChurnProbability}, {"MedianWallet", Talvirio.RocketNetwork.MedianWallet}, {"Wallet",user.Credits} });
			}
		}

		// With a null ui only the dates, stored name and log above change.
		if(ui != null)
		{
			if(Type == InterventionType.Sale)
			{
				SaleManager.Instance.InterventionSale = Sale;
			}
			if(Type == InterventionType.XP)
			{
				ConfigManager.Instance.InterventionXP = XP;
			}
			if(Type == InterventionType.RTP)
			{
				MachineModifierManager.Instance.InterventionModifier = (float)RTPAdjustment;
			}

			if(Type != InterventionType.RTP)
			{
				// With a 1-day cooldown, a dialog last shown 30 hours ago is shown again, but one
				// shown 10 hours ago is not. The fired date is stamped only when a dialog was
				// actually created.
				if(!user.Dates.ContainsKey("InterventionDialogFired") || DateTime.UtcNow - user.Dates["InterventionDialogFired"] > DialogCooldown)
				{
					InterventionDialog dialog = ui.DialogManager.CreateDialog<InterventionDialog>("CRMDialog");
					if(dialog != null)
					{
						dialog.Init(this);
						ui.DialogManager.Queue(dialog);
						UserManager.Instance.User.Dates["InterventionDialogFired"] = DateTime.UtcNow;
					}
				}
			}
		}
	}
}
