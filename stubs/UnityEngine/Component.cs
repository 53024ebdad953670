// Stand-in for the Unity engine: Component (a part of a GameObject) and Behaviour (a component that can
// be enabled and disabled).
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public new string name
        {
            // Without an owner, the component keeps a name of its own here. In Unity a component
            // always belongs to a GameObject and shares its name.
            get => owner != null ? owner.name : base.name;
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool selfEnabled = true;

        public bool enabled
        {
            get => selfEnabled;
            set
            {
                if (selfEnabled == value)
                {
                    return;
                }
                selfEnabled = value;
                if (this is MonoBehaviour m)
                {
                    Runtime.Sync(m);
                }
            }
        }

        public bool isActiveAndEnabled => selfEnabled && owner != null && owner.activeInHierarchy;
    }
}
