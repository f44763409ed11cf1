/*
 * Turns desktop input actions into camera moves by handing each input event to one of a set of
 * navigation handlers, while tracking which held mode (pan, local rotation, orbital rotation, zoom
 * drag) is live. Initialize must run first: it builds the sensitivity and handlers, gives each
 * handler the camera rig and target, subscribes the input callbacks and then disables the four
 * conditional continuous actions. Pressing a mode key enables that mode's continuous action and
 * disables the others, so its performed events reach the matching handler through a Do method.
 * Timed moves sit in a tick list that UpdateTickedHandlers drives each frame until each handler
 * raises Completed and removes itself.
 */
namespace Interact.Immersion.DesktopNavigation
{
    #pragma warning disable
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.InputSystem;
    using static Interact.Immersion.DesktopNavigation.Navigation;
    #pragma warning restore

    /// <summary>
    /// Base class for the navigation system.
    /// </summary>
    public abstract class Navigation
    {
        /// <summary>
        /// Tuning values copied into every handler by InitializeHandlers; acceleration replaces the
        /// global sensitivity while the accelerate key is held.
        /// </summary>
        public struct NavigationSensitivity
        {
            public float translate;
            public float zoom;
            public float rotation;
            public float acceleration;
            public float deceleration;
            public float deltaTimeTranslate;
        }

        /// <summary>
        /// Either texture may be null, in which case SwitchCursor falls back to the system cursor
        /// for that mode.
        /// </summary>
        [Serializable]
        public struct NavigationCursors
        {
            public Texture2D m_panCursorTexture;
            public Texture2D m_orbitalCursorTexture;
        }

        /// <summary>
        /// DEFAULT and any type whose texture is missing both end in the system cursor.
        /// </summary>
        protected enum CursorType
        {
            DEFAULT,
            PAN,
            ORBITAL
        }

        /// <summary>
        /// Global sensitivity for the mouse mool used for navigation.
        /// </summary>
        public static float UserSensitivity { get; set; } = 1f;

        /// <summary>
        /// Global sensitivity.
        /// </summary>
        protected static float s_globalSensitivity { get; set; } = 1f;

        /// <summary>
        /// Master sensitivity combining the global and the user sensitivity.
        /// </summary>
        public static float Sensitivity => s_globalSensitivity * UserSensitivity;

        /// <summary>
        /// The enabled state of its Pan, LocalRotateXY, OrbitalRotate and ZoomDelta actions is the
        /// mode state read by IsInputActive and IsNavigating.
        /// </summary>
        protected DesktopNavigationControls    m_desktopNavigationControls;
        /// <summary>
        /// Kept so Reset can reinitialize every handler with a new rig and target.
        /// </summary>
        protected List<INavigationHandler>     m_handlers;
        /// <summary>
        /// Handlers with a running timed move; the Contains checks before each Add keep any handler
        /// in it at most once, and Completed subscriptions remove them.
        /// </summary>
        protected List<ITickableHandler>       m_handlersToUpdate;
        private   NavigationSensitivity        m_sensitivity;
        private   LayerMask                    m_visibleLayers;
        private   NavigationCursors            m_cursors;
        private   PanHandler                   m_panHandler;
        private   ZoomHandler                  m_zoomHandler;
        private   OrbitalRotateHandler         m_orbitalRotateHandler;
        private   LocalRotateXYHandler         m_localRotateXYHandler;
        private   PanFocusHandler              m_panFocusHandler;
        private   PanArrowsHandler             m_panArrowsHandler;
        private   FocusHandler                 m_focusHandler;
        private   GotoHandler                  m_gotoHandler;
        private   SlerpGotoHandler             m_slerpGotoHandler;
        /// <summary>
        /// Stays true from a pan-focus press until any pan, rotation or zoom is performed, so only
        /// a press and release without dragging triggers a pan focus.
        /// </summary>
        private   bool                         m_canPanFocus = false;

        internal abstract string GetName();

        /// <summary>
        /// Static, so one subscriber hears every navigation instance; true when a pan mode starts,
        /// false when it ends.
        /// </summary>
        internal static event Action<bool> OnPanChanged;
        internal static event Action<bool> OnOrbitalChanged;
        
