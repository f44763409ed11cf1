/*
 * Optional "Pose Server" addon with an icon, shown in the menu.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Pose Server", iconName: "Idle_PosServer", hideMenu: false)]
    public class AddonPoseServer : SDK.Projects.Addons.AddonBase
    {
    }
}
