/*
 * Turns video files into VideoEntity objects: a registered loader's FileLoaded event triggers
 * OnVideoLoaded, which builds a player object from the prefab, wraps it in an entity inside a
 * MULTI_CREATION operation and selects it. Saved entities are rebuilt through the data factories
 * after their MEDIA path is rebased onto AssetPath, so the stored directory is dropped and only
 * the file name is kept. Play and Stop forward to the entity's MediaPlayer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;

namespace XRTwin.Data
{
    /// <summary>
    /// Manages videos: an imported video is played by a copy of the video reader prefab, reading
    /// the file copied into the project's assets.
    /// </summary>
    public class VideoEntityManager : EntityManager<VideoEntity>
    {
        public GameObject VideoReaderPrefab { get; set; }

        public VideoEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        protected override VideoEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            // The path is rewritten before CopyFeature so the entity receives the rebased path.
            RebaseMediaPath(p_data);
            VideoEntity l_entity = new VideoEntity(this);
            l_entity.CopyFeature(p_data, true);
            return l_entity;
        }

        protected override VideoEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            VideoEntity l_entity = new VideoEntity(this);
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override VideoEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            RebaseMediaPath(p_data);
            VideoEntity l_entity = new VideoEntity(this, p_id);
            l_entity.CopyFeature(p_data, true);
            return l_entity;
        }

        protected override GameObject CloneScenePart(GameObject p_scenePart)
        {
            GameObject l_clone = base.CloneScenePart(p_scenePart);
            // Points the clone's MediaPlayer at the VideoPlayer inside the clone; the clone must
            // hold a MediaPlayer on its root.
            l_clone.GetComponent<MediaPlayer>().VideoPlayer = l_clone.GetComponentInChildren<VideoPlayer>();
            return l_clone;
        }

        /// <summary>
        /// A stored media path is rebased to the file of that name under AssetPath.
        /// </summary>
        private void RebaseMediaPath(List<Behaviour> p_data)
        {
            // p_data must contain a MEDIA behaviour that is a MediaBehaviour. Only the file name
            // survives: a stored "old/dir/clip.mp4" becomes AssetPath combined with "clip.mp4".
            var l_media = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.MEDIA) as MediaBehaviour;
            l_media.path = Path.Combine(AssetPath, Path.GetFileName(l_media.path));
        }

        private void OnVideoLoaded(IResourceLoader p_resourceLoader)
        {
            // Files from loaders other than VideoLoader are ignored. The entity is created and
            // added to the selection inside one operation, and the loader is cleaned up only after
            // the operation has ended.
            if (p_resourceLoader is not VideoLoader l_loader) { return; }

            BeginOperation(EntityOperation.MULTI_CREATION);
            m_creation.Selected.Add(CreateVideoEntity(l_loader.ImportedFilePath));
            EndOperation();

            l_loader.CleanUp();
        }

        private VideoEntity CreateVideoEntity(string p_path)
        {
            string l_path = Path.Combine(AssetPath, Path.GetFileName(p_path));
            GameObject l_video = CreateVideoPlayer(l_path);
            VideoEntity l_entity = CreateEntity(l_video) as VideoEntity;
            l_entity.MediaPlayer = l_video.GetComponentInChildren<MediaPlayer>();
            l_entity.Path = l_path;
            return l_entity;
        }

        public GameObject CreateVideoPlayer(string p_path)
        {
            // Without a prefab a bare object is made, and it is not placed under Source. The name
            // drops the extension: "clip.mp4" gives "Video clip".
            GameObject l_video = VideoReaderPrefab != null ? Object.Instantiate(VideoReaderPrefab, Source) : new GameObject();
            l_video.name = "Video " + Path.GetFileNameWithoutExtension(p_path);

            VideoPlayer l_videoPlayer = l_video.GetComponentInChildren<VideoPlayer>() ?? l_video.AddComponent<VideoPlayer>();
            l_videoPlayer.url = p_path;
            MediaPlayer l_mediaPlayer = l_video.GetComponent<MediaPlayer>() ?? l_video.AddComponent<MediaPlayer>();
            l_mediaPlayer.MediaType = MediaPlayer.Media.VIDEO;
            l_mediaPlayer.VideoPlayer = l_videoPlayer;
            return l_video;
        }

        /// <summary>
        /// The entity must be a VideoEntity with a MediaPlayer set.
        /// </summary>
        public void Play(Entity p_entity)
        {
            ((VideoEntity)p_entity).MediaPlayer.Play();
        }

        public void Stop(Entity p_entity)
        {
            ((VideoEntity)p_entity).MediaPlayer.Stop();
        }

        /// <summary>
        /// Each registration adds one subscription, so registering the same loader twice handles
        /// each file twice until it is unregistered as often.
        /// </summary>
        public override void RegisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded += OnVideoLoaded;
        }

        public override void UnregisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded -= OnVideoLoaded;
        }
    }
}
