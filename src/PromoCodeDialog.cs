/*
 * Lets the player redeem a promo code. Init resets the dialog to its input page, and Submit sends
 * the code once. The success callback checks the server answer and the payload's limits, then
 * shows a success page with a claim button, a fail page with a consolation claim, or a fail page
 * with only close. Claiming grants credits or another resource and stamps the claim time in the
 * user's dates, which later once-only and daily checks read. Errors and timeouts show a generic
 * error page.
 */
using System;
using System.Collections.Generic;
using Talvirio.Api;
using Talvirio.Api.Responses;
using Newtonsoft.Json;
using UnityEngine;

public class PromoCodeDialog : DialogView
{
	public tk2dUITextInput InputBox;
	public tk2dUIItem SubmitButton;
	public tk2dUIItem ClaimButton;
	public tk2dUIItem CloseButton;
	public GameObject InputPage;
	public GameObject SuccessPage;
	public GameObject FailPage;
	public tk2dTextMesh SuccessText;
	public tk2dTextMesh FailText;
	public string Source;

	
	/// <summary>
	/// Server answer kept by OnPromoSuccess; ClaimButtonClick reads its code to record the claim
	/// time.
	/// </summary>
	private ClaimPromoCodeResponse Response;
	private string Code;
	/// <summary>
	/// IsValid sets these to the full reward when valid or the consolation reward when not; they
	/// stay empty and zero when IsValid returns early.
	/// </summary>
	private string RewardType;
	private double RewardAmount;
	/// <summary>
	/// Only Init resets this, so each Init allows a single claim request.
	/// </summary>
	private bool RequestSent;
	private const string GenericFailure = "Sorry! This code is invalid or was already claimed.";

	
	
	public void Init(string source)
	{
		StatsManager.Instance.LogEvent("promoCodeDialogView", new Dictionary<string, object>() {{"source", source}});

		Source = source;
		if ( UserManager.Instance.GetExperiment("PivDataPipeline") > 0 ) {
			PivStatManager.Instance.LogEvent ("gameplay", "dialog", new Dictionary<string, object>
				{
					{"domain", source},
					{"kingdom", "promoCode"},
					{"phylum", "open"}
				});
		}

		InputPage.SetActive(true);
		SuccessPage.SetActive(false);
		FailPage.SetActive(false);
		ClaimButton.gameObject.SetActive(false);
		CloseButton.OnClick += CloseButtonClick;
		SubmitButton.OnClick += SubmitButtonClick;
		ClaimButton.OnClick += ClaimButtonClick;
		// OnPromoSuccess treats empty fail text as the sign of a consolation result rather than a
		// hard failure, so it must be cleared here.
		RewardType = string.Empty;
		RewardAmount = 0;
		FailText.text = string.Empty;
		RequestSent = false;
		InputBox.enabled = true;


	}

	void SubmitButtonClick()
	{

		if ( !RequestSent  && !string.IsNullOrEmpty( InputBox.Text ) )
		{
			RequestSent = true;

			StatsManager.Instance.LogEvent("promoCodeRequest", new Dictionary<string, object>
				{
					{ "Code", InputBox.Text}
				});

			TalvirioCore.Api.ClaimPromo( InputBox.Text, new TalvirioHandler(OnPromoSuccess, OnPromoError, OnPromoTimeOut));
		}



	}

	void ClaimButtonClick()
	{
		StatsManager.Instance.LogEvent("promoCodeDialogCollect", new Dictionary<string, object>
			{
				{ "Code", Code},
				{ "Type", RewardType },
				{ "Amount", RewardAmount }
			});

		// The check ignores case, so "Credits" and "CREDITS" both go to the credit balance, and
		// any other type is granted as a named resource.
		if ( RewardType.ToLower() == "credits" )
		{
			UserManager.Instance.User.Credits += RewardAmount;
			UILogic ui = FindObjectOfType<UILogic>();
			if ( ui != null && ui.CurrentSlotMachineUI != null )
			{
				ui.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
			}

			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "promoCode" + Code, RewardAmount);
		}
		else
		{
			UserManager.Instance.User.UpdateResource(new Engine.Resource() {Name = RewardType, Count = RewardAmount});
		}

