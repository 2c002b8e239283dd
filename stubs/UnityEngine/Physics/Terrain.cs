// Stand-in for Unity's Terrain, TerrainData and TerrainCollider (UnityEngine terrain module): real height, splat and tree arrays.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One tree on a terrain; position is a fraction (0..1) of the terrain size, rotation in radians.</summary>
    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public int prototypeIndex;
    }

    /// <summary>A kind of tree a terrain places.</summary>
    public class TreePrototype
    {
        public GameObject prefab;
    }

    /// <summary>
    /// A terrain's data: a square heightmap of normalized heights (indexed [z, x], scaled by size.y),
    /// splat maps indexed [z, x, layer], and its trees.
    /// </summary>
    public class TerrainData : Object
    {
        float[,] heights = new float[33, 33];
        float[,,] alphamaps = new float[16, 16, 1];
        List<TreeInstance> trees = new List<TreeInstance>();
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public TreePrototype[] treePrototypes = new TreePrototype[0];
        public RenderTexture heightmapTexture;

        public int heightmapResolution
        {
            get => heights.GetLength(0);
            // Any value is taken as the new side length, and every height resets to zero; Unity
            // instead snaps the resolution to one of 33, 65, 129 and so on up to 4097.
            set => heights = new float[value, value];
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
                for (int x = 0; x < values.GetLength(1); x++)
                    heights[yBase + y, xBase + x] = Mathf.Clamp01(values[y, x]);
        }

        /// <summary>Height in world units at normalized (x, y) over the terrain, bilinear between samples.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            int last = heights.GetLength(0) - 1;
            float fx = Mathf.Clamp01(x) * last, fz = Mathf.Clamp01(y) * last;
            int x0 = Mathf.Min((int)fx, last - 1), z0 = Mathf.Min((int)fz, last - 1);
            if (last == 0) return heights[0, 0] * size.y;
            float tx = fx - x0, tz = fz - z0;
            float bottom = Mathf.Lerp(heights[z0, x0], heights[z0, x0 + 1], tx);
            float top = Mathf.Lerp(heights[z0 + 1, x0], heights[z0 + 1, x0 + 1], tx);
            return Mathf.Lerp(bottom, top, tz) * size.y;
        }

        public int alphamapResolution
        {
            get => alphamaps.GetLength(0);
            // Any value is accepted, and all weights reset to zero while the layer count is kept;
            // Unity clamps the resolution to 16..2048.
            set => alphamaps = new float[value, value, alphamaps.GetLength(2)];
        }

        public int alphamapWidth => alphamaps.GetLength(1);
        public int alphamapHeight => alphamaps.GetLength(0);
        public int alphamapLayers => alphamaps.GetLength(2);

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var result = new float[height, width, alphamaps.GetLength(2)];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < alphamaps.GetLength(2); l++)
                        result[j, i, l] = alphamaps[y + j, x + i, l];
            return result;
        }

        /// <summary>Writes splat weights; more layers than held widens every map.</summary>
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            // New layers start at zero outside the written block, and a map with fewer layers
            // writes only its own; Unity throws unless the third dimension equals alphamapLayers.
            int layers = map.GetLength(2);
            if (layers > alphamaps.GetLength(2))
            {
                var wider = new float[alphamaps.GetLength(0), alphamaps.GetLength(1), layers];
                for (int j = 0; j < alphamaps.GetLength(0); j++)
                    for (int i = 0; i < alphamaps.GetLength(1); i++)
                        for (int l = 0; l < alphamaps.GetLength(2); l++)
                            wider[j, i, l] = alphamaps[j, i, l];
                alphamaps = wider;
            }
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int l = 0; l < layers; l++)
                        alphamaps[y + j, x + i, l] = map[j, i, l];
        }

        public TreeInstance[] treeInstances
        {
            get => trees.ToArray();
            set => trees = new List<TreeInstance>(value);
        }

        public int treeInstanceCount => trees.Count;
        public TreeInstance GetTreeInstance(int index) => trees[index];
        public void SetTreeInstance(int index, TreeInstance instance) => trees[index] = instance;
    }

    /// <summary>A terrain: its data placed at the transform's position (terrains are not rotated or scaled).</summary>
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public float treeDistance = 5000f;

        /// <summary>Terrain height under a world point, relative to the terrain's own position.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 p = worldPosition - transform.position;
            return terrainData.GetInterpolatedHeight(p.x / terrainData.size.x, p.z / terrainData.size.z);
        }
    }

    /// <summary>
    /// The collider of the Terrain on the same object: solid below its height over the terrain's
    /// x/z rectangle. Rays hit where they cross the sampled height.
    /// </summary>
    public class TerrainCollider : Collider
    {
        Terrain terrain => GetComponent<Terrain>();

        bool Over(Vector3 point, out Vector3 origin, out Vector3 size)
        {
            var t = terrain;
            origin = transform.position;
            size = t && t.terrainData != null ? t.terrainData.size : Vector3.zero;
            return t && t.terrainData != null && point.x >= origin.x && point.x <= origin.x + size.x && point.z >= origin.z && point.z <= origin.z + size.z;
        }

        float HeightAt(Vector3 point) => transform.position.y + terrain.SampleHeight(point);

        Vector3 NormalAt(Vector3 point)
        {
            var data = terrain.terrainData;
            float e = Mathf.Max(data.size.x / Mathf.Max(1, data.heightmapResolution - 1), 0.01f);
            float dx = HeightAt(point + new Vector3(e, 0f, 0f)) - HeightAt(point - new Vector3(e, 0f, 0f));
            float dz = HeightAt(point + new Vector3(0f, 0f, e)) - HeightAt(point - new Vector3(0f, 0f, e));
            return new Vector3(-dx, 2f * e, -dz).normalized;
        }

        internal override Bounds WorldBounds()
        {
            var t = terrain;
            Vector3 size = t && t.terrainData != null ? t.terrainData.size : Vector3.zero;
            return new Bounds(transform.position + size * 0.5f, size);
        }

        internal override bool OverlapsBox(Vector3 min, Vector3 max)
        {
            Vector3 center = (min + max) * 0.5f;
            if (!Over(center, out Vector3 origin, out Vector3 size))
            {
                if (size == Vector3.zero || max.x < origin.x || min.x > origin.x + size.x || max.z < origin.z || min.z > origin.z + size.z) return false;
                center = new Vector3(Mathf.Clamp(center.x, origin.x, origin.x + size.x), center.y, Mathf.Clamp(center.z, origin.z, origin.z + size.z));
            }
            return min.y <= HeightAt(center);
        }

        internal override bool OverlapsSphere(Vector3 center, float radius) =>
            OverlapsBox(center - new Vector3(radius, radius, radius), center + new Vector3(radius, radius, radius));

        /// <summary>Up onto the terrain's height under the middle of the box, for a box not wholly below the terrain's base.</summary>
        internal override Vector3 PushOut(Bounds other)
        {
            float? top = other.max.y < transform.position.y ? null : TopAt(other.center);
            return top > other.min.y ? Vector3.up * (top.Value - other.min.y) : Vector3.zero;
        }

        internal float? TopAt(Vector3 point) => Over(point, out _, out _) ? HeightAt(point) : (float?)null;

        /// <summary>
        /// A sphere cast here lowers the ray's point by the radius and compares it with the height
        /// straight below, and the normal comes from height differences. Unity sweeps the true
        /// sphere against the heightfield's triangles.
        /// </summary>
        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Over(origin, out Vector3 corner, out Vector3 size);
            if (size == Vector3.zero) return false;
            float from = 0f, to = maxDistance;
            for (int i = 0; i < 3; i += 2)
            {
                if (Mathf.Abs(direction[i]) < 1e-8f)
                {
                    if (origin[i] < corner[i] || origin[i] > corner[i] + size[i]) return false;
                    continue;
                }
                float t1 = (corner[i] - origin[i]) / direction[i], t2 = (corner[i] + size[i] - origin[i]) / direction[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                from = Mathf.Max(from, t1);
                to = Mathf.Min(to, t2);
            }
            if (from > to || float.IsInfinity(to) && direction.y >= 0f) return false;
            if (float.IsInfinity(to)) to = (origin.y - radius - corner.y) / -direction.y + 1f;
            if (Above(origin, direction, radius, from) <= 0f) return false;

            var data = terrain.terrainData;
            float step = Mathf.Min(size.x, size.z) / Mathf.Max(1, data.heightmapResolution - 1) * 0.5f;
            step = Mathf.Max(step, (to - from) / 4096f, 1e-4f);
            float previous = from;
            for (float t = from + step; previous < to; previous = t, t += step)
            {
                if (t > to) t = to;
                if (Above(origin, direction, radius, t) > 0f) continue;
                float lo = previous, hi = t;
                for (int k = 0; k < 24; k++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (Above(origin, direction, radius, mid) > 0f) lo = mid; else hi = mid;
                }
                Vector3 at = origin + direction * hi;
                hit = new RaycastHit(this, new Vector3(at.x, HeightAt(at), at.z), NormalAt(at), hi);
                return true;
            }
            return false;
        }

        float Above(Vector3 origin, Vector3 direction, float radius, float t)
        {
            Vector3 p = origin + direction * t;
            return p.y - radius - HeightAt(p);
        }
    }
}