        /// <summary>
        /// Derived classes raise the events through these helpers because an event can only be
        /// invoked from the class that declares it.
        /// </summary>
        protected void InvokePanChanged(bool p_isActive)
        {
            OnPanChanged?.Invoke(p_isActive);
        }

        protected void InvokeOrbitalChanged(bool p_isActive)
        {
            OnOrbitalChanged?.Invoke(p_isActive);
        }

        /// <summary>
        /// Initialize the navigation system.
        /// </summary>
        /// <param name="p_rootCamera">The reference to the root camera of the scene.</param>
        /// <param name="p_target">The reference to the target of the scene.</param>
        /// <param name="p_desktopNavigationControls">The reference to the desktop navigation controls.</param>
        internal void Initialize(Transform p_rootCamera, Target p_target, DesktopNavigationControls p_desktopNavigationControls, NavigationCursors p_cursors)
        {
            m_desktopNavigationControls = p_desktopNavigationControls;
            m_handlers = new List<INavigationHandler>();
            m_handlersToUpdate = new List<ITickableHandler>();
            // Must come before InitializeHandlers, which passes m_sensitivity to every handler.
            m_sensitivity = CreateSensitivity();

            // Besides returning the list, this fills the handler fields the Do methods use and
            // wires Completed to the tick list created just above.
            List<INavigationHandler> handlersToRegister = CreateHandlers();

            RegisterHandlers(handlersToRegister);
            InitializeHandlers(p_rootCamera, p_target);
            BindInputActions();
            // Runs after binding so no continuous action is live until its mode key is pressed.
            DisableConditionalsInputActions();

            // Until this assignment the cursor textures are null, so any SwitchCursor call before
            // it shows the system cursor.
            m_cursors = p_cursors;
        }

        /// <summary>
        /// Enable the navigation system. 
        /// </summary>
        internal void Enable() 
        {
            // Enabling the whole asset also enables the four conditional actions, so they are
            // turned off again right after.
            m_desktopNavigationControls.Enable();
            DisableConditionalsInputActions();
        }

        /// <summary>
        /// Disable the navigation system 
        /// - Do not call Dispose here :
        /// https://forum.unity.com/threads/disabling-input-actions.1110432/#post-7218007.
        /// </summary>
        internal void Disable() 
        {
            m_desktopNavigationControls.Disable();
            // A running timed move is dropped from the tick list and is not ticked again.
            m_handlersToUpdate.Clear();
        }


        /// <summary>
        /// Remove the navigation system.
        /// </summary>
        internal void Remove() => UnbindInputActions();

        /// <summary>
        /// Reset the orientation of the camera rig.
        /// </summary>
        internal void Reset(Transform p_rootCamera, Target p_target)
        {
            // Only handler state is rebuilt; input bindings and the tick list are left as they
            // are.
            InitializeHandlers(p_rootCamera, p_target);
        }

        internal void UpdateTickedHandlers()
        {
            // Runs backwards because a handler that finishes raises Completed, which removes it
            // from this list during the loop; for [focus, goto], goto finishing at index 1 leaves
            // index 0 still valid.
            for (int i = m_handlersToUpdate.Count - 1; i >= 0; i--)
            {
                m_handlersToUpdate[i].UpdateNavigation();
            }
        }

        /// <remarks>"p_time <= 0" will focus instantly</remarks>
        internal void Focus(Bounds p_bounds, float p_time)
        {
            m_focusHandler.DoFocus(p_bounds, p_time);
            // An instant focus needs no ticking, so the handler is only queued when there is a
            // duration.
            if (p_time > 0)
            {
                // Calling this again while a focus is running keeps a single entry in the tick list.
                if (!m_handlersToUpdate.Contains(m_focusHandler))
                {
                    m_handlersToUpdate.Add(m_focusHandler);
                }
            }
        }

        internal void Goto(Vector3 p_position, bool p_keepFocus, float p_time, Action p_onCompleted)
        {
            // The completion callback goes to the handler, which runs it when the move ends.
            m_gotoHandler.DoGoto(p_position, p_keepFocus, p_time, p_onCompleted);
            if (p_time > 0)
            {
                if (!m_handlersToUpdate.Contains(m_gotoHandler))
                {
                    m_handlersToUpdate.Add(m_gotoHandler);
                }
            }
        }

