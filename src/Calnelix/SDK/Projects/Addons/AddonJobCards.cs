/*
 * Mandatory "JobCards" addon shown in the menu, depending on AddonSnapshots without forced
 * display.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(isMandatory: true, name: "JobCards", iconName: "Instructions", hideMenu: false)]
    [AddonDependency(typeof(AddonSnapshots), false)]
    public class AddonJobCards : AddonBase
    {
    }

}
