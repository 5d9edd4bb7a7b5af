// Stand-in for UnityEngine physics (Physics, colliders, Rigidbody, RaycastHit): values are kept, nothing is simulated,
// and queries find nothing.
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