        internal void SlerpGoto(Quaternion p_from, Quaternion p_to, float p_time, Action p_onCompleted)
        {
            // With p_time <= 0 the handler applies p_to at once and invokes the callback
            // immediately; otherwise it is ticked and eases from p_from to p_to.
            m_slerpGotoHandler.DoSlerpGoTo(p_from, p_to, p_time, p_onCompleted);
            if (p_time > 0)
            {
                if (!m_handlersToUpdate.Contains(m_slerpGotoHandler))
                {
                    m_handlersToUpdate.Add(m_slerpGotoHandler);
                }
            }
        }

        /// <summary>
        /// With these defaults a 50 pixel pan at target distance 10 and Sensitivity 1 moves 50 × 10
        /// × 0.002 = 1 unit; holding accelerate makes Sensitivity 4 × UserSensitivity.
        /// </summary>
        protected virtual NavigationSensitivity CreateSensitivity() => new()
        {
            translate          = 0.002f,
            zoom               = 0.03f,
            rotation           = 0.15f,
            acceleration       = 4f,
            deceleration       = 0.25f,
            deltaTimeTranslate = 1.0f
        };

        /// <summary>
        /// Overrides that do not call this leave the handler fields null, and the Do, Focus and
        /// Goto methods use those fields directly.
        /// </summary>
        protected virtual List<INavigationHandler> CreateHandlers()
        {

            m_panHandler = new PanHandler();
            m_localRotateXYHandler = new LocalRotateXYHandler();
            m_orbitalRotateHandler = new OrbitalRotateHandler();
            m_zoomHandler = new ZoomHandler();
            m_panFocusHandler = new PanFocusHandler();
            m_panArrowsHandler = new PanArrowsHandler();
            m_focusHandler = new FocusHandler();
            m_gotoHandler = new GotoHandler();
            m_slerpGotoHandler = new SlerpGotoHandler();

            var handlersToRegister = new List<INavigationHandler>()
            {
                m_panHandler,
                m_localRotateXYHandler,
                m_orbitalRotateHandler,
                m_zoomHandler,
                m_panFocusHandler,
                m_panArrowsHandler,
                m_focusHandler,
                m_gotoHandler,
                m_slerpGotoHandler,
            };

            // Only these five take per-frame updates; the rest act directly on each input event.
            List<ITickableHandler> handlersToUpdate = new List<ITickableHandler>()
            {
                m_panFocusHandler,
                m_panArrowsHandler,
                m_focusHandler,
                m_gotoHandler,
                m_slerpGotoHandler,
            };

            foreach (ITickableHandler handler in handlersToUpdate)
            {
                // The lambda captures this instance, so a finished handler leaves this instance's
                // tick list.
                handler.Completed += (p_handler) => { m_handlersToUpdate.Remove(p_handler); };
            }

            return handlersToRegister ; 
        }

        /// <summary>
        /// Only the continuous mode actions are turned off; the mode keys, ZoomScroll and Arrows
        /// stay enabled so they can still fire.
        /// </summary>
        protected virtual void DisableConditionalsInputActions()
        {
            m_desktopNavigationControls.Navigation.Pan.Disable();
            m_desktopNavigationControls.Navigation.LocalRotateXY.Disable();
            m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
            m_desktopNavigationControls.Navigation.ZoomDelta.Disable();
        }

