/*
 * Audio entity whose file path is stored in a MEDIA behaviour, and which keeps the MediaPlayer
 * component found on its scene object.
 */
namespace XRTwin.Data
{
    public class AudioEntity : SceneEntity
    {
        public MediaPlayer MediaPlayer;

        public override EntityType EntityType => EntityType.SOUND;

        /// <summary>
        /// Reads and writes the path on the entity's MEDIA behaviour, so the entity must already
        /// hold one, as ConfigureFeatures arranges.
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

        public AudioEntity(IEntityManager p_manager) : base(p_manager) { }
        public AudioEntity(IEntityManager p_manager, int p_id) : base(p_manager, p_id) { }

        protected override void ConfigureFeatures()
        {
            base.ConfigureFeatures();
            // AddFeature appends without checking for duplicates, so the check keeps MEDIA listed
            // only once.
            if (!HasFeature(Feature.MEDIA))
            {
                AddFeature(Feature.MEDIA);
            }
        }

        /// <summary>
        /// Only caches the component. The field stays null if the scene object has no MediaPlayer.
        /// </summary>
        protected override void ConfigureScenePart(UnityEngine.GameObject p_scenePart)
        {
            MediaPlayer = p_scenePart.GetComponent<MediaPlayer>();
        }
    }
}
