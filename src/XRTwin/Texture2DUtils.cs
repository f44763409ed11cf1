/*
 * Helpers that capture camera or RawImage output into CPU-readable Texture2D objects, resize them
 * by blitting through an unlit material, and write PNG files. Each capture temporarily redirects
 * the render target, reads the pixels, then puts the camera settings back. Returned textures are
 * new objects owned by the caller.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public static class Texture2DUtils
    {
        public static Texture2D GetCameraTexture(Camera p_camera, int p_width, int p_height, bool p_mipChain = false)
        {
            // Saved so the camera can be restored after rendering into the temporary texture.
            Rect savedRect = p_camera.rect;
            RenderTexture savedTarget = p_camera.targetTexture;
            // Full viewport, so a camera that draws into a sub-rect still fills the whole capture.
            p_camera.rect = new Rect(0, 0, 1, 1);

            RenderTexture l_renderTexture = RenderTexture.GetTemporary(p_width, p_height, 32);
            p_camera.targetTexture = l_renderTexture;
            p_camera.Render();

            // ReadPixels copies from whichever RenderTexture is active, so the capture is made
            // active and the previous one is restored afterwards.
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = l_renderTexture;

            // Pixels are read into CPU memory but not uploaded with Apply. The second overload
            // applies them before using the texture on the GPU.
            Texture2D l_returnTexture = new Texture2D(l_renderTexture.width, l_renderTexture.height, TextureFormat.RGBA32, p_mipChain);
            l_returnTexture.ReadPixels(new Rect(0, 0, l_renderTexture.width, l_renderTexture.height), 0, 0);

            p_camera.rect = savedRect;
            p_camera.targetTexture = savedTarget;
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(l_renderTexture);

            return l_returnTexture;
        }

        public static Texture2D GetCameraTexture(Camera p_camera, Vector2Int p_captureResolution, Vector2Int p_outputResolution)
        {
            // Captured with a mip chain. Apply uploads it and builds the mipmaps, so the
            // downscaling blit reads smoothed levels.
            Texture2D l_image = GetCameraTexture(p_camera, p_captureResolution.x, p_captureResolution.y, true);
            l_image.Apply();

            Texture2D l_resized = ResizeTexture(l_image, p_outputResolution);
            // The intermediate capture is destroyed; only the resized texture is returned.
            UnityEngine.Object.Destroy(l_image);
            return l_resized;
        }

        public static Texture2D GetRawImageTexture(RawImage p_rawImage)
        {
            // Works only when the image shows a RenderTexture; any other texture yields null.
            RenderTexture l_prevTexture   = p_rawImage.mainTexture as RenderTexture;
            if (l_prevTexture == null)
            {
                return null;
            }

            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = l_prevTexture;

            Texture2D l_returnTexture = new Texture2D(l_prevTexture.width, l_prevTexture.height, TextureFormat.ARGB32, false);
            l_returnTexture.ReadPixels(new Rect(0, 0, l_prevTexture.width, l_prevTexture.height), 0, 0);
            l_returnTexture.Apply();

            RenderTexture.active = prev;

            return l_returnTexture;

        }

        public static Texture2D ResizeTexture(Texture2D p_originalTexture, Vector2Int p_newResolution)
        {
            // The resize is a GPU pass: Blit draws the material's _MainTex across a target of the
            // new size.
            var l_material = new Material(Shader.Find("Unlit/Texture"));
            l_material.SetTexture("_MainTex", p_originalTexture);

            return RenderMaterial(ref l_material, p_newResolution);
        }

        public static void SaveTextureAsFile(Texture2D p_texture, string p_path)
        {
            // Encodes to PNG and overwrites any existing file at the path.
            byte[] bytes = p_texture.EncodeToPNG();
            File.WriteAllBytes(p_path, bytes);
        }

        private static Texture2D RenderMaterial(ref Material p_material, Vector2Int p_resolution)
        {
            // With a null source, Blit keeps the material's own _MainTex.
            RenderTexture l_rt = RenderTexture.GetTemporary(p_resolution.x, p_resolution.y);
            UnityEngine.Graphics.Blit(null, l_rt, p_material);

            var l_returnTexture = new Texture2D(p_resolution.x, p_resolution.y, TextureFormat.RGBA32, true)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            RenderTexture.active = l_rt;
            l_returnTexture.ReadPixels(new Rect(Vector2.zero, p_resolution), 0, 0);
            l_returnTexture.Apply();

            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(l_rt);

            return l_returnTexture;
        }
    }
}
