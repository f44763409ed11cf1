/*
 * Optional "Wizard" addon with an icon, shown in the menu.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Wizard", iconName: "Idle_Wizard", hideMenu: false)]
    public class AddonWizard : SDK.Projects.Addons.AddonBase
    {
    }
}
