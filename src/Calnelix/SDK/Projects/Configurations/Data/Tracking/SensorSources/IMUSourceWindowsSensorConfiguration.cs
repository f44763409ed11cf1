/*
 * A concrete IMU source with no fields of its own; its type alone identifies it.
 */
using System.Xml.Serialization;

using Calnelix.Serialization.Core;

namespace Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources
{
    public class IMUSourceWindowsSensorConfiguration : IMUSourceBaseConfiguration
    {
    }
}