        protected virtual void BindInputActions()
        {
            // Each mode key sends both started and canceled to one toggle, which branches on the
            // context phase.
            m_desktopNavigationControls.Navigation.IsPan.started += TogglePan;
            m_desktopNavigationControls.Navigation.IsPan.canceled += TogglePan;

            m_desktopNavigationControls.Navigation.IsLocalRotateXY.started += ToggleLocalRotationXY;
            m_desktopNavigationControls.Navigation.IsLocalRotateXY.canceled += ToggleLocalRotationXY;

            m_desktopNavigationControls.Navigation.IsOrbitalRotate.started += ToggleOrbitalRotation;
            m_desktopNavigationControls.Navigation.IsOrbitalRotate.canceled += ToggleOrbitalRotation;

            m_desktopNavigationControls.Navigation.IsZoomDelta.started += ToggleZoom;
            m_desktopNavigationControls.Navigation.IsZoomDelta.canceled += ToggleZoom;

            m_desktopNavigationControls.Navigation.IsAccelerate.started += ToggleAcceleration;
            m_desktopNavigationControls.Navigation.IsAccelerate.canceled += ToggleAcceleration;

            m_desktopNavigationControls.Navigation.IsPanFocus.started += DoPanFocus;
            m_desktopNavigationControls.Navigation.IsPanFocus.canceled += DoPanFocus;

            m_desktopNavigationControls.Navigation.Pan.performed += DoPan;
            m_desktopNavigationControls.Navigation.LocalRotateXY.performed += DoLocalRotateXY;
            m_desktopNavigationControls.Navigation.OrbitalRotate.performed += DoOrbitalRotate;
            m_desktopNavigationControls.Navigation.ZoomDelta.performed += DoZoom;
            // Wheel scroll is never disabled by a mode, so it zooms in any state.
            m_desktopNavigationControls.Navigation.ZoomScroll.performed += DoZoom;

            // canceled is bound as well so the arrows handler also receives the release.
            m_desktopNavigationControls.Navigation.Arrows.performed += DoPanArrows;
            m_desktopNavigationControls.Navigation.Arrows.canceled += DoPanArrows;
        }

        /// <summary>
        /// Must mirror BindInputActions; method group delegates compare equal, so each -= removes
        /// the matching subscription.
        /// </summary>
        protected virtual void UnbindInputActions()
        {
            m_desktopNavigationControls.Navigation.IsPan.started -= TogglePan;
            m_desktopNavigationControls.Navigation.IsPan.canceled -= TogglePan;

            m_desktopNavigationControls.Navigation.IsLocalRotateXY.started -= ToggleLocalRotationXY;
            m_desktopNavigationControls.Navigation.IsLocalRotateXY.canceled -= ToggleLocalRotationXY;

            m_desktopNavigationControls.Navigation.IsOrbitalRotate.started -= ToggleOrbitalRotation;
            m_desktopNavigationControls.Navigation.IsOrbitalRotate.canceled -= ToggleOrbitalRotation;

            m_desktopNavigationControls.Navigation.IsZoomDelta.started -= ToggleZoom;
            m_desktopNavigationControls.Navigation.IsZoomDelta.canceled -= ToggleZoom;

            m_desktopNavigationControls.Navigation.IsAccelerate.started -= ToggleAcceleration;
            m_desktopNavigationControls.Navigation.IsAccelerate.canceled -= ToggleAcceleration;

            m_desktopNavigationControls.Navigation.IsPanFocus.started -= DoPanFocus;
            m_desktopNavigationControls.Navigation.IsPanFocus.canceled -= DoPanFocus;
            
            m_desktopNavigationControls.Navigation.Pan.performed -= DoPan;
            m_desktopNavigationControls.Navigation.LocalRotateXY.performed -= DoLocalRotateXY;
            m_desktopNavigationControls.Navigation.OrbitalRotate.performed -= DoOrbitalRotate;
            m_desktopNavigationControls.Navigation.ZoomDelta.performed -= DoZoom;
            m_desktopNavigationControls.Navigation.ZoomScroll.performed -= DoZoom;

            m_desktopNavigationControls.Navigation.Arrows.performed -= DoPanArrows;
            m_desktopNavigationControls.Navigation.Arrows.canceled -= DoPanArrows;
        }

