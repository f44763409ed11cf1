// Namespaces that files import and whose types are gone from the tree or stand elsewhere: the inspector
// libraries and XRManager (XRTwin.Data.*), EntityGizmoDrawer (its gizmos are XRTwin.Gizmo and GizmoController).
namespace XRTwin.Data.Video { }
namespace XRTwin.Data.Publisher { }
namespace XRTwin.Data.Subscriber { }
namespace LS.Interact.Utility { }
