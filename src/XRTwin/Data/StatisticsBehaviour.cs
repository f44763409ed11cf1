/*
 * Keeps a polygon count for an entity, computed from a GameObject's mesh and carried over by the
 * copy constructor, Copy and Clone.
 */
using UnityEngine;

namespace XRTwin.Data
{
    public class StatisticsBehaviour : Behaviour
    {
        #region Attribute
        private int m_polygoneCount;
        #endregion

        #region Properties
        public int PolygoneCount { get => m_polygoneCount; }
        #endregion

        #region Constructor
        public StatisticsBehaviour(Feature p_feature) : base(p_feature)
        {
            m_polygoneCount = 0;
        }

        public StatisticsBehaviour(StatisticsBehaviour p_behaviour) : base(p_behaviour)
        {
            m_polygoneCount = p_behaviour.m_polygoneCount;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets the count, then adds index count divided by 3 for each submesh of the shared
        /// mesh, treating every three indices as one polygon. Example: submeshes with 36 and 6
        /// indices give 12 + 2 = 14. A null object, or one without a MeshFilter, yields 0.
        /// </summary>
        public int ComputePolygoneCount(GameObject p_gameObject)
        {
            m_polygoneCount = 0;
            if(p_gameObject == null) { return m_polygoneCount; }
            MeshFilter l_meshFilter = p_gameObject.GetComponent<MeshFilter>();
            if (l_meshFilter != null)
            {
                for (int i = 0; i < l_meshFilter.sharedMesh.subMeshCount; i++)
                {
                    // The unsigned index count is cast to int before the integer division.
                    m_polygoneCount += (int)l_meshFilter.sharedMesh.GetIndexCount(i) / 3;
                }
            }

            return m_polygoneCount;
        }
        #endregion

        #region Copy
        /// <summary>
        /// A behaviour of another type is ignored and the count stays as it was.
        /// </summary>
        public override void Copy(Behaviour p_behaviour)
        {
            StatisticsBehaviour l_behaviour = p_behaviour as StatisticsBehaviour;
            if (l_behaviour == null) { return; }
            m_polygoneCount = l_behaviour.m_polygoneCount;
        }

        public override Behaviour Clone()
        {
            StatisticsBehaviour l_clone = new StatisticsBehaviour(Feature);
            l_clone.Copy(this);
            return l_clone;
        }
        #endregion
    }
}
