/*
 * Builds a page of debug actions: cache clearing, a receipt flag toggle, a thrown exception, frame
 * rate caps, memory and download stress loops, a deep link test, clearing a stored password and
 * claiming a promo code. All rows are built once in the constructor, and each button does its work
 * in its handler when clicked. The promo claim replies through one of three callbacks that only
 * write to the Unity log. Draw refreshes BundleTrackerEnabled from the scene on every call before
 * drawing the rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Talvirio.Api;
using Talvirio.Api.Responses;

public class AdminMiscPage : AdminPage {
	private const string MISC_TITLE = "Misc";

	private List<List<AdminElement>> Rows;
	/// <summary>
	/// Kept as a field so the objects added by the memory buttons stay reachable and accumulate
	/// across clicks.
	/// </summary>
	private List<Engine.User> memSpamUsers = new List<Engine.User>();
	private List<WWW> toDispose = new List<WWW>();
	private bool BundleTrackerEnabled;
	/// <summary>
	/// Incremented on every stress request and passed as the cache version, so no two requests
	/// share a version.
	/// </summary>
	private int wwwCount = 0;
	
	public AdminMiscPage(AdminController controller) : base(controller) {
		Rows = new List<List<AdminElement>>();
		
		Rows.Add(new List<AdminElement> {
			new AdminElement(AdminElementType.BUTTON, 
				text: "Clear Asset Cache", 
				handler: (AdminElement element) =>
			 	{
			 		// File.Delete does not throw for a missing file, so this button can be clicked
			 		// repeatedly.
			 		File.Delete(Application.persistentDataPath + "/Bundles.bytes");
			 		File.Delete(Application.persistentDataPath + "/Game.bytes");
					Caching.ClearCache();
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "CLEAR ALL CACHES AND QUIT", 
				handler: (AdminElement element) =>
			 	{
					// Same clearing as the button above, followed by Application.Quit, which has
					// no effect in the editor.
					Caching.ClearCache();
			 		File.Delete(Application.persistentDataPath + "/Bundles.bytes");
			 		File.Delete(Application.persistentDataPath + "/Game.bytes");
			 		Application.Quit();
				}
			)
		});
		
		Rows.Add(new List<AdminElement> {
			new AdminElement(AdminElementType.BUTTON, 
				text: "Toggle Download Text HUD (" + (BundleTrackerEnabled ? "On" : "Off") + ")", 
				handler: (AdminElement element) => 
				{
					element.Text = "Toggle Download Text HUD (" + (BundleTrackerEnabled ? "On" : "Off") + ")";
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "Toggle Bad Receipt (" + (PlatformConstants.PurchaseManager.PaymentPlatform.forceBadReceiptDebugFlag ? "On" : "Off") + ")", 
				handler: (AdminElement element) => 
				{
					// The label is rebuilt from the flag after the toggle, so it shows the state
					// the purchase manager actually holds.
					PlatformConstants.PurchaseManager.ToggleBadReceipt();
					element.Text = "Toggle Bad Receipt (" + (PlatformConstants.PurchaseManager.PaymentPlatform.forceBadReceiptDebugFlag ? "On" : "Off") + ")";
				}
			),
            new AdminElement(AdminElementType.BUTTON,
                text: "Throw Exception",
                handler: (AdminElement element) =>
                {
                    // Thrown inside a handler, so it propagates out of DrawElements during the GUI
                    // pass.
                    throw new Exception("Test Exception");
                }
            )
        });
		
		Rows.Add(new List<AdminElement> {
			new AdminElement(AdminElementType.BUTTON, 
				text: "FPS 1", 
				handler: (AdminElement element) =>
				{
					// Each FPS button sets Application.targetFrameRate to its value, which holds
					// until another button changes it.
					Application.targetFrameRate = 1;
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "FPS 5", 
				handler: (AdminElement element) =>
				{
					Application.targetFrameRate = 5;
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "FPS 15", 
				handler: (AdminElement element) =>
				{
					Application.targetFrameRate = 15;
				}
			),			
			new AdminElement(AdminElementType.BUTTON, 
				text: "FPS 30", 
				handler: (AdminElement element) =>
				{
					Application.targetFrameRate = 30;
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "FPS 60", 
				handler: (AdminElement element) =>
				{
					Application.targetFrameRate = 60;
				}
			)
		});		
		
		Rows.Add(new List<AdminElement> {
			new AdminElement(AdminElementType.BUTTON, 
				text: "Memory Crash", 
				handler: (AdminElement element) =>
				{
					// Each click adds 10000 users that are never removed, so memory use grows with
					// every press.
					for (int i = 0; i < 10000; i++) 
					{
						memSpamUsers.Add(new Engine.User());
					}
				}
			)
		});
		
		Rows.Add(new List<AdminElement> {
			new AdminElement(AdminElementType.BUTTON, 
				text: "Memory Crash", 
				handler: (AdminElement element) =>
				{
					for (int i = 0; i < 10000; i++) 
					{
						memSpamUsers.Add(new Engine.User());
					}
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "WWW Crash", 
				handler: (AdminElement element) =>
				{
					// Each click makes 1000 requests, two in each of 500 passes, disposing each
					// right after creating it; only the cache version differs between them.
					for (int i = 0; i < 500; i++) 
					{
						string url = "http://staging.example/ClassicSlots/Content/CrossVersionChallengesConfig/V_1.0/CrossVersionChallengesConfig.txt";
						WWW www = WWW.LoadFromCacheOrDownload(url, wwwCount++);

						www.Dispose();							
						
						string bundlePath = "http://staging.example/ClassicSlots/Content/1.33.0/iOS/3x3_1lm_diceandcrowns.unity3d";
						WWW www2 = WWW.LoadFromCacheOrDownload(bundlePath, wwwCount++);
							
						www2.Dispose();
					}
				}
			),
			new AdminElement(AdminElementType.BUTTON, 
				text: "WWW Crash 2", 
				handler: (AdminElement element) =>
				{
					for (int i = 0; i < 500; i++) 
					{
						var www = UnityEngine.Networking.UnityWebRequest.Get("http://staging.example/ClassicSlots/Content/CrossVersionChallengesConfig/V_1.0/CrossVersionChallengesConfig.txt");
						// Same pattern with UnityWebRequest: each request is started with Send and
						// disposed at once, and the asset bundle request gets the next version as
						// a uint.
						www.Send();
						www.Dispose();							
						
						string bundlePath = "http://staging.example/ClassicSlots/Content/1.33.0/iOS/3x3_1lm_diceandcrowns.unity3d";
						UnityEngine.Networking.UnityWebRequest www2 = UnityEngine.Networking.UnityWebRequestAssetBundle.GetAssetBundle(bundlePath, (uint)wwwCount++);
						www2.Send();
						www2.Dispose();
					}
				}
			)
		});

		Rows.Add(new List<AdminElement>{
			new AdminElement(AdminElementType.BUTTON,
			text: "Test Deep Links",
			handler: (AdminElement element) =>
			{
				// Setting the state to OFF closes the admin menu, as the close button does.
				IncentiveManager.Instance.DeepLinkTest();
				controller.State = AdminState.OFF;
			})


			});
		Rows.Add(new List<AdminElement>
		{
			new AdminElement(AdminElementType.BUTTON,
				text: "Reset Zendesk Password",
				handler: (AdminElement element) =>
				{
					// Acts only when the key exists; it then empties the stored password and
					// requests the ticket list again.
					if (UserManager.Instance.User.HasString("ZendeskPassword"))
					{
						UserManager.Instance.User.SetString("ZendeskPassword", string.Empty);
						ZendeskManager.Instance.GetTickets();
					}
				}
			)
		});


		var promoCode = new AdminElement(
			AdminElementType.TEXT_FIELD, text: "ABC123"
		);
	
		Rows.Add(
			new List<AdminElement> {
				promoCode,
				new AdminElement(AdminElementType.BUTTON, 
					text: "Claim Promo Code", 
					handler: (AdminElement element) => { 

						// Reads the promo field at click time. The three callbacks separate
						// success, error and timeout replies.
						TalvirioCore.Api.ClaimPromo(promoCode.Text, new TalvirioHandler( OnPromoSuccess, OnPromoError, OnPromoTimeOut ), -1);
					}
				)
			}
		);
		
		
	}


	private void OnPromoSuccess(ITalvirioResponse obj)
	{
		// Any other response type is logged with its runtime type and ignored.
		if (!(obj is ClaimPromoCodeResponse))
		{
			Debug.LogError("Unrecognized response to ClaimPromo: " + obj.GetType());
			return;
		}

		try
		{
			// Only a "success" reply carries a payload: its JSON is read into PromoCodePayload,
			// and the promo name and payload type are logged. Any other Response is logged as is,
			// and a parsing failure is caught and logged with its stack trace.
			if (((ClaimPromoCodeResponse)obj).Response == "success")
			{
				PromoCodePayload payload = Newtonsoft.Json.JsonConvert.DeserializeObject<PromoCodePayload>(((ClaimPromoCodeResponse)obj).PromoCode.payload);

				Debug.LogError("Promo Code: Redeem " + ((ClaimPromoCodeResponse)obj).PromoCode.promoName + " for " + payload.Type);
			}
			else
			{
				Debug.LogError("Promo Code: " + ((ClaimPromoCodeResponse)obj).Response);
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Promo Code: Parsing Error + " + e.ToString() + " " + e.StackTrace);
		}

	}

	private void OnPromoError(Talvirio.Api.Responses.ErrorResponse obj)
	{
		Debug.LogError("Promo Code: error");
	}

	private void OnPromoTimeOut(Talvirio.Api.Responses.ErrorResponse obj)
	{
		Debug.LogError("Promo Code: time out");
	}
	#region AdminPage Implementation

	protected override string GetTitle() 
	{
		return MISC_TITLE;
	}
	
	protected override void Draw() 
	{
		// Looked up on every draw, so the field follows the tracker text's enabled state from
		// frame to frame.
		var refNote = GameObject.Find("BundleTracker").GetComponent<BundleTracker>();
		
		BundleTrackerEnabled = refNote.gameObject.GetComponent<GUIText>().enabled;
	
		DrawElements(Rows, isScrollable: true);
	}

	#endregion

}
