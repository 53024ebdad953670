/*
 * Handles in-app purchases on Google Play. InitPackages sets up the store once per process and
 * requests product data. Purchases are recorded as potentially unconsumed before they go to the
 * store. Receipts from the verification event are matched to a recent attempt and sent to the
 * backend. ConsumeLeftoverItems consumes and grants bought-but-unconsumed items once DidInit and
 * ExperimentsLoaded are both set, and a ten-second polling coroutine keeps retrying the product
 * load when online or consuming leftovers when offline. Under strict granting a purchase completes
 * only after server verification; otherwise it completes as soon as the store reports success.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Payments;
using Newtonsoft.Json;
using Prime31;
using UnityEngine;
using Engine;


namespace Assets.Payments
{
	public class GooglePaymentPlatform : PaymentPlatform
	{
		/// <summary>
		/// Static: set when the game-start actions run, and shared by every instance.
		/// </summary>
		private static bool ExperimentsLoaded = false;
		/// <summary>
		/// Ensures each instance starts only one PollInitPackages coroutine.
		/// </summary>
		private bool m_pollingStarted;
		/// <summary>
		/// Static, so store initialisation and the subscription to the verification event happen
		/// once per process. Each extra subscription would run the verification handler again for
		/// every receipt.
		/// </summary>
		private static bool didInitConfig;
		/// <summary>
		/// Lets ConsumeLeftoverItems run once. That method clears it on entry, and each
		/// InitPackages call sets it again.
		/// </summary>
		private bool m_canConsume = true;

		public GooglePaymentPlatform()
		{
			RecentAttempts = new List<PurchaseAttempt>();
		}

		#region PlatformPurchase stuff

		/// <summary>
		/// Purchases waiting for a verification receipt. They are looked up by platform id and
		/// removed in every verification callback.
		/// </summary>
		private List<PurchaseAttempt> RecentAttempts
		{
			get;
			set;
		}

		public override void ReceiveIAPProducts(List<IAPProduct> products)
		{
			// The base handling runs first. The leftover check and the polling start only when a
			// non-null product list arrived.
			base.ReceiveIAPProducts(products);
			if (products != null)
			{
				CheckIfReadyToConsumeLeftoverItems();

				if (!m_pollingStarted)
				{
					// We poll for our leftover items because GooglePlay sometimes doesn't
					// have the products immediately available, even if the user buys them.
					UnityRunner.Instance.StartCoroutine(PollInitPackages());
					m_pollingStarted = true;
				}
			}
		}

		public override void DoGameStartActions()
		{
			// Experiments are marked loaded first, so the check succeeds if DidInit is already
			// set.
			ExperimentsLoaded = true;
			CheckIfReadyToConsumeLeftoverItems();
		}
			
		public void CheckIfReadyToConsumeLeftoverItems()
		{
			if (DidInit && ExperimentsLoaded)
			{
				ConsumeLeftoverItems();
			}
		}

		public override void InitPackages(string[] packageIds)
		{
			Debug.Log("Initializing packages: [" + string.Join(", ", packageIds) + "]");
			if(!didInitConfig)
			{
				GooglePaymentConfig paymentConfig = PlatformConstants.GetConfig<GooglePaymentConfig>();
				if (paymentConfig != null)
				{
					IAP.init(paymentConfig.StoreKey);

					GoogleIAB.init(paymentConfig.StoreKey);
				}
				GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += GoogleIABManager_purchaseCompleteAwaitingVerificationEvent;
				didInitConfig = true;
			}
			m_canConsume = true; // allow this to run one more time
			// The same ids are passed for both id arguments. ReceiveIAPProducts is the callback,
			// so each response leads back to the leftover check.
			IAP.requestProductData(packageIds, packageIds, ReceiveIAPProducts);
		}

		public IEnumerator PollInitPackages()
		{
			// Set up polling in case packages did not load from GooglePlay.
			while (true)
			{
				// Waits ten seconds before each check, so the first retry comes ten seconds after
				// polling starts.
				yield return new WaitForSeconds(10);
				// Do not poll in offline mode
				if (Application.internetReachability != NetworkReachability.NotReachable)
				{
					UnityRunner.Instance.StartCoroutine(RetryInitPackages());
				}
				else
				{
					// When offline, only leftovers are processed. This does nothing unless a later
					// InitPackages call has reset m_canConsume.
					ConsumeLeftoverItems();
				}
			}
		}

		public override void Purchase(PurchaseAttempt attempt)
		{
			// Recorded so the verification event can find this attempt by its platform id.
			RecentAttempts.Add(attempt);
			List<Resource> resourceGrants = attempt.Package.CalculateAllResourcesGranted();
			string platformId = attempt.Package.PlatformId;
            // Make sure we remove any other potential unconsumed skus, for consistency
			if (UserManager.Instance.User.PotentiallyUnconsumedSkus.ContainsKey(platformId))
			{
				// Without this removal, the Add below would throw an ArgumentException for a sku
				// that is already in the dictionary.
				UserManager.Instance.User.PotentiallyUnconsumedSkus.Remove(platformId);
			}
			// This is for the case we go offline while this purchase is processing.
			UserManager.Instance.User.PotentiallyUnconsumedSkus.Add(platformId, new LeftOverPurchase() { Name = attempt.Package.Name, Price = (float)attempt.Package.Price, ResourceGrants = resourceGrants });
			// Strict mode is read once before the store call, so the success callback uses the
			// setting that was in force when the purchase started.
			bool strictMode = UserManager.Instance.StrictPurchaseGranting();

			// Make the request.
			/// If the user purchases the product, the product.receipt variable will contain a JSON formatted string holding
			/// the receipt and the signature.
			IAP.purchaseConsumableProduct(platformId, (success, transactionResult) =>
				{
					if (success)
					{
						if (!strictMode)
						{
							attempt.TriggerComplete();
						}
						// For non-strict-mode: Do not follow through with prompting restore in case of total failure below; optimistically assume stuff succeeded
						if (UserManager.Instance.User.PotentiallyUnconsumedSkus.ContainsKey(platformId))
						{
							// Success clears the unconsumed record, so the leftover loop will not
							// build a package from it again.
							UserManager.Instance.User.PotentiallyUnconsumedSkus.Remove(platformId);
						}
						// We don't actually need to attempt verification here, as we
						// will get verification in GoogleIABManager_purchaseCompleteAwaitingVerificationEvent
					}
					else
					{
						// On failure the record in PotentiallyUnconsumedSkus stays, so
						// ConsumeLeftoverItems can still pick up this sku later.
						attempt.TriggerError(transactionResult);
						
						// Something went wrong requesting IAP items from Google, retry shortly.
						UnityRunner.Instance.StartCoroutine(RetryInitPackages());
					}
				});
		}
		
		/// <summary>
		/// Walks the store's list of purchased items. Each package is rebuilt from the saved
		/// LeftOverPurchase if one exists, or else taken from the catalogue. The item is then
		/// consumed and, outside strict mode, granted through a new attempt whose source is
		/// "LeftOver".
		/// </summary>
		private void ConsumeLeftoverItems()
		{
			// this SDK method will populate its internal list with any unconsumed products
			// All we have to do now is to just loop over them and consume them
			if (!m_canConsume) {
				return;
			}
			// Prevent from being hit multiple times
			m_canConsume = false;

			User user = UserManager.Instance.User;

			foreach (GooglePurchase purchase in IAP.androidPurchasedItems)
			{
                PurchasePackage package;
                // A saved record takes precedence over the catalogue because it holds the name,
                // price and grants as they were when the purchase started.
                if (user.PotentiallyUnconsumedSkus.ContainsKey(purchase.productId))
                {
                    // Here, we manually build this leftover package, and the
                    // critical aspects of it are the price, name, and resourcegrants.
                    // Each is attached to the unconsumed sku.
                    LeftOverPurchase potentialLeftOverPurchase = user.PotentiallyUnconsumedSkus[purchase.productId];
                    package = PurchasePackageFactory.BuildLeftOverPackage(potentialLeftOverPurchase.Name, purchase.productId, potentialLeftOverPurchase.Price, potentialLeftOverPurchase.ResourceGrants);
					// On removing the unconsumed sku, we will either consume it now or grant it (not both)
                    user.PotentiallyUnconsumedSkus.Remove(purchase.productId);
                } else {
					// Here, we are just going to grant the purchase as if it was not left over
					package = PlatformConstants.PurchaseManager.GetPackageByPlatformId(purchase.productId);
                }

                if (package == null)
                {
					// If there is a purchase that doesn't exist in the catalogue, we
					// just need to consume it to clear the queue and stop checking for it,
					// rendering this loop unable to complete if that item doesn't exist.
					GooglePurchase purchaseCopy = purchase;	// Have to do this because closures won't work on foreach loop variables
					IAP.purchaseConsumableProduct (purchaseCopy.productId, (success, transactionResult) => {
						Debug.Log("Could not find package for " + purchaseCopy.productId + " but consuming it anyways to clear the queue.");
					});
					GoogleIAB.consumeProduct(purchaseCopy.productId);
                    continue;
                }

				IAP.purchaseConsumableProduct(package.PlatformId, (success, transactionResult) =>
				{
					if (success)
					{
						Debug.Log("Consumed product after-the-fact successfully: " + transactionResult);
					}
					else
					{
						Debug.Log("Failed to consume product after-the-fact successfully: " + package.PlatformId + " " + transactionResult);
					}
				});
				// The consume call is made right after the purchase call starts, without waiting
				// for its callback.
				GoogleIAB.consumeProduct(package.PlatformId);
                // A fresh attempt carries the rebuilt package so that TriggerComplete can grant
                // it.
                PurchaseAttempt attempt = new PurchaseAttempt();
                attempt.Package = package;
                attempt.Source = "LeftOver";
                attempt.Detail = string.Empty;

                if (!UserManager.Instance.StrictPurchaseGranting())
                {
                    attempt.TriggerComplete();
                }
			}
		}
		
		// Handler for verifying purchases
		private void GoogleIABManager_purchaseCompleteAwaitingVerificationEvent(string data, string signature)
		{
			// Each check below logs and returns, so a malformed receipt is dropped without being
			// verified.
			if (data == null)
			{
				Debug.LogError("No receipt returned to verify");
				return;
			}

			// The receipt data is JSON. Only its productId field is read here, and the full string
			// is forwarded for verification.
			Dictionary<string, object> meta = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

			if (!meta.ContainsKey("productId"))
			{
				Debug.LogError ("Receipt is missing productId");
				return;
			}
				
			// The "as string" cast gives null for a productId that is not a string, and the next
			// check rejects that.
			string product = meta["productId"] as string;
			if (product == null)
			{
				Debug.LogError ("productId on returned receipt is null");
				return;
			}			

			VerifyGooglePurchase(data, signature, product);
		}

		private void VerifyGooglePurchase (string data, string signature, string product)
		{
            // Takes the earliest recent attempt with the same platform id, so if one product was
            // bought twice, the older attempt is matched first.
            PurchaseAttempt attempt = RecentAttempts.FirstOrDefault(a => a.Package.PlatformId == product);
			if (attempt == null)
			{
				Debug.Log("No recent attempt to verify against");
			}
			else
			{
				
				PurchasePackage package = attempt.Package;
				double quantity = package.GetGrantValue("Credits");
				double vipPoints = package.GetGrantValue("VIPPoints");

				// Send data to Talvirio for verification
				var request = new Talvirio.Api.Requests.VerifyGooglePurchaseRequest()
				{
					ProductId = package.PlatformId,
					Receipt = data,
					Signature = signature,
					Price = package.PriceInDollars
				};

                // Marquee stat info
                if (MarqueeRewardsManager.Instance.IsFeatureEnabled() && MarqueeRewardsManager.Instance.IsLinked())
                {
                    request.MarqueePlayerId = MarqueeRewardsManager.Instance.LinkedAccount.PlayerId;
                }

				// Every callback removes the attempt, so each receipt resolves one attempt
				// whatever the outcome. Success completes it under strict granting. Both failure
				// paths mark the purchase invalid and report Fake or Unknown.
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

				Talvirio.Api.TalvirioCore.Api.VerifyGooglePurchase(request, handler);
			}
		}
		#endregion
	}
}
