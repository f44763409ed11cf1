/*
 * A concrete IMU source with no fields of its own; its type alone identifies it.
 */
namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources
{
    public class IMUSourceDUO3DConfiguration : IMUSourceBaseConfiguration
    {
    }
}
