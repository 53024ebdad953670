/*
 * Payment platform for Facebook that only marks itself initialised in InitPackages; game-start
 * actions and purchases do nothing.
 */
using Assets.Payments;
using Prime31;
using Talvirio.Api.Requests;
using Newtonsoft.Json;

namespace Assets.Payments
{
	public class FacebookPaymentPlatform : PaymentPlatform
	{
		public FacebookPaymentPlatform ()
		{
		}

		#region PlatformPurchase stuff

		public override void InitPackages(string[] packageIds)
		{
			DidInit = true;
		}

		public override void DoGameStartActions ()
		{
		}

		public override void Purchase(PurchaseAttempt attempt)
		{
		}

		#endregion
	}
}
