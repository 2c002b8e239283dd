// Stand-in for Unity's colliders (UnityEngine physics module): world bounds from shape and transform, tested by the queries.
namespace UnityEngine
{
    /// <summary>
    /// Base of every collider. Its shape is its world-space bounds (an axis-aligned box); rays and
    /// spheres are tested against that box.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Bounds bounds => WorldBounds();
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Min(Vector3.Max(position, b.min), b.max);
        }

        internal virtual Bounds WorldBounds() => BoundsFromLocal(Vector3.zero, Vector3.one);

        /// <summary>World AABB of a local box, through the transform's position, rotation and scale.</summary>
        internal Bounds BoundsFromLocal(Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 max = -min;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 p = transform.TransformPoint(corner);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal virtual bool OverlapsBox(Vector3 min, Vector3 max)
        {
            Bounds b = bounds;
            return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y && b.min.z <= max.z && b.max.z >= min.z;
        }

        /// <summary>The least move, along one axis, that takes a box with the given bounds out of this collider.</summary>
        internal virtual Vector3 PushOut(Bounds other)
        {
            Vector3 push = Vector3.zero;
            if (!OverlapsBox(other.min, other.max)) return push;
            Bounds b = bounds;
            float least = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float up = b.max[i] - other.min[i], down = b.min[i] - other.max[i];
                float move = up < -down ? up : down;
                if (Mathf.Abs(move) >= least) continue;
                least = Mathf.Abs(move);
                push = Vector3.zero;
                push[i] = move;
            }
            return push;
        }

        internal virtual bool OverlapsSphere(Vector3 center, float radius) => (ClosestPoint(center) - center).sqrMagnitude <= radius * radius;

        /// <summary>
        /// Casts a sphere (radius 0 for a ray) along a unit direction against the bounds grown by the
        /// radius. A cast starting inside misses, as in Unity.
        /// </summary>
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Bounds b = bounds;
            Vector3 grow = new Vector3(radius, radius, radius);
            Vector3 min = b.min - grow, max = b.max + grow;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(direction[i]) < 1e-8f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; enterAxis = i; }
                if (t2 < exit) exit = t2;
            }
            if (enter > exit || enter < 0f || enter > maxDistance) return false;

            Vector3 at = origin + direction * enter;
            Vector3 normal = Vector3.zero;
            normal[enterAxis] = direction[enterAxis] > 0f ? -1f : 1f;
            Vector3 point = at;
            if (radius > 0f)
            {
                point = Vector3.Min(Vector3.Max(at, b.min), b.max);
                if ((at - point).sqrMagnitude > 1e-12f) normal = (at - point).normalized;
            }
            hit = new RaycastHit(this, point, normal, enter);
            return true;
        }
    }

    /// <summary>A box collider: a local box of the given center and size.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds() => BoundsFromLocal(center, size);
    }

    /// <summary>A sphere collider: bounded by the cube around its scaled sphere.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
        }
    }

    /// <summary>A capsule collider along the X (0), Y (1) or Z (2) axis: bounded by its local box.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Bounds WorldBounds()
        {
            Vector3 size = new Vector3(radius, radius, radius) * 2f;
            size[direction] = Mathf.Max(height, radius * 2f);
            return BoundsFromLocal(center, size);
        }
    }

    /// <summary>A mesh collider: meshes hold no geometry here, so it is the unit box scaled by the transform.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }
}
