/*
 * Optional "Visualisation" addon with an icon, shown in the menu.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Visualisation", iconName: "Icon_visualisation", hideMenu: false)]
    public class AddonVisualisation : SDK.Projects.Addons.AddonBase
    {
    }
}
