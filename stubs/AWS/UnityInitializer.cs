// Stand-in for the AWS Mobile SDK for Unity's initializer (Amazon.UnityInitializer): attaching it puts
// one initializer component on the given GameObject, as the SDK does before its clients are used.
using UnityEngine;

namespace Amazon
{
    public class UnityInitializer : MonoBehaviour
    {
        public static void AttachToGameObject(GameObject gameObject)
        {
            if (gameObject.GetComponent<UnityInitializer>() == null)
            {
                gameObject.AddComponent<UnityInitializer>();
            }
        }
    }
}
