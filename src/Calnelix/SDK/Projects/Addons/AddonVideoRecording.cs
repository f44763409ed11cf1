/*
 * Optional "Video Recording" addon, shown in the menu, with no icon.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name:"Video Recording", isMandatory: false, hideMenu: false)]
    public class AddonVideoRecording : SDK.Projects.Addons.AddonBase
    {
    }
}
