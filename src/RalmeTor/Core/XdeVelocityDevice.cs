using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Base class for all XDE velocity devices
    /// </summary>
    public abstract class XdeVelocityDevice : XdeDevice
    {
        /// <summary>
        /// Velocity devices expose a velocity component where position devices expose a position
        /// component.
        /// </summary>
        public abstract IVelocityDeviceComponent DeviceComponent { get; }
    }
}
