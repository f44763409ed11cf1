using Calnelix.SDK.Projects.Attributes;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The snapshots module of a project (ModuleSnapshots.xml); its folder keeps the screenshots
    /// and video textures, and since 2.4 the snapshots themselves are kept by the job items.
    /// </summary>
    [RepositoryElement(@"Tools\Snapshots", "ModuleSnapshots.xml")]
    public class ModuleSnapshotsConfigFile : ModuleConfigFileBase
    {
    }
}
