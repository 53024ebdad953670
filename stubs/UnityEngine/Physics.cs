// Stand-in for the Unity engine: colliders and rigidbodies as inert components that keep their values;
// there is no physics simulation, so no force moves anything and no collision happens.
namespace UnityEngine
{
    public enum ForceMode
    {
        Impulse = 1
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Collision2D
    {
        internal Collider2D collider;

        public GameObject gameObject => collider?.gameObject;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }

        public bool useGravity { get; set; } = true;

        public Vector3 angularVelocity { get; set; }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
        }
    }
}
