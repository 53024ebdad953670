/*
 * Mutable pair of placement name and source strings, with no logic.
 */
namespace Engine
{
    public class AdMediationPlacement
    {

        public AdMediationPlacement() { }
        public string Name { get; set; }
        public string Source { get; set; }

    }
}
