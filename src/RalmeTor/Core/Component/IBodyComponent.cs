using UnityEngine;
using XdeNetwork;
using xde.client;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Interface for body component.
    /// </summary>
    public interface IBodyComponent
    {
        /// <summary>
        /// Register the body component to the interpolation system.
        /// </summary>
        void RegisterInterpolation();
        /// <summary>
        /// Interpolate the body position
        /// </summary>
        void Interpolate(bool published);
    }
}
