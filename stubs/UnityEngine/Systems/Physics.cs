// Stand-in for UnityEngine physics (Physics, colliders, Rigidbody, RaycastHit): values are kept, nothing is simulated,
// and queries find nothing; 2D box colliders that come to overlap (their world bounds) get OnTriggerEnter2D on each physics step.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration = 5 }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public class Collider : Component
    {
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = new RaycastHit(); return false; }
    }
    public class SphereCollider : Collider
    {
    }
    public class Collider2D : Behaviour
    {
        static readonly List<Collider2D> all = new List<Collider2D>();
        static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        public Collider2D() { all.Add(this); }
        internal virtual Rect? WorldBounds => null;

        // After the physics step's FixedUpdates: each pair of live colliders whose bounds have come to overlap since the
        // last step hears OnTriggerEnter2D, with the other's collider.
        internal static void Step()
        {
            all.RemoveAll(c => c.destroyed);
            var live = all.Where(c => c.isActiveAndEnabled && c.WorldBounds.HasValue).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                    if (Overlap(live[i].WorldBounds.Value, live[j].WorldBounds.Value)) now.Add((live[i], live[j]));
            foreach (var (a, b) in now)
                if (!touching.Contains((a, b)))
                {
                    // Any overlapping pair gets the message here, unlike Unity, which needs a
                    // trigger and a Rigidbody2D. No OnTriggerStay2D or OnTriggerExit2D follows.
                    if (a.isActiveAndEnabled && b.isActiveAndEnabled) UnityStandIn.World.Send(a.gameObject, "OnTriggerEnter2D", b);
                    if (a.isActiveAndEnabled && b.isActiveAndEnabled) UnityStandIn.World.Send(b.gameObject, "OnTriggerEnter2D", a);
                }
            touching.Clear();
            touching.UnionWith(now);
        }

        static bool Overlap(Rect a, Rect b) => a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        [SerializeField] Vector2 m_Offset;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        internal override Rect? WorldBounds
        {
            get
            {
                // Only two corners are mapped, so a rotated box becomes the axis-aligned rectangle
                // they span, not Unity's oriented box.
                Vector3 a = transform.TransformPoint(m_Offset - m_Size / 2), b = transform.TransformPoint(m_Offset + m_Size / 2);
                return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y));
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = new RaycastHit(); return false; }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => false;
    }
}
