// Stand-in for Unity's LineRenderer (UnityEngine rendering): keeps its points and width.
namespace UnityEngine
{
    /// <summary>Keeps a line's points and settings; draws nothing.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        public float startWidth = 1f;
        public bool useWorldSpace = true;

        /// <summary>Growing keeps the existing points and adds zero ones.</summary>
        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];

        /// <summary>Sets as many points as both the array and positionCount hold.</summary>
        public void SetPositions(Vector3[] points) =>
            System.Array.Copy(points, positions, Mathf.Min(points.Length, positions.Length));

        /// <summary>Copies as many points as fit into the array and returns how many.</summary>
        public int GetPositions(Vector3[] points)
        {
            int n = Mathf.Min(points.Length, positions.Length);
            System.Array.Copy(positions, points, n);
            return n;
        }

        /// <summary>A clone gets its own copy of the points.</summary>
        internal override void OnStandInAdded() => positions = (Vector3[])positions.Clone();
    }
}
