using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    /// <summary>
    /// Base class for all XDE position devices
    /// </summary>
    public abstract class XdePositionDevice : XdeDevice
    {
        /// <summary>
        /// Every position device must return the component that supplies its position data.
        /// </summary>
        public abstract IPositionDeviceComponent DeviceComponent { get; }
    }
}
