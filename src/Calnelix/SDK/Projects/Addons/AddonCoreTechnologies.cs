/*
 * Technical "Core Technologies" addon, hidden from the menu.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Core Technologies", hideMenu: true, technicalAddon: true)]
    public class AddonCoreTechnologies : AddonBase
    {
    }
}
