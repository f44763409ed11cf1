/*
 * Optional "Metadata" addon, hidden from the menu by the default values.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "Metadata")]
    public class AddonMetadata : SDK.Projects.Addons.AddonBase
    {
    }
}
