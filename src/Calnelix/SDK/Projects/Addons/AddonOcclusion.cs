/*
 * Mandatory "Occlusion" addon, hidden from the menu by the default.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(isMandatory: true, name: "Occlusion")]
    public class AddonOcclusion : SDK.Projects.Addons.AddonBase
    {
    }
}
