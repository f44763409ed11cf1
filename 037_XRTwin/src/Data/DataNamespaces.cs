// Namespaces that the inspector libraries and XRManager import; their types are gone from the tree.
namespace XRTwin.Data.Video { }
namespace XRTwin.Data.Publisher { }
namespace XRTwin.Data.Subscriber { }
