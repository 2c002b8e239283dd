// Stand-in for Unity's physics value types (UnityEngine physics module): hits, collisions, modes.
namespace UnityEngine
{
    /// <summary>How a force added to a Rigidbody is applied at the next fixed step.</summary>
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    /// <summary>Axes a Rigidbody may not move or turn along.</summary>
    public enum RigidbodyConstraints { None = 0, FreezePosition = 14, FreezeRotation = 112 }

    /// <summary>Whether a query hits triggers; UseGlobal hits them.</summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    /// <summary>Where a CharacterController.Move was blocked.</summary>
    [System.Flags]
    public enum CollisionFlags { None = 0, Below = 4 }

    /// <summary>One hit of a ray or sphere cast.</summary>
    public struct RaycastHit
    {
        Collider hitCollider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            hitCollider = collider;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
        }

        public Collider collider => hitCollider;
        public Transform transform => hitCollider ? hitCollider.transform : null;
        public Rigidbody rigidbody => hitCollider ? hitCollider.attachedRigidbody : null;
    }

    /// <summary>One point where two colliders touch.</summary>
    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive: the other side of the contact.</summary>
    public class Collision
    {
        readonly ContactPoint contact;
        public readonly Collider collider;
        public readonly Vector3 relativeVelocity;

        internal Collision(Collider other, Vector3 relativeVelocity, Vector3 point)
        {
            collider = other;
            this.relativeVelocity = relativeVelocity;
            contact = new ContactPoint { point = point };
        }

        public GameObject gameObject => collider ? collider.gameObject : null;
        public Rigidbody rigidbody => collider ? collider.attachedRigidbody : null;
        public ContactPoint GetContact(int index) => contact;
    }

    /// <summary>What OnControllerColliderHit receives when a CharacterController.Move is blocked.</summary>
    public class ControllerColliderHit
    {
        public readonly Collider collider;
        public readonly Vector3 normal;

        internal ControllerColliderHit(Collider collider, Vector3 normal)
        {
            this.collider = collider;
            this.normal = normal;
        }
    }
}
