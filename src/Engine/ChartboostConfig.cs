/*
 * Immutable Chartboost app id and signature pair, both set once by the constructor.
 */
namespace Engine {
    public class ChartboostConfig : AdPlatformConfig 
    {
        public ChartboostConfig(string id, string signature) {
            Id = id;
            Signature = signature;
        }
        public string Id { get; private set; }
        public string Signature { get; private set; }
    }
}
