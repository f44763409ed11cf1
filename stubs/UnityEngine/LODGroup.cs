// Stand-in for the Unity engine: LODGroup, the levels of detail of an object (kept, not switched).
namespace UnityEngine
{
    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];

        public bool enabled { get; set; } = true;
        public int lodCount { get { return m_LODs.Length; } }
        public float size { get; set; } = 1f;
        public Vector3 localReferencePoint { get; set; }
        public LOD[] GetLODs() { return (LOD[])m_LODs.Clone(); }
        public void SetLODs(LOD[] lods) { m_LODs = (LOD[])lods.Clone(); }

        /// <summary>The reference point and size become the centre and largest side of the renderers' local box.</summary>
        public void RecalculateBounds()
        {
            bool first = true;
            Bounds b = new Bounds();
            foreach (LOD lod in m_LODs)
                foreach (Renderer r in lod.renderers)
                {
                    if (r == null) continue;
                    Bounds rb = r.bounds;
                    Vector3 min = transform.InverseTransformPoint(rb.min), max = transform.InverseTransformPoint(rb.max);
                    if (first) { b = new Bounds(min, Vector3.zero); first = false; } else b.Encapsulate(min);
                    b.Encapsulate(max);
                }
            localReferencePoint = b.center;
            size = Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
        }
    }
}
