/*
 * Mandatory "Video Texture" addon, hidden from the menu by the default.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(isMandatory: true, name: "Video Texture")]
    public class AddonVideoTexture : SDK.Projects.Addons.AddonBase
    {
    }
}
