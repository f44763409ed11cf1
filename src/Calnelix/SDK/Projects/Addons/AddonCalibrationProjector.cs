/*
 * Calibration projector addon; technicalAddon hides its menu even though hideMenu is false.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "CalibrationProjector", hideMenu: false, technicalAddon: true)]
    public class AddonCalibrationProjector : AddonBase
    {
    }
}
