/*
 * Group entity that ensures a STATISTICS feature beyond those set up by the base configuration.
 */
namespace XRTwin.Data
{
    public class GroupEntity : SceneEntity
    {
        public override EntityType EntityType => EntityType.GROUP;

        public GroupEntity(IEntityManager p_manager) : base(p_manager) { }
        public GroupEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id) { }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // AddFeature allows duplicates, so the feature is added only when absent.
            if (!HasFeature(Feature.STATISTICS))
            {
                AddFeature(Feature.STATISTICS);
            }
        }
    }
}
