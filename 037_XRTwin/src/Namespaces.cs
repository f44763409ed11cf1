// Namespaces that files import and whose types are gone from the tree or stand elsewhere: the inspector
// libraries and XRManager (XRTwin.Data.*), EntityGizmoDrawer (its gizmos are XRTwin.Gizmo and GizmoController), the
// robot, rigid body and point cloud entities, PointCloudType, the alias of PointCloudComponent.
namespace XRTwin.Data.Video { }
namespace XRTwin.Data.Publisher { }
namespace XRTwin.Data.Subscriber { }
namespace LS.Interact.Utility { }
namespace XRTwin.Graphics { }
namespace XRTwin.Store { }
namespace XdeCore.Command { }
namespace XdeCore.Geometry.Mesh { }
namespace RalmeTor.Command { }
namespace xde.network.data { }
namespace XRTwin.UI.Constants { }
