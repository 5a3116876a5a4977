// Stand-in for the Unity engine's 2D physics: bodies moved by forces and impulses, circle
// colliders that push each other apart and send OnCollision*/OnTrigger* messages, OverlapCircleAll.
// Joints hold their settings only; a body under another body moves with it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public float mass = 1, drag, angularDrag = 0.05f;
        public Vector2 velocity;
        public float angularVelocity;
        Vector2 force;
        float torque;

        /// <summary>The body that moves this one: itself, or the nearest body above it.</summary>
        internal Rigidbody2D Root => transform.parent?.GetComponentInParent<Rigidbody2D>()?.Root ?? this;

        public float rotation
        {
            get => transform.rotation.eulerAngles.z;
            set => transform.rotation = Quaternion.Euler(0, 0, value);
        }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            Rigidbody2D root = Root;
            if (root != this) root.AddForce(f, mode);
            else if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }

        public void AddTorque(float t) => Root.torque += t;

        internal void Step(float dt)
        {
            velocity = (velocity + force / mass * dt) * (1 / (1 + drag * dt));
            // Torque is divided by mass here, unlike Unity, which divides it by the body's moment
            // of inertia.
            angularVelocity = (angularVelocity + torque / mass * dt * Mathf.Rad2Deg) * (1 / (1 + angularDrag * dt));
            force = Vector2.zero;
            torque = 0;
            transform.position = (Vector2)transform.position + velocity * dt;
            rotation += angularVelocity * dt;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual float Radius => 0;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        /// <summary>
        /// Only the x scale counts here, unlike Unity, which scales a circle by the larger of the x
        /// and y scale.
        /// </summary>
        internal override float Radius => radius * Mathf.Abs(transform.lossyScale.x);
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Transform transform => collider.transform;
        public GameObject gameObject => collider.gameObject;
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public Vector2 connectedAnchor;
    }
    public class SpringJoint2D : Joint2D { }
    public class HingeJoint2D : Joint2D { }

    public static class Physics2D
    {
        const float contactOffset = 0.01f;
        static Dictionary<long, (Collider2D a, Collider2D b)> touching = new Dictionary<long, (Collider2D, Collider2D)>();

        static List<Collider2D> Colliders() =>
            Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            Colliders().Where(c => Vector2.Distance(c.transform.position, point) < c.Radius + radius).ToArray();

        internal static void Step(float dt)
        {
            foreach (var body in Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).ToList())
                if (body.Root == body) body.Step(dt);

            var cols = Colliders();
            var now = new Dictionary<long, (Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    Rigidbody2D ra = a.attachedRigidbody?.Root, rb = b.attachedRigidbody?.Root;
                    if (ra is null && rb is null || ReferenceEquals(ra, rb)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    Vector2 d = (Vector2)b.transform.position - (Vector2)a.transform.position;
                    float dist = d.magnitude, reach = a.Radius + b.Radius;
                    if (dist >= reach + (trigger ? 0 : contactOffset)) continue;
                    if (!trigger && dist < reach) Separate(ra, rb, dist > 1e-5f ? d / dist : new Vector2(1, 0), reach - dist);
                    long key = (long)a.id << 32 | (uint)b.id;
                    now[key] = (a, b);
                    bool was = touching.ContainsKey(key);
                    // A trigger pair sends only enter and exit here, unlike Unity, which also
                    // sends OnTriggerStay2D on each step that the overlap lasts.
                    if (trigger) { if (!was) SendPair("OnTriggerEnter2D", a, b, true); }
                    else SendPair(was ? "OnCollisionStay2D" : "OnCollisionEnter2D", a, b, false);
                }
            foreach (var pair in touching.Where(p => !now.ContainsKey(p.Key)).Select(p => p.Value))
                if (pair.a && pair.b)
                    SendPair(pair.a.isTrigger || pair.b.isTrigger ? "OnTriggerExit2D" : "OnCollisionExit2D", pair.a, pair.b, pair.a.isTrigger || pair.b.isTrigger);
            touching = now;
        }

        static void Separate(Rigidbody2D a, Rigidbody2D b, Vector2 normal, float depth)
        {
            float wa = a is null ? 0 : 1 / a.mass, wb = b is null ? 0 : 1 / b.mass, w = wa + wb;
            if (a is not null) a.transform.position = (Vector2)a.transform.position - normal * (depth * wa / w);
            if (b is not null) b.transform.position = (Vector2)b.transform.position + normal * (depth * wb / w);
            float closing = Vector2.Dot((b?.velocity ?? Vector2.zero) - (a?.velocity ?? Vector2.zero), normal);
            if (closing >= 0) return;
            if (a is not null) a.velocity += normal * (closing * wa / w);
            if (b is not null) b.velocity -= normal * (closing * wb / w);
        }

        // The message goes to each collider's object and to the object of the body it belongs to.
        static void SendPair(string message, Collider2D a, Collider2D b, bool trigger)
        {
            foreach (var (self, other) in new[] { (a, b), (b, a) })
            {
                object arg = trigger ? other : new Collision2D { collider = other };
                Host.Send(self.gameObject, message, arg);
                GameObject bodyObject = self.attachedRigidbody?.gameObject;
                if (bodyObject is not null && bodyObject != self.gameObject) Host.Send(bodyObject, message, arg);
            }
        }
    }
}
