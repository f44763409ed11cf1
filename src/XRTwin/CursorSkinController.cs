using System.Collections.Generic;
using UnityEngine;
using Battlehub.Utils;
using static Interact.Immersion.DesktopNavigation.Navigation;
using UnityEngine.EventSystems;
using GARTATRO.RuntimeEditor;
using XRTwin.AppLogic.Events;
using XRTwin.AppLogic.Scene.Cameras;

namespace XRTwin
{
    /// <summary>
    /// A controller used for changing cursor textures based on at what should be displayed in function of user interactions.
    /// </summary>
    public class CursorSkinController : MonoBehaviour
    {
        [SerializeField] private List<ToolCursor> m_toolsCursors = default;
        [SerializeField] private Texture2D m_manipulatorGrabCursor = default;
        [SerializeField] private NavigationCursors m_navigationCursors = default;
        /// <summary>
        /// A flags value; tools whose bit is set show the tooltip together with their cursor.
        /// </summary>
        [SerializeField] private InteractiveTool m_toolsUsingToolTip = default;
        [SerializeField] private MouseTooltip m_mouseTooltip = default;
        [SerializeField] private ViewportController m_viewportController = default;
        
        private CursorHelper m_cursorHelper;
        /// <summary>
        /// Non-null while a pan or orbit gesture is active; the tool cursor must not replace it
        /// during that time.
        /// </summary>
        private Texture2D m_navigationCursorOverride;
        private Texture2D m_toolCursorOverride;
        private Vector2 m_toolCursorPivot;
        /// <summary>
        /// When true the tool cursor stays set even when the pointer is outside the 3D viewport.
        /// </summary>
        private bool m_keepToolCursorOutsideView;
        private bool m_hasTooltip;
        private IViewport m_currentViewport;
        
        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        public string ToolTipText
        {
            get
            { 
                return m_mouseTooltip.Text;
            }
            set
            {
                m_mouseTooltip.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the cursor helper with the immersive environement API.
        /// </summary>
        public CursorHelper CursorHelper
        {
            get { return m_cursorHelper; }
            set { m_cursorHelper = value; }
        }

        private void OnEnable()
        {
            m_viewportController.ViewportSpawned += OnViewportSpawned;
            m_viewportController.ViewportDestroyed += OnViewportDestroyed;
        }

        private void OnDisable()
        {           
            m_viewportController.ViewportSpawned -= OnViewportSpawned;
            m_viewportController.ViewportDestroyed -= OnViewportDestroyed;
        }
        
        #region Public Actions

        /// <summary>
        /// Called when the panning action on the scene is about to start or end.
        /// </summary>
        /// <param name="p_isActive">Panning in the scene is about to start / end.</param>
        public void OnPanChange(bool p_isActive)
        {
            OnNavigationActionChange(p_isActive, m_navigationCursors.m_panCursorTexture);
        }

        /// <summary>
        /// Called when the orbital action on the scene is about to start or end.
        /// </summary>
        /// <param name="p_isActive">Orbiting in the scene is about to start / end.</param>
        public void OnOrbitChange(bool p_isActive)
        {
            OnNavigationActionChange(p_isActive, m_navigationCursors.m_orbitalCursorTexture);
        }

        /// <summary>
        /// Called when the selected tool has changed.
        /// </summary>
        public void OnSelectedToolChange(InteractiveTool p_newType)
        {
            // HasFlag also returns true when p_newType is 0, so a zero-valued tool always counts
            // as having a tooltip.
            m_hasTooltip = m_toolsUsingToolTip.HasFlag(p_newType);
            var l_toolCursor = GetToolCursor(p_newType);
            if (l_toolCursor != null)
            {
                m_toolCursorOverride = l_toolCursor.Value.Texture;
                m_keepToolCursorOutsideView = !l_toolCursor.Value.OnlyIn3DView;
                m_toolCursorPivot = l_toolCursor.Value.Pivot;
            }
            else
            {
                m_toolCursorOverride = null;
                // The pivot is left unchanged; it is only used when an override texture is set.
                m_keepToolCursorOutsideView = false;
            }
            RefreshToolCursor(); 
        }

        /// <summary>
        /// Called when the manipulation tool is grabbing a rigid body.
        /// </summary>
        /// <param name="p_isGrabbing">Tool is grabbing an object.</param>
        public void OnGrabRigidBodyChange(bool p_isGrabbing)
        {
            if (p_isGrabbing)
            {
                // The grab cursor stays visible outside the view so the grab remains visible while
                // dragging past the viewport.
                m_toolCursorOverride = m_manipulatorGrabCursor;
                m_keepToolCursorOutsideView = true;
            }
            else
            {                
                // Releasing a grab always restores the MANIPULATION cursor, not the current tool
                // cursor; if none is configured the grab cursor stays in place.
                var l_toolCursor = GetToolCursor(InteractiveTool.MANIPULATION);
                if (l_toolCursor != null)
                {
                    m_toolCursorOverride = l_toolCursor.Value.Texture;
                    m_keepToolCursorOutsideView = false; 
                }
            }
            RefreshToolCursor();
        }
        
        public void OnCursorInSceneViewChange(PointerEventData p_pointerEventArgs, bool p_isInside)
        {
            // Only update the cursor if we are overriding it with a tool cursor   
            // Overide this if there is a camera gesture cursor being displayed
            if(m_toolCursorOverride != null && m_navigationCursorOverride == null)
            {
                RefreshToolCursor();
            }
            else
            {
                DisplayTooltip(false);
            }
        }

        #endregion Public Actions

        #region Private Actions

        private void RefreshToolCursor()
        {
            // Cursor changes are skipped until a viewport has spawned.
            if (m_currentViewport == null)
                return;

            bool l_isTooltipVisible = false;
            if (m_currentViewport.IsPointerHover || m_keepToolCursorOutsideView)
            {
                if (m_toolCursorOverride != null)
                {
                    // Passing this as owner lets CursorHelper track which component set the
                    // cursor, so ResetCursor(this) can clear it.
                    m_cursorHelper.SetCursor(this, m_toolCursorOverride, m_toolCursorPivot);
                    l_isTooltipVisible = m_hasTooltip;
                }
                else
                {
                    m_cursorHelper.ResetCursor(this);
                }
            }
            else
            {
                m_cursorHelper.ResetCursor(this);
            }

            DisplayTooltip(l_isTooltipVisible);
        }

        private void OnNavigationActionChange(bool p_isActive, Texture2D p_cursorTexture)
        {
            if (p_isActive)
            {
                m_navigationCursorOverride = p_cursorTexture;               
                // The navigation cursor replaces the tool cursor immediately, regardless of
                // pointer position.
                m_cursorHelper.SetCursor(this, p_cursorTexture);
                DisplayTooltip(false);
            }
            else
            {
                m_navigationCursorOverride = null;
                // When the gesture ends, the tool cursor state decides again what to show.
                RefreshToolCursor();
            }
        }

        private void DisplayTooltip(bool p_isVisible)
        {
            if (p_isVisible)
                m_mouseTooltip.ShowToolTip();
            else
                m_mouseTooltip.HideToolTip();
        }

        /// <summary>
        /// Returns the first matching entry, or null when the tool has no configured cursor.
        /// </summary>
        private ToolCursor? GetToolCursor(InteractiveTool p_toolType)
        {
            foreach (var l_tool in m_toolsCursors)
            {
                if (l_tool.ToolType == p_toolType)
                    return l_tool;
            }
            return null;
        }

        #endregion Private Actions

        private void OnViewportSpawned(IViewport p_viewport)
        {
            // A second spawn event for the same viewport unsubscribes instead of subscribing, so
            // repeated events toggle the handler.
            if (m_currentViewport != p_viewport)
            {
                m_currentViewport = p_viewport;
                m_currentViewport.PointerInView += OnCursorInSceneViewChange;
            }
            else
            {
                m_currentViewport.PointerInView -= OnCursorInSceneViewChange;
            }
        }

        private void OnViewportDestroyed()
        {
            // Assumes a viewport was spawned earlier; with none, m_currentViewport is null and
            // this throws.
            m_currentViewport.PointerInView -= OnCursorInSceneViewChange;
            m_currentViewport = null;
        }

        #region Structs / Enum / SerializedClass

        [System.Serializable]
        struct ToolCursor
        {
            public InteractiveTool ToolType;
            public Vector2 Pivot;
            /// <summary>
            /// When true the cursor only shows while the pointer is over the 3D view.
            /// </summary>
            public bool OnlyIn3DView;
            public Texture2D Texture;
        }

        #endregion Structs / Enum
    }
}
