// Stand-in for the Unity engine: CanvasRenderer, the renderer of a UI Graphic; it keeps the alpha it is set (no drawing).
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;
        public bool cull { get; set; }
        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
    }
}
