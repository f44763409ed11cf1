using UnityEngine;

namespace Interact.Ergonomics
{
/// <summary>
    /// Manages the materials of a gameObject, this class is used for the InvCirclePlatform prefab.
    /// </summary>
    public partial class PlatformMaterialHandler : MonoBehaviour
    {
        /// <summary>
        /// The default/not interacting with material.
        /// </summary>
        public Material m_defaultMaterial;
        /// <summary>
        /// Highlight material for when the object can be interacted (hover).
        /// </summary>
        public Material m_hoverMaterial;
        /// <summary>
        /// The material when the object is detected as selected.
        /// </summary>
        public Material m_selectedMaterial;
        
        /// <summary>
        /// Cached in Awake, so a MeshRenderer must be on the same GameObject before any Set call.
        /// </summary>
        private MeshRenderer m_renderer;

        private void Awake()
        {
            m_renderer = GetComponent<MeshRenderer>();
        }
        
        /// <summary>
        /// Sets the object material to its default state.
        /// </summary>
        public void SetDefault()
        {
            // Assigning renderer.material gives this renderer its own material instance, so other
            // users of the shared material are unaffected.
            m_renderer.material = m_defaultMaterial;
        }
        
        /// <summary>
        /// Sets the object material to its hover state.
        /// </summary>
        public void SetHover()
        {
            m_renderer.material = m_hoverMaterial;
        }
        
        /// <summary>
        /// Sets the object material to its selected state.
        /// </summary>
        public void SetSelected()
        {
            m_renderer.material = m_selectedMaterial;
        }

        /// <summary>
        /// Hides the renderer without disabling the GameObject, so this component keeps running.
        /// </summary>
        public void SetVisibility(bool isVisible)
        {
            m_renderer.enabled = isVisible;
        }
    }
}
