// Stand-in for the Unity engine: UnityEngine.UI's GridLayoutGroup, a component that keeps its settings;
// the uGUI layout itself is not done here.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : Behaviour
    {
        public enum Constraint
        {
            FixedColumnCount = 1
        }

        public Constraint constraint { get; set; }

        public int constraintCount { get; set; } = 2;
    }
}
