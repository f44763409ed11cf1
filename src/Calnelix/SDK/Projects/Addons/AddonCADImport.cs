/*
 * Mandatory "CAD Import" addon, kept out of the menu.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(isMandatory: true, name: "CAD Import", hideMenu: true)]
    public class AddonCADImport : SDK.Projects.Addons.AddonBase
    {
    }
}
