using UnityEngine;
using Interact.Simulation;

namespace Interact.Geometry
{
    /// <summary>
    /// Put on an object with a mesh, gives the measure tools the shape nearest to a hit on it: the shapes of its mesh
    /// are computed once, by the physics manager's ShapeDetectionManager (or its own when the scene has none).
    /// The first id is the shape's type (its detection strategy), the second its index among the shapes of that type.
    /// </summary>
    public class ShapeDetection : MonoBehaviour
    {
        [SerializeField] private int m_minCirclePrimitives = 5;
        [SerializeField] private float m_threshold = 0.001f;

        private ShapeDetectionManager m_manager;
        private Mesh m_mesh;

        private ShapeDetectionManager Manager => InteractPhysicsManager.TryGetInstance(out var l_physicsManager)
            ? l_physicsManager.ShapeDetectionManager
            : (m_manager ?? (m_manager = new ShapeDetectionManager()));

        public void GetClosestShape(Vector3 p_point, Collider p_collider, int p_triangleIndex, ref int p_primitive, ref int p_shapeId)
        {
            Transform l_transform = p_collider ? p_collider.transform : transform;
            MeshFilter l_meshFilter = l_transform.GetComponent<MeshFilter>();
            m_mesh = l_meshFilter ? l_meshFilter.sharedMesh : null;
            if (m_mesh == null)
            {
                return;
            }
            Manager.ComputeForMesh(m_mesh, m_minCirclePrimitives, m_threshold);
            Manager.GetClosestShape(l_transform, p_point, p_triangleIndex, ref p_primitive, ref p_shapeId);
        }

        public Shape GetShape(int p_primitive, int p_shapeId)
        {
            return Manager.GetShape(p_primitive, p_shapeId, m_mesh);
        }
    }
}
