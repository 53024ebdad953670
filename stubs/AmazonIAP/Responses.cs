// Stand-in for the Amazon IAP plugin (com.amazon.device.iap.cpt): the response and receipt types that
// the game's Amazon payment platform reads. Nothing here buys anything.
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
    public class ProductData
    {
    }

    public class GetProductDataResponse
    {
        public string Status { get; set; }
        public Dictionary<string, ProductData> ProductDataMap { get; set; }
    }

    public class GetPurchaseUpdatesResponse
    {
    }

    public class PurchaseReceipt
    {
        public string ReceiptId { get; set; }
    }

    public class PurchaseResponse
    {
    }
}