		// IsValid checks this timestamp for once-only and daily limits on the next redemption.
		UserManager.Instance.User.Dates["PromoCode" + Response.PromoCode.promoCode] = DateTime.UtcNow;
		Close();
	}

	void CloseButtonClick()
	{
		StatsManager.Instance.LogEvent("promoCodeDialogClose", new Dictionary<string, object>());
		if ( UserManager.Instance.GetExperiment("PivDataPipeline") > 0 ) {
			PivStatManager.Instance.LogEvent ("gameplay", "dialog", new Dictionary<string, object>
				{
					{"domain", Source},
					{"kingdom", "promoCode"},
					{"phylum", "close"}
				});
		}
		Close();
	}

	public void ClearButtonPressed()
	{
		InputBox.Text = String.Empty;
	}


	private void OnPromoSuccess(ITalvirioResponse obj)
	{
		InputPage.SetActive(false);
		// A null answer is treated as an invalid code rather than a network error.
		if (obj == null)
		{
			FailPage.SetActive(true);
			ClaimButton.gameObject.SetActive(false);
			CloseButton.gameObject.SetActive(true);
			FailText.text = GenericFailure;
			return;
		}

		if (!(obj is ClaimPromoCodeResponse))
		{
			Debug.LogError("Unrecognized response to ClaimPromo: " + obj.GetType());
			ShowErrorPage();
			return;
		}

		try
		{
			Debug.Log("Promo Code: Redeem " + ((ClaimPromoCodeResponse)obj).PromoCode.promoName);
		}
		catch (Exception e)
		{
			Debug.LogError("Promo Code: Parsing Error + " + e + " " + e.StackTrace);
			ShowErrorPage();
		}

		Response = (ClaimPromoCodeResponse) obj;
		// Any response other than success, in any letter case, shows the generic failure without
		// checking the payload.
		if ( Response.Response.ToLower() != "success" )
		{
			FailPage.SetActive(true);
			ClaimButton.gameObject.SetActive(false);
			CloseButton.gameObject.SetActive(true);
			FailText.text = GenericFailure;

			return;
		}
		// The payload is a JSON string inside the promo record and carries the limits, rewards and
		// messages.
		PromoCodePayload payload = JsonConvert.DeserializeObject<PromoCodePayload>(Response.PromoCode.payload);
		bool valid = IsValid(Response.PromoCode, payload);

		if ( valid )
		{
			SuccessPage.SetActive(true);
			ClaimButton.gameObject.SetActive(true);
			CloseButton.gameObject.SetActive(false);
			SuccessText.text = payload.RewardMessage;
		}
		else
		{
			FailPage.SetActive(true);

			// Non-empty fail text here means IsValid rejected the claim outright, so only close is
			// offered.
			if ( !string.IsNullOrEmpty( FailText.text ) )
			{
				ClaimButton.gameObject.SetActive(false);
				CloseButton.gameObject.SetActive(true);
			}
			else if ( RewardAmount > 0 )
			{
				// A consolation reward picked by IsValid is offered with its own message.
				ClaimButton.gameObject.SetActive(true);
				CloseButton.gameObject.SetActive(false);
				FailText.text = payload.ConsolMessage;
			}
			else
			{
				ClaimButton.gameObject.SetActive(false);
				CloseButton.gameObject.SetActive(true);
				FailText.text = GenericFailure;
			}
				
		}

	}

	private void OnPromoError(ErrorResponse obj)
	{
		StatsManager.Instance.QuickEvent("promoCodeError", false);
		Debug.Log ("PROMO CODE ERROR");
		ShowErrorPage();
	}

	private void OnPromoTimeOut(ErrorResponse obj)
	{
		StatsManager.Instance.QuickEvent("promoCodeTimeOut", false);
		Debug.Log ("PROMO CODE TIMEOUT");
		ShowErrorPage();
	}

	private void ShowErrorPage()
	{
		InputPage.SetActive(false);
		FailPage.SetActive(true);
		ClaimButton.gameObject.SetActive(false);
		CloseButton.gameObject.SetActive(true);
		FailText.text =
			"Sorry! Something went wrong with your promo code request. Please try again later.";
	}

	/// <summary>
	/// Returns true only if every check passes. Along the way it records the code, picks the full
	/// or consolation reward, and writes fail text only for rejections that allow no consolation.
	/// </summary>
	private bool IsValid(PromoCodeResponse promo, PromoCodePayload payload)
	{
		bool valid = true;

		switch (payload.LimitTime)
		{
			// Once-only codes fail for good once any claim time is stored.
			case "Once Only":
				if (UserManager.Instance.User.Dates.ContainsKey("PromoCode" + promo.promoCode))
				{
					FailText.text = GenericFailure;
					return false;
				}
				break;
			case "Daily":
				if (UserManager.Instance.User.Dates.ContainsKey("PromoCode" + promo.promoCode))
				{
					DateTime last = UserManager.Instance.User.Dates[ "PromoCode" + promo.promoCode];
					// Daily codes can be claimed again 24 hours after the last claim, not at a
					// change of calendar day.
					if ((DateTime.UtcNow - last).TotalDays < 1)
					{
						FailText.text = "Sorry! You have already claimed this promo code today.";
						return false;
					}
				}
				break;
			default:
				break;
		}
	
		// The defaults leave an open window: a start of now always passes, and the end defaults to
		// the start of tomorrow in local time.
		DateTime startTime = DateTime.UtcNow;
		DateTime endTime = DateTime.Today + TimeSpan.FromDays(1);
		int y;
		int m;
		int d;
		if (!string.IsNullOrEmpty(promo.startTime))
		{
			// Only the date part of a year-month-day string is read, dropping everything from the
			// T on, so the window starts at midnight of that day.
			string[] parts = promo.startTime.Split(new char[] {'-'});
			Int32.TryParse(parts[0], out y);
			Int32.TryParse(parts[1], out m);
			Int32.TryParse(parts[2].Split(new char[] {'T'})[0], out d);
			startTime = new DateTime(y, m, d);
		}

		if (!string.IsNullOrEmpty(promo.endTime))
		{
			string[] parts = promo.endTime.Split(new char[] {'-'});
			Int32.TryParse(parts[0], out y);
			Int32.TryParse(parts[1], out m);
			Int32.TryParse(parts[2].Split(new char[] {'T'})[0], out d);
			endTime = new DateTime(y, m, d);
			
		}

		if (DateTime.UtcNow < startTime || DateTime.UtcNow > endTime)
		{
			valid = false;
			// An expired code that the user already claimed gets the generic failure with no
			// consolation.
			if (DateTime.UtcNow > endTime && UserManager.Instance.User.Dates.ContainsKey("PromoCode" + promo.promoCode) )
			{
				FailText.text = GenericFailure;
				return false;
			}
		}

		// Only more claims than are available fails, so claimed equal to available still passes.
		if ( promo.claimed > promo.available )
		{
			valid = false;

		}

		switch (payload.LimitUserType)
		{
			case "New":
				// New users are those who installed within one day, and a missing install date
				// counts as now.
				if ((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault( DateTime.UtcNow )).TotalDays > 1)
						{
							valid = false;
						}	
				break;

			case "Payer":
				valid = UserManager.Instance.User.Stats.PayerStatus;
				break;
			case "Nonpayer":
				valid = !UserManager.Instance.User.Stats.PayerStatus;
				break;
			default:
				break;
		}

		Code = promo.promoCode;
		if (valid)
		{
			RewardType = payload.Type;
			RewardAmount = payload.Quantity;

		}
		else
		{

			RewardType = payload.ConsolType;
			RewardAmount = payload.ConsolQuantity;
		}

		return valid;
	}
}
