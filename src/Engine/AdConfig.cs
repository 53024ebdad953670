/*
 * Empty base class that ad settings such as LifestreetConfig extend.
 */
namespace Engine {
    public class AdConfig {
        public AdConfig() {
        }
    }
}
