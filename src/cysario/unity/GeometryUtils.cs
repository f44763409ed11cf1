using UnityEngine;

namespace cysario.unity
{
    public static class GeometryUtils
    {
        /// <summary>
        /// Bounds of every MeshRenderer under the object, in world space; left unchanged when there
        /// is none.
        /// </summary>
        public static void GetGameObjectBounds(GameObject go, ref Bounds bounds)
        {
            MeshRenderer[] renderers = go.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (i == 0)
                    bounds = renderers[i].bounds;
                else
                    bounds.Encapsulate(renderers[i].bounds);
            }
        }

        /// <summary>
        /// Mean spacing of the points of a scanned surface: the side of the bounding box over the
        /// square root of the point count, e.g. 10 m and 10000 points give 0.1.
        /// </summary>
        public static float getGridSize(GameObject go)
        {
            Bounds bounds = new Bounds();
            GetGameObjectBounds(go, ref bounds);
            long count = 0;
            foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>())
                if (filter.sharedMesh != null)
                    count += filter.sharedMesh.vertexCount;
            float side = 2.0f * Mathf.Max(bounds.extents.x, Mathf.Max(bounds.extents.y, bounds.extents.z));
            return side / Mathf.Sqrt(Mathf.Max(count, 1));
        }
    }
}
