// Stand-in for the Prime31 billing plugins (Prime31: IAP, GoogleIAB, GoogleIABManager): a store on
// this machine. It lists the products asked for and answers every purchase unpaid (cancelled by the
// user), unless a test sets IAP.PaysPurchases; a paid purchase stays owned until consumed and raises
// the receipt for verification.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
    }

    public class GooglePurchase
    {
        public string productId;
    }

    public static class IAP
    {
        /// <summary>Set only by a test: purchases are then paid instead of cancelled.</summary>
        public static bool PaysPurchases;

        /// <summary>Purchases made but not consumed yet.</summary>
        public static List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

        public static void init(string androidPublicKey)
        {
        }

        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            var products = new List<IAPProduct>();
            foreach (string sku in androidSkus)
            {
                products.Add(new IAPProduct { productId = sku });
            }
            VendorFrames.Later(() => completionHandler(products));
        }

        /// <summary>
        /// Buys the product (owned from then on) and consumes it on a later frame; the handler gets
        /// success and the receipt or the error. A product still owned is consumed without a new payment.
        /// </summary>
        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
            bool owned = androidPurchasedItems.Exists(p => p.productId == productId);
            bool paid = owned || PaysPurchases;
            if (paid && !owned)
            {
                androidPurchasedItems.Add(new GooglePurchase { productId = productId });
            }
            VendorFrames.Later(() =>
            {
                if (!paid)
                {
                    completionHandler(false, "User cancelled");
                    return;
                }
                androidPurchasedItems.RemoveAll(p => p.productId == productId);
                string receipt = MiniJSON.Json.Serialize(new Dictionary<string, object>
                {
                    { "orderId", "local." + Guid.NewGuid().ToString("N") },
                    { "productId", productId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                    { "purchaseState", 0 }
                });
                completionHandler(true, receipt);
                GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(receipt, string.Empty);
            });
        }
    }

    public static class GoogleIAB
    {
        public static void init(string publicKey)
        {
        }

        public static void consumeProduct(string sku)
        {
            VendorFrames.Later(() => IAP.androidPurchasedItems.RemoveAll(p => p.productId == sku));
        }
    }

    public static class GoogleIABManager
    {
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;

        internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
        {
            if (purchaseCompleteAwaitingVerificationEvent != null)
            {
                purchaseCompleteAwaitingVerificationEvent(purchaseData, signature);
            }
        }
    }
}
