/*
 * Environment entity that adds an ENVIRONMENT feature and overrides Clear so that detaching each
 * child raises the reparent event.
 */
namespace XRTwin.Data
{
    public class EnvironmentEntity : SceneEntity
    {
        public override EntityType EntityType => EntityType.ENVIRONMENT;

        public EnvironmentEntity(IEntityManager p_manager) : base(p_manager) { }
        public EnvironmentEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id) { }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // Prevents a duplicate entry, since AddFeature appends unconditionally.
            if (!HasFeature(Feature.ENVIRONMENT))
            {
                AddFeature(Feature.ENVIRONMENT);
            }
        }

        public override void Clear()
        {
            if (HasParent)
                Parent.RemoveChild(this, false);

            foreach (Entity child in m_children)
            {
                // Unlike the base Clear, each child's EntityReParented fires here with a null new
                // parent.
                child.SetParent(null);
            }

            m_children.Clear();
        }
    }
}
