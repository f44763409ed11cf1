// Stand-in for Battlehub's runtime editor, namespace Battlehub.RTCommon: the service locator (IOC, for real),
// the editor root (RTEBase) with its input, selection and drag-and-drop state, runtime windows and cameras, the UI raycaster.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Battlehub.RTCommon
{
    /// <summary>Services by type: the last registered instance answers, else a fallback, else null.</summary>
    public static class IOC
    {
        static readonly Dictionary<Type, List<object>> s_instances = new Dictionary<Type, List<object>>();
        static readonly Dictionary<Type, Func<object>> s_fallbacks = new Dictionary<Type, Func<object>>();

        public static void Register<T>(T instance)
        {
            if (instance == null) return;
            if (!s_instances.TryGetValue(typeof(T), out List<object> list)) s_instances[typeof(T)] = list = new List<object>();
            list.Add(instance);
        }
        public static void Register<T>(Func<T> construct) { RegisterFallback(construct); }
        public static void Unregister<T>(T instance)
        {
            if (instance != null && s_instances.TryGetValue(typeof(T), out List<object> list)) list.Remove(instance);
        }
        public static void RegisterFallback<T>(T instance) { s_fallbacks[typeof(T)] = () => instance; }
        public static void RegisterFallback<T>(Func<T> construct) { s_fallbacks[typeof(T)] = () => construct(); }
        public static void UnregisterFallback<T>() { s_fallbacks.Remove(typeof(T)); }
        public static bool IsRegistered<T>() { return s_instances.TryGetValue(typeof(T), out List<object> list) && list.Count > 0; }
        public static T Resolve<T>()
        {
            if (s_instances.TryGetValue(typeof(T), out List<object> list))
            {
                // A destroyed Unity object no longer answers.
                for (int i = list.Count - 1; i >= 0; i--)
                    if (!(list[i] is UnityEngine.Object o) || o != null) return (T)list[i];
            }
            return s_fallbacks.TryGetValue(typeof(T), out Func<object> f) ? (T)f() : default(T);
        }
        public static void ClearAll() { s_instances.Clear(); s_fallbacks.Clear(); }
    }

    public enum InputAxis { X, Y, Z, Horizontal, Vertical }

    public interface IInput
    {
        float GetAxis(InputAxis axis);
        bool GetPointerDown(int button);
        bool GetPointerUp(int button);
        bool GetPointer(int button);
        bool IsAnyKeyDown();
        bool GetKeyDown(KeyCode key);
        bool GetKey(KeyCode key);
        Vector3 GetPointerXY(int pointer);
    }

    /// <summary>The pointer and keys of the Unity stand-in.</summary>
    public class InputLow : IInput
    {
        public virtual float GetAxis(InputAxis axis)
        {
            switch (axis)
            {
                case InputAxis.X: return Input.GetAxis("Mouse X");
                case InputAxis.Y: return Input.GetAxis("Mouse Y");
                case InputAxis.Z: return Input.GetAxis("Mouse ScrollWheel");
                case InputAxis.Horizontal: return Input.GetAxis("Horizontal");
                default: return Input.GetAxis("Vertical");
            }
        }
        public virtual bool GetPointerDown(int button) { return Input.GetMouseButtonDown(button); }
        public virtual bool GetPointerUp(int button) { return Input.GetMouseButtonUp(button); }
        public virtual bool GetPointer(int button) { return Input.GetMouseButton(button); }
        public virtual bool IsAnyKeyDown() { return Input.anyKeyDown; }
        public virtual bool GetKeyDown(KeyCode key) { return Input.GetKeyDown(key); }
        public virtual bool GetKey(KeyCode key) { return Input.GetKey(key); }
        public virtual Vector3 GetPointerXY(int pointer) { return Input.mousePosition; }
    }

    public delegate void RuntimeSelectionChanged(UnityEngine.Object[] unselectedObjects);

    public interface IRuntimeSelection
    {
        event RuntimeSelectionChanged SelectionChanged;
        UnityEngine.Object activeObject { get; set; }
        GameObject activeGameObject { get; set; }
        UnityEngine.Object[] objects { get; set; }
        GameObject[] gameObjects { get; }
        bool IsSelected(UnityEngine.Object obj);
        void Select(UnityEngine.Object activeObject, UnityEngine.Object[] selection);
    }

    /// <summary>The selected objects; a change (other objects, or another order) raises SelectionChanged with the objects no longer selected.</summary>
    public class RuntimeSelection : IRuntimeSelection
    {
        public event RuntimeSelectionChanged SelectionChanged;
        UnityEngine.Object[] m_objects = new UnityEngine.Object[0];
        UnityEngine.Object m_active;
        public UnityEngine.Object activeObject { get => m_active; set => Select(value, value != null ? new[] { value } : null); }
        public GameObject activeGameObject { get => m_active as GameObject; set => activeObject = value; }
        public UnityEngine.Object[] objects { get => m_objects; set => Select(value != null && value.Length > 0 ? value[0] : null, value); }
        public GameObject[] gameObjects => m_objects.OfType<GameObject>().ToArray();
        public bool IsSelected(UnityEngine.Object obj) { return m_objects.Contains(obj); }
        public void Select(UnityEngine.Object active, UnityEngine.Object[] selection)
        {
            UnityEngine.Object[] old = m_objects;
            m_objects = selection ?? new UnityEngine.Object[0];
            m_active = active;
            if (!old.SequenceEqual(m_objects)) SelectionChanged?.Invoke(old.Except(m_objects).ToArray());
        }
    }

    public interface IDragDrop
    {
        event Action<PointerEventData> BeginDrag;
        event Action<PointerEventData> Drag;
        event Action<PointerEventData> Drop;
        bool InProgress { get; }
        object Source { get; }
        object[] DragObjects { get; }
        void RaiseBeginDrag(object source, object[] dragItems, PointerEventData pointerEventData);
        void RaiseDrag(PointerEventData eventData);
        void RaiseDrop(PointerEventData pointerEventData);
        void Reset();
        void SetCursor(Utils.KnownCursor cursor);
    }

    /// <summary>A drag in progress between BeginDrag and Drop.</summary>
    public class DragDrop : IDragDrop
    {
        public event Action<PointerEventData> BeginDrag;
        public event Action<PointerEventData> Drag;
        public event Action<PointerEventData> Drop;
        public bool InProgress { get; private set; }
        public object Source { get; private set; }
        public object[] DragObjects { get; private set; }
        public void RaiseBeginDrag(object source, object[] dragItems, PointerEventData data)
        {
            Source = source;
            DragObjects = dragItems;
            InProgress = dragItems != null && dragItems.Length > 0;
            if (InProgress) BeginDrag?.Invoke(data);
        }
        public void RaiseDrag(PointerEventData data) { if (InProgress) Drag?.Invoke(data); }
        public void RaiseDrop(PointerEventData data)
        {
            if (!InProgress) return;
            Drop?.Invoke(data);
            Reset();
        }
        public void Reset() { InProgress = false; Source = null; DragObjects = null; ResetCursor(); }
        /// <summary>The cursor the drag shows (where the items may or may not be dropped).</summary>
        public Utils.KnownCursor Cursor { get; private set; }
        public void SetCursor(Utils.KnownCursor cursor) { Cursor = cursor; }
        public void ResetCursor() { Cursor = Utils.KnownCursor.Default; }
    }

    public enum RuntimeWindowType
    {
        None, Game, Scene, Hierarchy, Project, ProjectTree, ProjectFolder, Inspector, Console, Animation, SceneView = Scene,
        ImportFile, OpenProject, SelectAssetLibrary, ToolsPanel, SaveScene, About, SaveFile, OpenFile, SelectColor, SelectObject, Custom
    }

    public enum RPType { Standard, URP, HDRP }

    /// <summary>The render pipeline in use: the stand-in renders nothing, with the standard pipeline.</summary>
    public static class RenderPipelineInfo
    {
        public static RPType Type => RPType.Standard;
    }

    /// <summary>The layer a window's editor graphics are drawn on (standard pipeline only).</summary>
    public class RTEGraphicsLayer : MonoBehaviour { }

    public interface IUIRaycaster
    {
        void Raycast(List<RaycastResult> results);
    }

    /// <summary>The UI under the pointer: what the raycasters of the current event system find at its position.</summary>
    public class UIRaycaster : MonoBehaviour, IUIRaycaster
    {
        public void Raycast(List<RaycastResult> results)
        {
            results.Clear();
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null) eventSystem.RaycastAll(new PointerEventData(eventSystem) { position = Input.mousePosition }, results);
        }
    }

    public enum RuntimeTool { None, Move, Rotate, Scale, View, Rect, Custom }

    /// <summary>The editor's current transform tool, and the tool (such as a box selection) that holds the pointer.</summary>
    public class RuntimeTools
    {
        RuntimeTool m_current = RuntimeTool.Move;
        public event Action ToolChanged;
        public RuntimeTool Current
        {
            get => m_current;
            set { if (m_current == value) return; m_current = value; ToolChanged?.Invoke(); }
        }
        public UnityEngine.Object ActiveTool { get; set; }
        /// <summary>True while the view is being navigated (the handles leave the pointer alone).</summary>
        public bool IsViewing { get; set; }
        public RuntimePivotRotation PivotRotation { get; set; }
    }

    public enum RuntimePivotRotation { Local, Global }

    public interface IRTE
    {
        IInput Input { get; }
        IRuntimeSelection Selection { get; }
        IDragDrop DragDrop { get; }
        RuntimeWindow ActiveWindow { get; }
        event Action<RuntimeWindow> ActiveWindowChanged;
        RuntimeTools Tools { get; }
        IRuntimeObjects Object { get; }
        bool IsDirty { get; set; }
        Utils.CursorHelper CursorHelper { get; }
        Transform Root { get; }
        bool IsInputFieldFocused { get; }
        void ActivateWindow(RuntimeWindow window);
        RuntimeWindow GetWindow(RuntimeWindowType windowType);
    }

    /// <summary>The editor root: input, selection, drag and drop and the registered windows.</summary>
    public class RTEBase : MonoBehaviour, IRTE
    {
        protected readonly HashSet<GameObject> m_windows = new HashSet<GameObject>();
        readonly List<RuntimeWindow> m_windowList = new List<RuntimeWindow>();
        protected int m_zAxis;
        protected InputField m_currentInputField;
        protected TMPro.TMP_InputField m_currentInputFieldTMP;
        RuntimeWindow m_activeWindow;

        public event Action<RuntimeWindow> ActiveWindowChanged;
        public event Action Closed;
        public virtual IInput Input { get; protected set; } = new InputLow();
        public virtual IRuntimeSelection Selection { get; protected set; } = new RuntimeSelection();
        public virtual IDragDrop DragDrop { get; protected set; } = new DragDrop();
        public virtual RuntimeWindow ActiveWindow => m_activeWindow;
        public virtual RuntimeTools Tools { get; } = new RuntimeTools();
        public virtual IRuntimeObjects Object { get; } = new RuntimeObjects();
        public virtual bool IsDirty { get; set; }
        public virtual Utils.CursorHelper CursorHelper { get; } = new Utils.CursorHelper();
        public virtual Transform Root => transform;
        public virtual bool IsInputFieldFocused => (m_currentInputField != null && m_currentInputField.isFocused) || (m_currentInputFieldTMP != null && m_currentInputFieldTMP.isFocused);

        protected virtual void Awake()
        {
            IOC.RegisterFallback<IRTE>(this);
        }
        protected virtual void Update() { UpdateCurrentInputField(); }
        protected virtual void OnDestroy() { IOC.UnregisterFallback<IRTE>(); Closed?.Invoke(); }

        protected void UpdateCurrentInputField()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            m_currentInputField = selected != null ? selected.GetComponent<InputField>() : null;
            m_currentInputFieldTMP = selected != null ? selected.GetComponent<TMPro.TMP_InputField>() : null;
        }

        public virtual void RegisterWindow(RuntimeWindow window) { m_windows.Add(window.gameObject); m_windowList.Add(window); }
        public virtual void UnregisterWindow(RuntimeWindow window) { m_windows.Remove(window.gameObject); m_windowList.Remove(window); }

        /// <summary>The first registered window of that type, null when there is none.</summary>
        public virtual RuntimeWindow GetWindow(RuntimeWindowType windowType)
        {
            return m_windowList.FirstOrDefault(w => w != null && w.WindowType == windowType);
        }

        public virtual void ActivateWindow(RuntimeWindow window)
        {
            if (m_activeWindow == window) return;
            RuntimeWindow previous = m_activeWindow;
            m_activeWindow = window;
            if (previous != null) previous.RaiseDeactivated();
            if (window != null) window.RaiseActivated();
            ActiveWindowChanged?.Invoke(window);
        }
    }

    /// <summary>
    /// A window of the editor; it registers itself with the editor root, which tells it when it is activated
    /// and deactivated. Subclasses override the *Override hooks and OnEnable/OnDisable.
    /// </summary>
    public class RuntimeWindow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] protected RuntimeWindowType m_windowType = RuntimeWindowType.Custom;
        [SerializeField] protected Camera m_camera;
        [SerializeField] bool m_activateOnAnyKey;
        protected IRTE Editor { get; private set; }
        public virtual RuntimeWindowType WindowType { get => m_windowType; set => m_windowType = value; }
        public virtual Camera Camera { get => m_camera; set => m_camera = value; }
        public bool ActivateOnAnyKey { get => m_activateOnAnyKey; set => m_activateOnAnyKey = value; }
        public bool IsActiveWindow => Editor != null && Editor.ActiveWindow == this;
        /// <summary>True between the pointer entering the window and leaving it.</summary>
        public virtual bool IsPointerOver { get; protected set; }

        protected virtual void Awake()
        {
            Editor = IOC.Resolve<IRTE>();
            (Editor as RTEBase)?.RegisterWindow(this);
            AwakeOverride();
        }
        protected virtual void AwakeOverride() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy()
        {
            if (Editor != null && Editor.ActiveWindow == this) Editor.ActivateWindow(null);
            (Editor as RTEBase)?.UnregisterWindow(this);
            OnDestroyOverride();
        }
        protected virtual void OnDestroyOverride() { }
        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
        protected virtual void OnPointerEnterOverride(PointerEventData eventData) { }
        protected virtual void OnPointerExitOverride(PointerEventData eventData) { }
        internal void RaiseActivated() { OnActivated(); }
        internal void RaiseDeactivated() { OnDeactivated(); }
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) { IsPointerOver = true; OnPointerEnterOverride(eventData); }
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) { IsPointerOver = false; OnPointerExitOverride(eventData); }
    }

    /// <summary>A camera that renders into a render texture shown by a RawImage.</summary>
    public class RenderTextureCamera : MonoBehaviour
    {
        [SerializeField] RectTransform m_outputRoot;
        [SerializeField] RawImage m_output;
        public RectTransform OutputRoot { get => m_outputRoot; set => m_outputRoot = value; }
        public RawImage Output { get => m_output; set => m_output = value; }
        public bool Fullscreen { get; set; }
        public bool TryResizeRenderTexture(bool force = true)
        {
            if (m_outputRoot == null) return false;
            Rect rect = m_outputRoot.rect;
            RenderTexture current = m_output != null ? m_output.texture as RenderTexture : null;
            if (!force && current != null && current.width == (int)rect.width && current.height == (int)rect.height) return false;
            if (rect.width < 1 || rect.height < 1) return false;
            // The new texture is only shown by the RawImage; no camera is given it as its target
            // here, so it stays blank, unlike Battlehub's RenderTextureCamera, whose camera
            // renders into the texture it shows.
            if (m_output != null) m_output.texture = new RenderTexture((int)rect.width, (int)rect.height, 24);
            return true;
        }
    }

    public interface IRTECamera
    {
        Camera Camera { get; }
        event Action<IRTECamera> CommandBufferRefresh;
        void RefreshCommandBuffer();
        void Destroy();
    }

    /// <summary>A camera's command buffer, cleared and refilled by the CommandBufferRefresh handlers.</summary>
    public class RTECamera : MonoBehaviour, IRTECamera
    {
        public event Action<IRTECamera> CommandBufferRefresh;
        public Camera Camera => GetComponent<Camera>();
        public UnityEngine.Rendering.CameraEvent Event { get; set; }
        public UnityEngine.Rendering.CommandBuffer CommandBuffer { get; } = new UnityEngine.Rendering.CommandBuffer();
        /// <summary>
        /// In this stub the buffer is never added to the camera, so what the CommandBufferRefresh
        /// handlers record is not drawn; Battlehub's RTECamera attaches its command buffer to the
        /// camera at Event, so what they record is rendered.
        /// </summary>
        public void RefreshCommandBuffer() { CommandBuffer.Clear(); CommandBufferRefresh?.Invoke(this); }
        public void Destroy() { UnityEngine.Object.Destroy(this); }
    }

    /// <summary>Marks a scene object as editable and says which edits it allows.</summary>
    public class ExposeToEditor : MonoBehaviour
    {
        public bool CanTransform { get; set; } = true;
        public bool CanInspect { get; set; } = true;
        public bool CanDuplicate { get; set; } = true;
        public bool CanDelete { get; set; } = true;
        public bool CanRename { get; set; } = true;
        public bool CanCreatePrefab { get; set; } = true;
        public bool AddColliders { get; set; } = true;
        public event Action<ExposeToEditor, Component> ComponentAdded;
        internal static event Action<ExposeToEditor, Component> AnyComponentAdded;
        public T AddComponent<T>() where T : Component
        {
            T component = gameObject.AddComponent<T>();
            ComponentAdded?.Invoke(this, component);
            AnyComponentAdded?.Invoke(this, component);
            return component;
        }
    }

    public interface IRuntimeObjects
    {
        event Action<ExposeToEditor, Component> ComponentAdded;
    }

    /// <summary>The objects exposed to the editor: tells a component added to any of them.</summary>
    public class RuntimeObjects : IRuntimeObjects
    {
        public event Action<ExposeToEditor, Component> ComponentAdded
        {
            add => ExposeToEditor.AnyComponentAdded += value;
            remove => ExposeToEditor.AnyComponentAdded -= value;
        }
    }

    /// <summary>The objects about to be selected; Cancel keeps the current selection.</summary>
    public class RuntimeSelectionChangingArgs : EventArgs
    {
        public IList<UnityEngine.Object> Selected { get; }
        public bool Cancel { get; set; }
        public RuntimeSelectionChangingArgs(IEnumerable<UnityEngine.Object> selected) { Selected = selected.ToList(); }
    }

    public interface IRenderPipelineCameraUtility
    {
        void EnablePostProcessing(Camera camera, bool enable);
        void SetBackgroundColor(Camera camera, Color color);
    }
}
