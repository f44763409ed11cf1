/*
 * Turns image files into image entities shown as textured quads. A loader registered through
 * RegisterLoader raises FileLoaded, and OnImageLoaded then builds the entity inside a
 * multi-creation operation. CreateImagePlayer instantiates ImageReaderPrefab under Source, loads
 * the picture from disk and stretches the quad to the picture's aspect ratio. When entities are
 * rebuilt from saved behaviours, the media path is redirected to the same asset folder the
 * importer uses.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace XRTwin.Data
{
    public class ImageEntityManager : EntityManager<ImageEntity>
    {
        /// <summary>
        /// Must be assigned before any image is created. CreateImagePlayer instantiates it and
        /// expects a MediaPlayer and a MeshRenderer on its root and a MeshRenderer on its first
        /// child.
        /// </summary>
        public GameObject ImageReaderPrefab { get; set; }

        public ImageEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 500)
        {
        }

        protected override ImageEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            // The stored path is rewritten in place to the bare file name under AssetPath. For
            // example, a saved path ending in photo.png becomes AssetPath combined with photo.png,
            // whatever folder it came from.
            MediaBehaviour l_behaviour = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.MEDIA) as MediaBehaviour;
            l_behaviour.path = Path.Combine(AssetPath, Path.GetFileName(l_behaviour.path));

            ImageEntity l_entity = new ImageEntity(this);
            l_entity.CopyFeature(p_data);

            return l_entity;
        }

        protected override ImageEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            ImageEntity l_entity = new ImageEntity(this);
            l_entity.BindScenePart(p_scenePart);
            return l_entity;
        }

        protected override ImageEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            MediaBehaviour l_behaviour = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.MEDIA) as MediaBehaviour;
            l_behaviour.path = Path.Combine(AssetPath, Path.GetFileName(l_behaviour.path));

            ImageEntity l_entity = new ImageEntity(this, p_id);
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        private void OnImageLoaded(IResourceLoader p_resourceLoader)
        {
            // FileLoaded events from any loader that is not an ImageLoader are ignored.
            if (p_resourceLoader is not ImageLoader l_imageLoader)
            {
                return;
            }

            BeginOperation(EntityOperation.MULTI_CREATION);
            m_creation.Selected.Add(CreateImageEntity(l_imageLoader.ImportedFilePath));
            EndOperation();

            // The loader is cleaned up only after the operation has closed and the entity has been
            // built.
            l_imageLoader.CleanUp();
        }

        private ImageEntity CreateImageEntity(string p_path)
        {
            //définis le nouveau chemin d'accés pour l'image
            string l_path = Path.Combine(AssetPath, Path.GetFileName(p_path));

            // The texture is read from the rewritten path under AssetPath, not from the imported
            // file path itself.
            GameObject l_image = CreateImagePlayer(l_path);
            ImageEntity l_imageEntity = CreateEntity(l_image) as ImageEntity;
            l_imageEntity.MediaPlayer = l_image.GetComponentInChildren<MediaPlayer>();
            l_imageEntity.Path = l_path;
            return l_imageEntity;
        }


        public GameObject CreateImagePlayer(string p_path)
        {
            GameObject l_image = GameObject.Instantiate(ImageReaderPrefab, Source);

            l_image.name = "Image " + Path.GetFileNameWithoutExtension(p_path);
            l_image.GetComponent<MediaPlayer>().MediaType = MediaPlayer.Media.IMAGE;
            Texture l_imageTexture = LoadImage(p_path);
            // Renderer.material gives this object its own material instance. The base colour is
            // set to black, and the picture is carried by the emission map with a white emission
            // colour.
            Material l_colorimetricMaterial = l_image.GetComponent<MeshRenderer>().material;
            l_colorimetricMaterial.color = Color.black;
            //Material Options
            l_colorimetricMaterial.EnableKeyword("_EMISSION");
            l_colorimetricMaterial.SetTexture("_EmissionMap", l_imageTexture);
            l_colorimetricMaterial.SetColor("_EmissionColor", Color.white);

            l_image.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = Color.black;

            // Only the x scale is multiplied by width over height, so a scale of 1 with a
            // 1920×1080 texture gives x of about 1.78. Because the float scale is multiplied
            // first, the division is not an integer one.
            l_image.transform.localScale = new Vector3(l_image.transform.localScale.x * l_imageTexture.width / l_imageTexture.height, l_image.transform.localScale.y, l_image.transform.localScale.z);

            return l_image;
        }

        Texture2D LoadImage(string p_path)
        {
            // Load a PNG or JPG image from disk to a Texture2D
            byte[] l_fileData = File.ReadAllBytes(p_path);
            Texture2D l_imageTexture = new Texture2D(1, 1);
            ImageConversion.LoadImage(l_imageTexture, l_fileData); // This will auto-resize the texture dimensions.
            return l_imageTexture;
        }

        public override void RegisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded += OnImageLoaded;
        }

        public override void UnregisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded -= OnImageLoaded;
        }
    }
}
