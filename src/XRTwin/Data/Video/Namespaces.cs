// Namespaces that files import and whose types are gone from the tree or stand elsewhere: the inspector
// libraries and XRManager (XRTwin.Data.*), EntityGizmoDrawer (its gizmos are XRTwin.Gizmo and GizmoController), the
// robot, rigid body and point cloud entities, PointCloudType, the alias of PointCloudComponent, the application
// states, the ergonomics, web-service trigger, joint, snapping, settings, cursor, timeline, launcher, Virtuose and
// scenario inspector files.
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
namespace Interact.HumanSystem { }
namespace Interact.Locomotion { }
namespace Interact.UI { }
namespace LS.Common.utils { }
namespace LS.XRTwin.Common { }
namespace LS.XRTwin.HierarchyData.Managers.Scene { }
namespace LS.XRTwin.RuntimeEditorExtension.Modules { }
namespace RalmeTor.Common { }
namespace RalmeTor.Core.Environment.Modifiers { }
namespace Replays { }
namespace XRTwin.AppLogic.Events { }
namespace xde_types.studio.reports { }
namespace VirtuoseOutput { }
namespace XRTwin.UI.Inspector.PropertyEditors { }
