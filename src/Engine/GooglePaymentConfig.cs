/*
 * Payment settings carrying one Google store key, set at construction.
 */
namespace Engine {
    public class GooglePaymentConfig : PaymentConfig {

        public GooglePaymentConfig(string storeKey) {
            StoreKey = storeKey;
        }

        public string StoreKey { get; private set; }
    }
}
