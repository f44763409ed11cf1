/*
 * Mandatory hidden "Tracking" addon whose Order of -1 ranks below the default 0.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(isMandatory: true, name: "Tracking")]
    public class AddonTracking : SDK.Projects.Addons.AddonBase
    {
        public override int Order { get { return -1; } }
    }
}