        /// <summary>
        /// Toggle the pan mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected virtual void TogglePan(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                // Enabling pan while disabling the other three keeps at most one continuous mode
                // live.
                m_desktopNavigationControls.Navigation.Pan.Enable();
                m_desktopNavigationControls.Navigation.LocalRotateXY.Disable();
                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                m_desktopNavigationControls.Navigation.ZoomDelta.Disable();
                SwitchCursor(CursorType.PAN);
                InvokePanChanged(true);
            }
            else if (p_context.canceled)
            {
                // The cursor is reset only when no other continuous action stayed enabled, but the
                // pan event is raised on every release here.
                m_desktopNavigationControls.Navigation.Pan.Disable();
                // The cursor is only reset when no other held mode stayed enabled.
                if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                }
                InvokePanChanged(false);
            }
        }

        /// <summary>
        /// Toggle local rotation X and Y mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected virtual void ToggleLocalRotationXY(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                m_desktopNavigationControls.Navigation.LocalRotateXY.Enable();
                m_desktopNavigationControls.Navigation.Pan.Disable();
                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                m_desktopNavigationControls.Navigation.ZoomDelta.Disable();
                // Local rotation shares the orbital cursor and the orbital event.
                SwitchCursor(CursorType.ORBITAL);
                InvokeOrbitalChanged(true);
            }
            else if (p_context.canceled)
            {
                m_desktopNavigationControls.Navigation.LocalRotateXY.Disable();
                if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                }
                // Both rotation modes report through OnOrbitalChanged, so false is only sent when
                // the other rotation is not still enabled.
                if (!m_desktopNavigationControls.Navigation.OrbitalRotate.enabled)
                {
                    InvokeOrbitalChanged(false);
                }
            }
        }

        /// <summary>
        /// Toggle the orbital mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected virtual void ToggleOrbitalRotation(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                m_desktopNavigationControls.Navigation.OrbitalRotate.Enable();
                m_desktopNavigationControls.Navigation.Pan.Disable();
                m_desktopNavigationControls.Navigation.LocalRotateXY.Disable();
                m_desktopNavigationControls.Navigation.ZoomDelta.Disable();
                SwitchCursor(CursorType.ORBITAL);
                InvokeOrbitalChanged(true);
            }
            else if (p_context.canceled)
            {
                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                if (!IsInputActive)
                {
                    SwitchCursor(CursorType.DEFAULT);
                }
                // Mirrors the local rotation release: false is held back while LocalRotateXY is
                // still enabled.
                if (!m_desktopNavigationControls.Navigation.LocalRotateXY.enabled)
                {
                    InvokeOrbitalChanged(false);
                }
            }
        }

        /// <summary>
        /// Toggle the zoom mode.
        /// </summary>
        /// <param name="p_context">The current state of the inputs.</param>
        protected virtual void ToggleZoom(InputAction.CallbackContext p_context)
        {
            // Zoom drag raises no changed event and shows the system cursor.
            if (p_context.started)
            {
                m_desktopNavigationControls.Navigation.ZoomDelta.Enable();
                m_desktopNavigationControls.Navigation.Pan.Disable();
                m_desktopNavigationControls.Navigation.LocalRotateXY.Disable();
                m_desktopNavigationControls.Navigation.OrbitalRotate.Disable();
                SwitchCursor(CursorType.DEFAULT);
            }
            else if (p_context.canceled)
            {
                // Releasing leaves the cursor as it is.
                m_desktopNavigationControls.Navigation.ZoomDelta.Disable();
            }
        }

        /// <summary>
        /// Writes the static sensitivity, so it affects every instance; release restores 1 rather
        /// than any earlier value.
        /// </summary>
        private void ToggleAcceleration(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                s_globalSensitivity = m_sensitivity.acceleration;
            }
            else if (p_context.canceled)
            {
                s_globalSensitivity = 1f;
            }
        }

        /// <summary>
        /// Press then release with no drag makes the pan focus handler navigate with the release
        /// context and start ticking; a drag in between clears the flag and the release does
        /// nothing.
        /// </summary>
        private void DoPanFocus(InputAction.CallbackContext p_context)
        {
            if (p_context.started)
            {
                m_canPanFocus = true;
            }

            else if (p_context.canceled)
            {
                if (m_canPanFocus)
                {
                    m_panFocusHandler.Navigate(p_context);
                    if (!m_handlersToUpdate.Contains(m_panFocusHandler))
                    {
                        m_handlersToUpdate.Add(m_panFocusHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Any performed pan cancels a pending pan focus for this press.
        /// </summary>
        private void DoPan(InputAction.CallbackContext p_context)
        {
            m_panHandler.Navigate(p_context);
            m_canPanFocus = false;
        }

        /// <summary>
        /// Queued on both performed and canceled; Contains keeps one entry, and the handler leaves
        /// the list through Completed.
        /// </summary>
        private void DoPanArrows(InputAction.CallbackContext p_context)
        {
            if (!m_handlersToUpdate.Contains(m_panArrowsHandler))
            {
                m_handlersToUpdate.Add(m_panArrowsHandler);
            }
            m_panArrowsHandler.Navigate(p_context);
        }

        private void DoLocalRotateXY(InputAction.CallbackContext p_context)
        {
            m_localRotateXYHandler.Navigate(p_context);
            m_canPanFocus = false;
        }
        
        private void DoOrbitalRotate(InputAction.CallbackContext p_context)
        {
            m_orbitalRotateHandler.Navigate(p_context);
            m_canPanFocus = false;
        }

        /// <summary>
        /// Serves both ZoomDelta and ZoomScroll, so a wheel turn also cancels a pending pan focus.
        /// </summary>
        private void DoZoom(InputAction.CallbackContext p_context)
        {
            m_zoomHandler.Navigate(p_context);
            m_canPanFocus = false;
        }

        /// <summary>
        /// Appends without clearing; Initialize creates a fresh list just before, so one call
        /// leaves no duplicates.
        /// </summary>
        private void RegisterHandlers(List<INavigationHandler> p_handlers)
        {
            foreach (INavigationHandler handler in p_handlers)
            {
                m_handlers.Add(handler);
            }
        }

        /// <summary>
        /// NavigationSensitivity is a struct, so each handler receives its own copy of the current
        /// values.
        /// </summary>
        private void InitializeHandlers(Transform p_cameraRig, Target p_target)
        {
            foreach (INavigationHandler handler in m_handlers)
            {
                handler.Initialize(p_cameraRig, p_target, m_sensitivity);
            }
        }

        /// <summary>
        /// Check if at least one action is active.
        /// </summary>
        /// <returns>True is one or more action are active, false if none.</returns>
        public bool IsNavigating
        {
            // Unlike IsInputActive, this also counts handlers still in the tick list, so it stays
            // true during a timed focus or goto.
            get => m_desktopNavigationControls.Navigation.Pan.enabled ||
                   m_desktopNavigationControls.Navigation.LocalRotateXY.enabled ||
                   m_desktopNavigationControls.Navigation.OrbitalRotate.enabled ||
                   m_desktopNavigationControls.Navigation.ZoomDelta.enabled ||
                   m_handlersToUpdate.Count > 0;
        }

        /// <summary>
        /// Used by the toggles on release to decide whether another held mode still needs its
        /// cursor.
        /// </summary>
        protected bool IsInputActive => m_desktopNavigationControls.Navigation.Pan.enabled ||
                                        m_desktopNavigationControls.Navigation.LocalRotateXY.enabled ||
                                        m_desktopNavigationControls.Navigation.OrbitalRotate.enabled ||
                                        m_desktopNavigationControls.Navigation.ZoomDelta.enabled;

        /// <summary>
        /// Switch between different cursor textures according to the type of input action.
        /// </summary>
        /// <param name="p_cursorType"> Type of cursor </param>
        protected void SwitchCursor(CursorType p_cursorType) 
        {
            switch (p_cursorType) {
                case CursorType.PAN:
                    if (m_cursors.m_panCursorTexture != null) 
                    {
                        // The hotspot is the texture centre, for example (16, 16) for a 32 × 32
                        // cursor.
                        Vector2 hotspot = new Vector2(m_cursors.m_panCursorTexture.width * 0.5f, m_cursors.m_panCursorTexture.height * 0.5f);
                        Cursor.SetCursor(m_cursors.m_panCursorTexture, hotspot, CursorMode.Auto);
                        return;
                    }
                    break;
                case CursorType.ORBITAL:
                    if (m_cursors.m_orbitalCursorTexture != null) 
                    {
                        Vector2 hotspot = new Vector2(m_cursors.m_orbitalCursorTexture.width * 0.5f, m_cursors.m_orbitalCursorTexture.height * 0.5f);
                        Cursor.SetCursor(m_cursors.m_orbitalCursorTexture, hotspot, CursorMode.Auto);
                        return;
                    }
                    break;
            }
            // Reached for DEFAULT and for a missing texture; a null texture restores the system
            // cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
