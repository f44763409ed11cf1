/*
 * Keeps three transform handles aimed at the runtime editor's current selection and lets callers
 * show or hide each one. InitTransformHandles first creates, as an inactive child, any handle not
 * assigned in the inspector. It then subscribes once to the selection's change event and applies
 * the current selection at once; OnDestroy removes that subscription. Enabling or disabling a
 * handle only activates or deactivates its game object.
 */
using System.Linq;
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// The viewport's transform handles (move, rotate, scale) and its grid. The handles are made on
    /// InitTransformHandles when the scene holds none; each enabled handle acts on the selected
    /// objects, a disabled one is hidden.
    /// </summary>
    public class ObjectHandlesController : MonoBehaviour
    {
        [SerializeField] private PositionHandle m_positionHandle;
        [SerializeField] private RotationHandle m_rotationHandle;
        [SerializeField] private ScaleHandle m_scaleHandle;

        private IRuntimeSelection m_selection;

        public PositionHandle PositionHandle => m_positionHandle;
        public RotationHandle RotationHandle => m_rotationHandle;
        public ScaleHandle ScaleHandle => m_scaleHandle;

        public bool IsGridEnabled { get; set; }

        public bool IsPositionHandleEnabled
        {
            get => IsEnabled(m_positionHandle);
            set => Enable(m_positionHandle, value);
        }

        public bool IsRotationHandleEnabled
        {
            get => IsEnabled(m_rotationHandle);
            set => Enable(m_rotationHandle, value);
        }

        public bool IsScaleHandleEnabled
        {
            get => IsEnabled(m_scaleHandle);
            set => Enable(m_scaleHandle, value);
        }

        public void InitTransformHandles()
        {
            // Handles assigned in the inspector are kept; only the null ones are created here.
            if (m_positionHandle == null) m_positionHandle = CreateHandle<PositionHandle>();
            if (m_rotationHandle == null) m_rotationHandle = CreateHandle<RotationHandle>();
            if (m_scaleHandle == null) m_scaleHandle = CreateHandle<ScaleHandle>();

            // This check keeps repeated InitTransformHandles calls from subscribing twice.
            if (m_selection == null)
            {
                // If no IRTE resolves, m_selection stays null and every handle gets an empty
                // target array.
                m_selection = IOC.Resolve<IRTE>()?.Selection;
                if (m_selection != null) m_selection.SelectionChanged += OnSelectionChanged;
            }
            // Called directly so that the handles target whatever is already selected, before any
            // change event arrives.
            OnSelectionChanged(null);
        }

        private void OnDestroy()
        {
            if (m_selection != null) m_selection.SelectionChanged -= OnSelectionChanged;
        }

        private T CreateHandle<T>() where T : BaseHandle
        {
            GameObject l_handle = new GameObject(typeof(T).Name);
            l_handle.transform.SetParent(transform, false);
            // New handles start inactive, so they stay hidden until a caller enables them.
            l_handle.SetActive(false);
            return l_handle.AddComponent<T>();
        }

        private void OnSelectionChanged(Object[] p_unselectedObjects)
        {
            // Each selected game object contributes its transform, and all three handles share
            // this one array.
            Transform[] l_targets = m_selection != null ? m_selection.gameObjects.Select(p_object => p_object.transform).ToArray() : new Transform[0];
            foreach (BaseHandle l_handle in new BaseHandle[] { m_positionHandle, m_rotationHandle, m_scaleHandle })
            {
                if (l_handle != null) l_handle.Targets = l_targets;
            }
        }

        /// <summary>
        /// A missing handle counts as disabled, and Enable ignores it.
        /// </summary>
        private static bool IsEnabled(BaseHandle p_handle) => p_handle != null && p_handle.gameObject.activeSelf;

        private static void Enable(BaseHandle p_handle, bool p_enabled)
        {
            if (p_handle != null) p_handle.gameObject.SetActive(p_enabled);
        }
    }
}
