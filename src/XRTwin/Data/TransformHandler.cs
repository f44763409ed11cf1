using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Reads and writes an entity's placement on its scene part and keeps the entity's
    /// <see cref="TransformBehaviour"/> (the saved local values) in step. Without a scene part the
    /// behaviour alone holds the values.
    /// </summary>
    public class TransformHandler : ITransformHandler
    {
        protected readonly TransformBehaviour m_behaviour;
        protected readonly Transform m_transform;

        public Transform Transform => m_transform;

        public bool IsGlobal { get; set; }

        public TransformHandler(TransformBehaviour p_behaviour, Transform p_transform, HierarchyConfiguration p_configuration)
        {
            m_behaviour = p_behaviour;
            m_transform = p_transform;
            IsGlobal = p_configuration.isGlobal;
        }

        public Vector3 Position
        {
            get
            {
                if (m_transform == null) return m_behaviour.position;
                return IsGlobal ? m_transform.position : m_transform.localPosition;
            }
            set
            {
                if (m_transform == null) { m_behaviour.position = value; return; }
                if (IsGlobal) m_transform.position = value; else m_transform.localPosition = value;
                Refresh();
            }
        }

        public Vector3 Rotation
        {
            get
            {
                if (m_transform == null) return m_behaviour.rotation;
                return IsGlobal ? m_transform.eulerAngles : m_transform.localEulerAngles;
            }
            set
            {
                if (m_transform == null) { m_behaviour.rotation = value; return; }
                if (IsGlobal) m_transform.eulerAngles = value; else m_transform.localEulerAngles = value;
                Refresh();
            }
        }

        /// <summary>
        /// Scale is the local one; in the world's frame it reads the lossy scale.
        /// </summary>
        public Vector3 Scale
        {
            get
            {
                if (m_transform == null) return m_behaviour.scale;
                return IsGlobal ? m_transform.lossyScale : m_transform.localScale;
            }
            set
            {
                if (m_transform == null) { m_behaviour.scale = value; return; }
                m_transform.localScale = value;
                Refresh();
            }
        }

        /// <summary>
        /// The bounds of every renderer under the scene part, or an empty box at its position.
        /// </summary>
        public virtual Bounds GetBounds(SceneEntity p_entity)
        {
            Transform l_root = p_entity?.ScenePart != null ? p_entity.ScenePart.transform : m_transform;
            if (l_root == null) return new Bounds(m_behaviour.position, Vector3.zero);

            Renderer[] l_renderers = l_root.GetComponentsInChildren<Renderer>();
            if (l_renderers.Length == 0) return new Bounds(l_root.position, Vector3.zero);

            Bounds l_bounds = l_renderers[0].bounds;
            for (int i = 1; i < l_renderers.Length; i++)
            {
                l_bounds.Encapsulate(l_renderers[i].bounds);
            }
            return l_bounds;
        }

        /// <summary>
        /// Copies the scene part's local placement into the behaviour.
        /// </summary>
        public void Refresh()
        {
            if (m_transform == null || m_behaviour == null) return;
            m_behaviour.position = m_transform.localPosition;
            m_behaviour.rotation = m_transform.localEulerAngles;
            m_behaviour.scale = m_transform.localScale;
        }
    }

    /// <summary>
    /// Placement of a point cloud (its renderers are the octree's node meshes).
    /// </summary>
    public class PointCloudTransformHandler : TransformHandler
    {
        public PointCloudTransformHandler(TransformBehaviour p_behaviour, Transform p_transform, HierarchyConfiguration p_configuration)
            : base(p_behaviour, p_transform, p_configuration)
        {
        }
    }
}
