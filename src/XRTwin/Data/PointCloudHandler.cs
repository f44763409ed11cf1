using cysario.unity;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Exposes a point cloud's octree to the inspector: its point count and the point budget, kept
    /// both in the POINTCLOUD behaviour and on the tree server.
    /// </summary>
    public class PointCloudHandler
    {
        private readonly PointCloudBehaviour m_behaviour;
        private readonly Transform m_transform;

        public OctopclTreeServer OctopclTreeServer => m_transform.GetComponent<OctopclTreeServer>();
        public OctopclTreeCollider OctopclTreeCollider => m_transform.GetComponent<OctopclTreeCollider>();

        /// <summary>
        /// A budget saved with the project is handed to the tree server at once.
        /// </summary>
        public PointCloudHandler(PointCloudBehaviour p_behaviour, Transform p_transform)
        {
            m_behaviour = p_behaviour;
            m_transform = p_transform;
            if (m_behaviour != null && m_behaviour.pointBudjet > 0 && OctopclTreeServer != null)
                OctopclTreeServer.pointBudget = m_behaviour.pointBudjet;
        }

        public uint PointBudget
        {
            get => m_behaviour.pointBudjet;
            set
            {
                m_behaviour.pointBudjet = value;
                if (OctopclTreeServer != null)
                    OctopclTreeServer.pointBudget = value;
            }
        }

        public ulong PointCountValue => OctopclTreeServer != null ? OctopclTreeServer.pointCount : 0;

        public string PointCount => PointCountValue.ToString();

        public void UpdateminProjectedSize(float p_minProjectedSize)
        {
            if (OctopclTreeServer != null)
                OctopclTreeServer.minProjectedSize = p_minProjectedSize;
        }
    }
}
