using Calnelix.SDK.Projects.Attributes;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The automatic control module of a project (ModuleAutoControl.xml).
    /// </summary>
    [RepositoryElement(@"Tools\AutoControl", "ModuleAutoControl.xml")]
    public class ModuleAutoControlConfigFile : ModuleConfigFileBase
    {
    }
}
