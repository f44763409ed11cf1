/*
 * Model entity that ensures APPEARANCE, SHAPE and STATISTICS features, each added only when the
 * base configuration has not already supplied it.
 */
using UnityEngine;

namespace XRTwin.Data
{
    public class ModelEntity : SceneEntity
    {
        public override EntityType EntityType => EntityType.MODEL;

        public ModelEntity(IEntityManager p_manager) : base(p_manager) { }
        public ModelEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id) { }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // Each check avoids a duplicate entry, since AddFeature appends without looking.
            if (!HasFeature(Feature.APPEARANCE))
            {
                AddFeature(Feature.APPEARANCE);
            }
            if (!HasFeature(Feature.SHAPE))
            {
                AddFeature(Feature.SHAPE);
            }
            if (!HasFeature(Feature.STATISTICS))
            {
                AddFeature(Feature.STATISTICS);
            }
        }
    }
}
