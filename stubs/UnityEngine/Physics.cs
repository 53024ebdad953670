// Stand-in for the Unity engine: 3D colliders and rigidbodies as inert components that keep their
// values; in 2D, bodies with a circle collider fall under gravity and bounce off the other colliders,
// raising OnCollisionEnter2D, or OnTriggerEnter2D for a trigger, where they meet.
using System.Collections.Generic;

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
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        public Collider2D()
        {
            all.Add(this);
        }

        public Vector2 offset { get; set; }

        public bool isTrigger { get; set; }

        internal Vector2 center => (Vector2)transform.position + offset;

        /// <summary>The point of the collider nearest to p.</summary>
        internal virtual Vector2 Nearest(Vector2 p) => center;

        internal virtual float radius2D => 0f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 Nearest(Vector2 p) => new Vector2(Mathf.Clamp(p.x, center.x - size.x / 2, center.x + size.x / 2),
            Mathf.Clamp(p.y, center.y - size.y / 2, center.y + size.y / 2));
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override float radius2D => radius;
    }

    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
        internal readonly HashSet<Collider2D> touching = new HashSet<Collider2D>();

        public Rigidbody2D()
        {
            all.Add(this);
        }

        public Vector2 velocity { get; set; }

        public float gravityScale { get; set; } = 1f;
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>
        /// Moves each active body that has a circle collider, in small steps: gravity speeds it, a
        /// solid collider it overlaps pushes it out and takes half its speed into that collider
        /// back out of it.
        /// </summary>
        internal static void Simulate(float dt)
        {
            Rigidbody2D.all.RemoveAll(b => b == null);
            Collider2D.all.RemoveAll(c => c == null);
            for (int step = 0; step < 4; step++)
            {
                foreach (Rigidbody2D body in Rigidbody2D.all.ToArray())
                {
                    CircleCollider2D circle = body ? body.GetComponent<CircleCollider2D>() : null;
                    // A body without an active, enabled CircleCollider2D is skipped, so it neither
                    // falls nor collides, unlike Unity, where any dynamic Rigidbody2D moves under
                    // gravity.
                    if (circle == null || !circle.isActiveAndEnabled)
                    {
                        continue;
                    }
                    body.velocity += gravity * body.gravityScale * (dt / 4);
                    body.transform.position += (Vector3)(body.velocity * (dt / 4));
                    foreach (Collider2D other in Collider2D.all.ToArray())
                    {
                        if (other == circle || !other || !other.isActiveAndEnabled || !body)
                        {
                            continue;
                        }
                        Vector2 away = circle.center - other.Nearest(circle.center);
                        float reach = circle.radius + other.radius2D;
                        if (away.magnitude >= reach)
                        {
                            // Leaving contact only clears the record; no OnCollisionExit2D,
                            // OnTriggerExit2D or Stay message is sent, which Unity would raise.
                            body.touching.Remove(other);
                            continue;
                        }
                        bool entered = body.touching.Add(other);
                        if (other.isTrigger)
                        {
                            if (entered)
                            {
                                // Here and for OnCollisionEnter2D below, only the moving body's
                                // GameObject gets the message, unlike Unity, which also tells the
                                // other collider's.
                                body.gameObject.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
                            }
                            continue;
                        }
                        Vector2 normal = away.magnitude > 0f ? away.normalized : Vector2.up;
                        body.transform.position += (Vector3)(normal * (reach - away.magnitude));
                        float into = Vector2.Dot(body.velocity, normal);
                        if (into < 0f)
                        {
                            body.velocity -= normal * (1.5f * into);
                        }
                        if (entered)
                        {
                            body.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = other }, SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
            }
        }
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

        /// <summary>
        /// The force is ignored, so velocity and spin stay as they are, unlike Unity, which pushes
        /// the body.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
        }
    }
}
