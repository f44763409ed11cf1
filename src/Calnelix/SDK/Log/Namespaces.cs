// Namespaces that the files import (with "using") and that hold no type in this part of the SDK.
namespace Calnelix.SDK.Log { }
namespace Calnelix.SDK.Serialisation { }
namespace Calnelix.SDK.Mesh.Components { }
namespace Calnelix.SDK.Projects.Managers { }
namespace Calnelix.SDK.Projects.Requests { }
namespace Calnelix.SDK.Projects.CAD { }
namespace Calnelix.SDK.Projects.Helpers { }
namespace Calnelix.SDK.Projects.Conformity { }
namespace Calnelix.SDK.Projects.Tools.hashing { }
namespace Calnelix.SDK.Projects.Tools.compression { }
namespace Calnelix.SDK.Projects.Tools.bindings { }
namespace Calnelix.SDK.Projects.Tools.csv { }
namespace Calnelix.SDK.Projects.Configurations.Data.Snapshots { }
namespace Calnelix.SDK.Projects.Configurations.Data.ConformityCheck { }
namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.Learning { }
namespace Calnelix.SDK.Projects.ConfigurationItem.Data.References { }
namespace Calnelix.Serialization.Intrefaces.Internal { }

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Imported with "using static" by the CalnelixProject facade; it declares no member.
    /// </summary>
    public static class TypesXML { }
}
