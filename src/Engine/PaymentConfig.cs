/*
 * Empty base class for store payment settings such as GooglePaymentConfig.
 */
namespace Engine {
    public class PaymentConfig {
        public PaymentConfig() {
        }
    }
}
