/*
 * XML-serializable container that groups video source and IMU source configurations with a list of
 * Device entries. It holds data only and has no behaviour.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources;
using Calnelix.SDK.Projects.Tools.Extensions;

namespace Calnelix.SDK.Projects
{
    [Serializable()]
    public class ConfigurationDatabase
    {
        public List<VideoSourceBaseConfiguration> VideoSources;
        public List<IMUSourceBaseConfiguration> IMUSources;
        public List<Device> Devices;
    }
}
