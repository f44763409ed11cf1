/*
 * Drawing entity that makes sure an APPEARANCE feature is present on top of the features added by
 * the base configuration.
 */
namespace XRTwin.Data
{
    public class DrawingEntity : SceneEntity
    {
        public override EntityType EntityType => EntityType.DRAWING;

        public DrawingEntity(IEntityManager p_manager) : base(p_manager) { }
        public DrawingEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id) { }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // Guards against a second APPEARANCE entry, because AddFeature never checks for
            // duplicates.
            if (!HasFeature(Feature.APPEARANCE))
            {
                AddFeature(Feature.APPEARANCE);
            }
        }
    }
}
