/*
 * Handles purchases for the Apple store. InitPackages only marks the platform initialised.
 * VerifyPurchase matches a receipt to a recent attempt by product id and sends it to the backend,
 * and under strict granting completion waits until the server accepts it.
 */
using Assets.Payments;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using Talvirio.Api.Requests;
using Engine;

namespace Assets.Payments
{
	public class IOSPaymentPlatform : PaymentPlatform
	{
		public IOSPaymentPlatform ()
		{
			RecentAttempts = new List<PurchaseAttempt>();
		}

		#region PlatformPurchase stuff

		/// <summary>
		/// Attempts waiting for verification. VerifyPurchase matches them by platform id, and every
		/// verification callback removes them.
		/// </summary>
		private List<PurchaseAttempt> RecentAttempts
		{
			get;
			set;
		}

		public override void DoGameStartActions ()
		{
		}

		public override void InitPackages(string[] packageIds)
		{
			UnityEngine.Debug.Log("Initializing packages: [" + string.Join(", ", packageIds) + "]");
			DidInit = true;
		}

		public override void Purchase(PurchaseAttempt attempt)
		{
		}
		
		#endregion
		
		#region Helper methods

		private void VerifyPurchase(string receipt, string product)
		{
			// Verify payment by sending over the actual receipt

			PurchaseAttempt attempt = RecentAttempts.FirstOrDefault(a => a.Package.PlatformId == product);

			if (attempt == null)
			{
				UnityEngine.Debug.Log("No recent attempt to verify against");
			}
			else
			{
				PurchasePackage package = attempt.Package;
				// Credits and VIP points are read only for the verification stats.
				double quantity = package.GetGrantValue("Credits");
				double vipPoints = package.GetGrantValue("VIPPoints");
				// The product id sent is the one from the receipt, which equals the matched
				// package's platform id.
				var request = new VerifyApplePurchaseRequest() { ProductId = product, Receipt = receipt, Price = package.PriceInDollars };

                // Marquee stat info
                if (MarqueeRewardsManager.Instance.IsFeatureEnabled() && MarqueeRewardsManager.Instance.IsLinked())
                {
                    request.MarqueePlayerId = MarqueeRewardsManager.Instance.LinkedAccount.PlayerId;
                }
				
				// Success completes the attempt only under strict granting. The other two
				// callbacks mark the purchase invalid and report Fake or Unknown; all three remove
				// the attempt.
				var handler = new Talvirio.Api.TalvirioHandler((response) =>
				{
					RecentAttempts.Remove(attempt);
					if (UserManager.Instance.StrictPurchaseGranting())
					{
						attempt.TriggerComplete();
					}
					StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Real, attempt);
				},
				(e) =>
				{
					RecentAttempts.Remove(attempt);
					UserManager.Instance.MarkInvalidPurchase();
					StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Fake, attempt);
				},
				(e) =>
				{
					RecentAttempts.Remove(attempt);
					UserManager.Instance.MarkInvalidPurchase();
					StatsManager.Instance.TrackPurchaseVerification(package.PlatformId, quantity, package.Price, vipPoints, PurchaseVerificationResult.Unknown, attempt);
				});

				Talvirio.Api.TalvirioCore.Api.VerifyApplePurchase(request, handler);
			}
		}
		
		#endregion
	}
}
