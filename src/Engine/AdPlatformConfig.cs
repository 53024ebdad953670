/*
 * Empty base class shared by several ad network settings types.
 */
namespace Engine {
    public class AdPlatformConfig 
    {
        public AdPlatformConfig() {
        }
    }
}
