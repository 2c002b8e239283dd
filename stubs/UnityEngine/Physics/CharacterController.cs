// Stand-in for Unity's CharacterController (UnityEngine physics module): moves by the motion, stops on what lies below.
namespace UnityEngine
{
    /// <summary>
    /// An upright capsule moved by Move. A downward move stops on the top of the highest collider
    /// it passes (by bounds, or terrain height), sends OnControllerColliderHit and counts as
    /// grounded; other directions are not blocked.
    /// </summary>
    public class CharacterController : Collider
    {
        const float GroundSkin = 0.01f;

        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 velocity;
        public bool isGrounded;

        internal override Bounds WorldBounds() =>
            BoundsFromLocal(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            Vector3 start = transform.position;
            float bottomBefore = bounds.min.y;
            transform.position = start + motion;

            var flags = CollisionFlags.None;
            Bounds b = bounds;
            Collider ground = FindGround(b, Mathf.Max(bottomBefore, b.min.y) + GroundSkin, out float top);
            isGrounded = ground != null && top >= b.min.y - GroundSkin;
            if (ground != null && motion.y < 0f && top > b.min.y)
            {
                transform.position += new Vector3(0f, top - b.min.y, 0f);
                flags |= CollisionFlags.Below;
                Vector3 normal = Vector3.up;
                if (ground.Cast(new Vector3(b.center.x, top + 1f, b.center.z), Vector3.down, 0f, 2f, out RaycastHit hit)) normal = hit.normal;
                gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit(ground, normal), SendMessageOptions.DontRequireReceiver);
            }
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            return flags;
        }

        /// <summary>The highest solid collider whose top under the controller lies between its bottom (less a skin) and maxTop.</summary>
        Collider FindGround(Bounds b, float maxTop, out float top)
        {
            Collider best = null;
            top = float.NegativeInfinity;
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || c.isTrigger || IsOwn(c)) continue;
                Bounds cb = c.bounds;
                float? t = c is TerrainCollider terrain ? terrain.TopAt(b.center)
                    : cb.min.x <= b.max.x && cb.max.x >= b.min.x && cb.min.z <= b.max.z && cb.max.z >= b.min.z ? cb.max.y : (float?)null;
                if (t == null || t.Value > maxTop || t.Value < b.min.y - GroundSkin || t.Value <= top) continue;
                best = c;
                top = t.Value;
            }
            return best;
        }

        bool IsOwn(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t == transform) return true;
            return false;
        }
    }
}
