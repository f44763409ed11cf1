/*
 * Mandatory "Display Mode" addon, hidden from the menu by the attribute's default.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(isMandatory: true, name: "Display Mode")]
    public class AddonDisplayMode : SDK.Projects.Addons.AddonBase
    {
    }
}
