using System.Collections.Generic;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.VideoSources;
using System;
using Calnelix.SDK.Projects.Configurations.Data.Tracking.SensorSources;

namespace Calnelix.SDK.Projects
{
    /// <summary>
    /// Settings local to this machine; DeviceID selects a Device entry from a
    /// ConfigurationDatabase.
    /// </summary>
    [Serializable()]
    public class LocalConfiguration
    {
        /// <summary>
        /// ID of the user device. Not to be used if not defining a ConfigurationDatabase with unique display properties.
        /// </summary>
        public string DeviceID;

        public bool FlipCamera;

        /// <summary>
        /// Obsolete. For compatibility reason;
        /// </summary>
        public List<VideoSourceBaseConfiguration> VideoSources;


        /// <summary>
        /// Obsolete. For compatibility reason;
        /// </summary>
        public List<IMUSourceBaseConfiguration> IMUSources;
    }

}
