/*
 * Handles in-app purchases for the Amazon store. InitPackages only marks the platform as
 * initialised. A product-data response either schedules a retry or checks whether leftover
 * purchases may be consumed. VerifyAmazonPurchase sends a receipt to the backend for validation
 * and reports the outcome to stats. Leftover handling needs both DidInit and the static
 * ExperimentsLoaded flag to be set.
 */
using System;
using System.Collections.Generic;
using Assets.Payments;
using com.amazon.device.iap.cpt;
using Engine;

namespace Assets.Payments
{
	public class AmazonPaymentPlatform : PaymentPlatform
	{
		/// <summary>
		/// Static, so it is shared by every instance of this platform.
		/// </summary>
		private static bool ExperimentsLoaded = false;

		public AmazonPaymentPlatform ()
		{
			OpenAttempts = new List<PurchaseAttempt>();
		}

		private List<PurchaseAttempt> OpenAttempts
		{
			get;
			set;
		}

		private string UserID
		{
			get;
			set;
		}

		#region PlatformPurchase stuff

		public override void InitPackages(string[] packageIds)
		{
			UnityEngine.Debug.Log("Initializing packages: [" + string.Join(", ", packageIds) + "]");

			// Sets the base-class flag that CheckIfReadyToConsumeLeftoverItems requires.
			DidInit = true;
		}

		public override void DoGameStartActions ()
		{
		}

		private void CheckIfReadyToConsumeLeftoverItems()
		{
			if (DidInit && ExperimentsLoaded)
			{
			}
		}

		private void ConsumeLeftoverItems(GetPurchaseUpdatesResponse response)
		{
		}

		public override void Purchase(PurchaseAttempt attempt)
		{
		}

		private void Amazon_purchaseResponseEvent(PurchaseResponse response)
		{
		}

		private void Amazon_getProductDataResponseEvent(GetProductDataResponse response)
		{
			UnityEngine.Debug.Log("Received Amazon purchase data - status: " + response.Status + " - # items:  " + (response.ProductDataMap != null ? response.ProductDataMap.Count : 0));
			// The status is compared case-insensitively. A null or empty product map counts as a
			// failure, just like a status other than successful, so all three cases take the retry
			// path.
			if (response.Status.ToLower() != "successful" || response.ProductDataMap == null ||
				response.ProductDataMap.Count == 0)
			{
				// Something went wrong requesting IAP items from Amazon, retry shortly.
				UnityEngine.Debug.Log("Received null / empty IAP back from GetProductData; retrying...");
				UnityRunner.Instance.StartCoroutine(RetryInitPackages());
			}
			else
			{
				CheckIfReadyToConsumeLeftoverItems();
			}
		}

		private void HandleUnknownAmazonPurchase(PurchaseReceipt receipt)
		{
		}

		private void VerifyAmazonPurchase(PurchaseReceipt receipt, PurchaseAttempt attempt)
		{
			// A missing receipt or user ID is sent as the literal "none" rather than null, so
			// these fields always carry a value.
			string id = receipt != null && !string.IsNullOrEmpty(receipt.ReceiptId) ? receipt.ReceiptId : "none";
			PurchasePackage package = attempt.Package;
			// The credits and VIP points the package grants are read only to report them in the
			// verification stats below.
			double quantity = package.GetGrantValue("Credits");
			double vipPoints = package.GetGrantValue("VIPPoints");

			var request = new Talvirio.Api.Requests.VerifyAmazonPurchaseRequest()
			{
				ProductId = package.PlatformId,
				UserId = string.IsNullOrEmpty(UserID) ? "none" : UserID,
				ReceiptId = id,
				Price = package.PriceInDollars
			};

			// Marquee stat info
			if (MarqueeRewardsManager.Instance.IsFeatureEnabled() && MarqueeRewardsManager.Instance.IsLinked())
			{
				request.MarqueePlayerId = MarqueeRewardsManager.Instance.LinkedAccount.PlayerId;
			}

			// The first callback handles a verified purchase and, under strict granting, completes
			// the attempt only then. The other two mark the purchase invalid and report it as Fake
			// or Unknown.
			var handler = new Talvirio.Api.TalvirioHandler((response) =>
			{
				if (UserManager.Instance.StrictPurchaseGranting())
				{
					attempt.TriggerComplete();
				}
				StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Real, attempt);
			},
			(e) =>
			{
				UserManager.Instance.MarkInvalidPurchase();
				StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Fake, attempt);
			},
			(e) =>
			{
				UserManager.Instance.MarkInvalidPurchase();
				StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Unknown, attempt);
			});

			Talvirio.Api.TalvirioCore.Api.VerifyAmazonPurchase(request, handler);
		}


		#endregion
	}
}
