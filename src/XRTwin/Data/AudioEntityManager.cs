/*
 * Creates and manages audio entities. An entity can be rebuilt from stored behaviour data, bound
 * to an existing scene object, or made when a registered resource loader reports a loaded file.
 * For a loaded file, a GameObject is built with an AudioSource and a MediaPlayer linked to each
 * other. The clip is then fetched asynchronously with UnityWebRequest from the manager's asset
 * folder. Loader-driven creations are wrapped in a MULTI_CREATION operation, so the new entity is
 * added to the pending creation event's selection. Play and Stop forward to the entity's
 * MediaPlayer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace XRTwin.Data
{
    public class AudioEntityManager : EntityManager<AudioEntity>
    {

        #region CONSTRUCTORS

        public AudioEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {

        }

        #endregion

        #region METHODS

        protected override AudioEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            // Rewrites the stored media path to point into AssetPath, keeping only the file name.
            // For example, "D:/old/clip.wav" becomes Path.Combine(AssetPath, "clip.wav"). This
            // happens before CopyFeature so the copied behaviour carries the relocated path.
            var l_media = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.MEDIA) as MediaBehaviour;
            l_media.path = Path.Combine(AssetPath, Path.GetFileName(l_media.path));
            var l_entity = new AudioEntity(this);
            l_entity.CopyFeature(p_data, true);
            return l_entity;
        }

        protected override AudioEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            var l_entity = new AudioEntity(this);
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        /// <summary>
        /// Same path relocation and copy as CreateEntityFromData, but p_id is passed to the entity
        /// constructor.
        /// </summary>
        protected override AudioEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            var l_media = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.MEDIA) as MediaBehaviour;
            l_media.path = Path.Combine(AssetPath, Path.GetFileName(l_media.path));
            var l_entity = new AudioEntity(this, p_id);
            l_entity.CopyFeature(p_data, true);
            return l_entity;

        }

        protected override GameObject CloneScenePart(GameObject p_scenePart)
        {
            var l_sceneAudio = base.CloneScenePart(p_scenePart);
            // Links the clone's MediaPlayer to the AudioSource found on the clone itself.
            var l_player = l_sceneAudio.GetComponent<MediaPlayer>();
            AudioSource l_videoPlayer = l_sceneAudio.GetComponent<AudioSource>();
            l_player.AudioPlayer = l_videoPlayer;
            return l_sceneAudio;
        }

        private void OnAudioLoaded(IResourceLoader p_resourceLoader)
        {
            // Other loader types are ignored.
            if (p_resourceLoader is not AudioLoader l_asset) { return; }

            // The entity is created between BeginOperation and EndOperation so it lands in
            // m_creation.Selected of this operation.
            BeginOperation(EntityOperation.MULTI_CREATION);
            m_creation.Selected.Add(CreateEntity(l_asset));
            EndOperation();

            // Cleanup comes last because ImportedFilePath is still read while the entity is
            // created.
            l_asset.CleanUp();
        }

        private AudioEntity CreateEntity(AudioLoader p_audioLoader)
        {
            var l_object = CreateAudioPlayer(p_audioLoader.ImportedFilePath);
            // Registers the object through the base CreateEntity with no parent, then stores the
            // MediaPlayer and the imported path on the entity.
            var l_entity = CreateEntity(l_object, null) as AudioEntity;
            l_entity.MediaPlayer = l_object.GetComponentInChildren<MediaPlayer>();
            l_entity.Path = p_audioLoader.ImportedFilePath;
            return l_entity;
        }

        public GameObject CreateAudioPlayer(string p_path)
        {
            // The clip is loaded from the copy of the file under AssetPath, not from p_path
            // itself.
            string l_destinationPath = Path.Combine(AssetPath, Path.GetFileName(p_path));
            var l_object = new GameObject();
            l_object.name = "Audio " + Path.GetFileNameWithoutExtension(p_path);
            var l_player = l_object.AddComponent<AudioSource>();
            // This call is not awaited, so the GameObject is returned at once. The clip is
            // assigned to the AudioSource later, when the request finishes.
            GetAudioClip(l_destinationPath, l_player);

            MediaPlayer l_mediaPlayer = l_object.AddComponent<MediaPlayer>();
            l_mediaPlayer.AudioPlayer = l_player;
            return l_object;
        }

        private async Task GetAudioClip(string p_path, AudioSource p_audioSource)
        {
            // Maps the file extension to a Unity AudioType. The string comparison is
            // case-sensitive, so ".WAV" or any unlisted extension stays UNKNOWN.
            AudioType l_type = AudioType.UNKNOWN;
            switch (Path.GetExtension(p_path))
            {
                case ".wav":
                    {
                        l_type = AudioType.WAV;
                        break;
                    }
                case ".ogg":
                    {
                        l_type = AudioType.OGGVORBIS;
                        break;
                    }
                case ".aiff":
                    {
                        l_type = AudioType.AIFF;
                        break;
                    }
                case ".acc":
                    {
                        l_type = AudioType.ACC;
                        break;
                    }
                case ".mp3":
                    {
                        l_type = AudioType.MPEG;
                        break;
                    }
                case ".mp2":
                    {
                        l_type = AudioType.MPEG;
                        break;
                    }
            }

            using (UnityWebRequest l_wr = UnityWebRequestMultimedia.GetAudioClip(p_path, l_type))
            {
                // Polls isDone every 5 ms with Task.Delay, yielding between checks until the
                // request completes.
                l_wr.SendWebRequest();
                try
                {
                    while (!l_wr.isDone)
                        await Task.Delay(5);

                    p_audioSource.clip = DownloadHandlerAudioClip.GetContent(l_wr);
                }
                catch (System.Exception err)
                {
                    Debug.Log(err.Message);
                }
            }
        }

        private AudioSource CreateAudioPlayer(GameObject p_gameObject)
        {
            return p_gameObject.AddComponent<AudioSource>();
        }

        public void Play(Entity p_entity)
        {
            ((AudioEntity)p_entity).MediaPlayer.Play();
        }

        public void Stop(Entity p_entity)
        {
            ((AudioEntity)p_entity).MediaPlayer.Stop();
        }
        #endregion

        #region AUDIO EVENT
        public override void RegisterLoader(IResourceLoader p_resourceLoader)
        {
            // Subscribe and unsubscribe must be paired so one loader does not fire OnAudioLoaded
            // twice.
            p_resourceLoader.FileLoaded += OnAudioLoaded;
        }

        public override void UnregisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded -= OnAudioLoaded;
        }
        #endregion
    }
}
