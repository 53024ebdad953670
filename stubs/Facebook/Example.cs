// Stand-in for the Facebook SDK for Unity's example scenes (Facebook.Unity.Example): the base classes of
// the two sample menus kept in the game's sources. This runtime draws no GUI, so no button is pressed.
using UnityEngine;

namespace Facebook.Unity.Example
{
    public static class Constants
    {
        // This runtime is a desktop process.
        public static bool IsMobile
        {
            get { return false; }
        }
    }

    public class ConsoleBase : MonoBehaviour
    {
        protected string LastResponse { get; set; }

        protected bool Button(string label)
        {
            return false;
        }
    }

    public abstract class MenuBase : ConsoleBase
    {
        protected abstract void GetGui();

        void OnGUI()
        {
            GetGui();
        }

        protected void HandleResult(IResult result)
        {
            LastResponse = result == null ? null : result.Error ?? result.RawResult;
        }
    }
}
