// Stand-in for the Unity engine: Rendering.CommandBuffer, a named list of rendering commands attached to a camera at a
// CameraEvent. The commands are kept as their names for inspection; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer,
        BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque,
        BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha,
        BeforeImageEffects, AfterImageEffects, AfterEverything, BeforeReflections, AfterReflections, BeforeHaloAndLensFlares, AfterHaloAndLensFlares
    }

    public class CommandBuffer
    {
        readonly List<string> m_Commands = new List<string>();

        public string name { get; set; } = string.Empty;

        public void Clear() { m_Commands.Clear(); }
        public void Release() { m_Commands.Clear(); }
        public void Blit(Texture source, Texture dest) { m_Commands.Add("Blit"); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { m_Commands.Add("DrawMesh"); }
    }
}
