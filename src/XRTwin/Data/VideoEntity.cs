#region

using System;
using UnityEngine;

#endregion

namespace XRTwin.Data
{
    /// <summary>
    ///     Entity Video, representing a <see cref="VisualEntity" /> representing a video
    /// </summary>
    public class VideoEntity : SceneEntity 
    {
        /// <summary>
        ///     A media player (fromm RenderHeads SDK) to play a video (external files or url)
        /// </summary>
        public MediaPlayer MediaPlayer;
        /// <summary>
        ///     The Type of entity
        /// </summary>
        public override EntityType EntityType => EntityType.VIDEO;
        /// <summary>
        ///     The path of the media
        /// </summary>
        public string Path
        {
            // The media path is stored only in the MEDIA behaviour, which ConfigureFeatures adds.
            // Reading or writing it goes straight to that behaviour.
            get
            {
                TryGetBehaviour(Feature.MEDIA, out MediaBehaviour behaviour);
                return behaviour.path;
            }
            set
            {
                TryGetBehaviour(Feature.MEDIA, out MediaBehaviour behaviour);
                behaviour.path = value;
            }
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        public VideoEntity(IEntityManager p_manager) : base(p_manager)
        {

        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="p_manager">The entity manager</param>
        /// <param name="p_id">the specific id</param>
        public VideoEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id)
        {
        }

        /// <summary>
        ///     Configures the feature for this entity using the entity manager and type
        /// </summary>
        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // MEDIA is added only if missing, so a feature already present is not added twice.
            if (!HasFeature(Feature.MEDIA))
                AddFeature(Feature.MEDIA);
        }

        /// <summary>
        /// The field is replaced on every call. It becomes null when the scene part carries no
        /// MediaPlayer.
        /// </summary>
        protected override void ConfigureScenePart(GameObject p_scenePart)
        {
            MediaPlayer = p_scenePart.GetComponent<MediaPlayer>();
        }
    }
}
