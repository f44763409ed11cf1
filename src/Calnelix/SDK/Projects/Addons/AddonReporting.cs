/*
 * "Reporting" addon shown in the menu, depending on AddonJobCards with forced display.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Reporting", iconName: "Addon_Report", hideMenu: false)]
    [AddonDependency(typeof(AddonJobCards), true)]
    public class AddonReporting : AddonBase
    {
    }
}
