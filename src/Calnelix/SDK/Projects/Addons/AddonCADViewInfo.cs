/*
 * "CADViewInfo" addon shown in the menu, depending on AddonJobCards without forced display.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "CADViewInfo", iconName: "Icon_cadView", hideMenu: false)]
    [AddonDependency(typeof(AddonJobCards), false)]
    public class AddonCADViewInfo : SDK.Projects.Addons.AddonBase
    {
    }
}
