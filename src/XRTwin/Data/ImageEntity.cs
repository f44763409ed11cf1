/*
 * Image entity that reads and writes its file path through the MEDIA behaviour and caches the
 * MediaPlayer component from its scene object.
 */
using UnityEngine;

namespace XRTwin.Data
{
    public class ImageEntity : SceneEntity
    {
        public MediaPlayer MediaPlayer;

        public override EntityType EntityType => EntityType.IMAGE;

        /// <summary>
        /// Both accessors use the MEDIA behaviour without checking TryGetBehaviour's result, so one
        /// must exist, which ConfigureFeatures arranges.
        /// </summary>
        public string Path
        {
            get
            {
                TryGetBehaviour<MediaBehaviour>(Feature.MEDIA, out MediaBehaviour mediaBehaviour);
                return mediaBehaviour.path;
            }
            set
            {
                TryGetBehaviour<MediaBehaviour>(Feature.MEDIA, out MediaBehaviour mediaBehaviour);
                mediaBehaviour.path = value;
            }
        }

        public ImageEntity(IEntityManager p_manager) : base(p_manager) { }
        public ImageEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id) { }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // Checked first because AddFeature would otherwise list MEDIA twice.
            if (!HasFeature(Feature.MEDIA))
            {
                AddFeature(Feature.MEDIA);
            }
        }

        /// <summary>
        /// Only stores the component. The field is null if the scene object has none.
        /// </summary>
        protected override void ConfigureScenePart(GameObject p_scenePart)
        {
            MediaPlayer = p_scenePart.GetComponent<MediaPlayer>();
        }
    }
}
