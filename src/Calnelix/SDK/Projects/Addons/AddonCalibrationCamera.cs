/*
 * Calibration camera addon; technicalAddon hides its menu even though hideMenu is false.
 */
namespace Calnelix.SDK.Projects.Addons
{
    [AddonConfiguration(name: "CalibrationCamera", hideMenu: false, technicalAddon: true)]
    public class AddonCalibrationCamera : AddonBase
    {
    }
}
