// Stand-in for the Unity engine: Renderer, the materials and switches of a drawn object (nothing is
// drawn); bounds are the world box of the object's mesh.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        /// <summary>
        /// Unlike Unity, which gives the renderer its own copy of the material when this is first
        /// read, this stub returns the shared material itself, and materials does the same.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }
        public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents, w = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    w[i] = Mathf.Abs(m[i, 0]) * e.x + Mathf.Abs(m[i, 1]) * e.y + Mathf.Abs(m[i, 2]) * e.z;
                return new Bounds(c, 2 * w);
            }
        }
    }
}
