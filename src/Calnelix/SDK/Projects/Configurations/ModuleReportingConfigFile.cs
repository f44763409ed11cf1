using Calnelix.SDK.Projects.Attributes;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The reporting module of a project (ModuleReporting.xml); since 2.4 its comments and markers
    /// are kept by the job items.
    /// </summary>
    [RepositoryElement(@"Tools\Reporting", "ModuleReporting.xml")]
    public class ModuleReportingConfigFile : ModuleConfigFileBase
    {
    }
}
