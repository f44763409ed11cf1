/*
 * "Snapshots" addon shown in the menu, depending on AddonVideoTexture without forced display.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Snapshots", iconName: "Idle_Snap", hideMenu: false)]
    [AddonDependency(typeof(AddonVideoTexture), false)]
    public class AddonSnapshots : SDK.Projects.Addons.AddonBase
    {
    }
}
