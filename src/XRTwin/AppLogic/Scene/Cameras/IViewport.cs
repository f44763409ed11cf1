using System;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.EventSystems;
using XRTwin.UI.Scene;

namespace XRTwin.AppLogic.Scene.Cameras
{
    /// <summary>
    /// The scene viewport: the camera it shows (directly on desktop, as a copied image on tablet),
    /// the pointer events inside it, and the widgets and controllers it holds.
    /// </summary>
    public interface IViewport
    {
        delegate void PointerStateChanged(PointerEventData p_eventData, bool p_isInView);
        delegate void PointerEvent(PointerEventData p_eventData);

        Camera Camera { get; }
        ViewType CurrentViewType { get; }
        bool IsPointerHover { get; }

        event Action CameraResized;
        event Action<bool> ActiveStateChanged;
        event PointerStateChanged PointerInView;
        event PointerEvent PointerHover;
        event PointerEvent PointerRelease;
        event PointerEvent PointerClick;
        event PointerEvent PointerDrag;
        Action<PointerEventData> OnDoubleClick { get; set; }

        NavigationGizmo NavigationGizmo { get; }
        ObjectHandlesController HandlesController { get; }
        SelectionController SelectionController { get; }
        WidgetToggle POVWidget { get; }
        WidgetToggle TransformWidget { get; }

        void SetCamera(Camera p_camera, ViewType p_type);
        Texture2D GetTexture(int p_width, int p_height);
    }
}
