using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Base for assembly guides; it must sit beside the scenario, which calls the update, clear and
    /// end hooks.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Visual Guide")]
    [RequireComponent(typeof(XdeAsbScenario))]
    public class XdeAsbVisualGuide : MonoBehaviour
    {

        /// <summary>
        /// Shared default color: a blue at 0.8 alpha.
        /// </summary>
        [HideInInspector] public static Color defaultVisualGuideColor = new Color(0.0f, 0.5f, 0.9f, 0.8f);

        /// <summary>
        /// Called on enable.
        /// </summary>
        protected virtual void OnEnable()
        {
            // Enabling asks the scenario to refresh helpers, so a guide switched on mid step shows
            // at once.
            GetComponent<XdeAsbScenario>().UpdateVisualHelpers();
        }

        /// <summary>
        /// Called on disable.
        /// </summary>
        protected virtual void OnDisable()
        {
            // The parameterless Clear is called here; guides that only override Clear(step) keep
            // their marks on disable.
            this.Clear();
        }

        /// <summary>
        /// Update the visual guides.
        /// </summary>
        /// <param name="component"> Current assembly component. </param>
        public virtual void UpdateVisualGuide(XdeAsbStep component)
        {
        }

        /// <summary>
        /// Clear visual guides.
        /// </summary>
        /// <param name="component"> Current assembly component. </param>
        public virtual void Clear(XdeAsbStep component)
        {
        }

        /// <summary>
        /// Clear visual guides.
        /// </summary>
        public virtual void Clear()
        {
        }

        /// <summary>
        /// Called on assembly end.
        /// </summary>
        public virtual void AssemblyEnd()
        {
        }

        
    }
}
