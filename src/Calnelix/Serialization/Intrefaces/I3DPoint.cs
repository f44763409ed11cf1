/*
 * Declares a mutable point with three float coordinates.
 */
using Calnelix.Serialization.Core;

namespace Calnelix.Serialization.Intrefaces
{
    public interface I3DPoint
    {
        float X { get; set; }

        float Y { get; set; }

        float Z { get; set; }
    }
}
