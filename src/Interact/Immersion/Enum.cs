using UnityEngine;

namespace Interact.Immersion
{
    /// <summary>
    /// Enum types of detection method for grabbing.
    /// </summary>
    public enum GrabbingDetection
    {
        ComputeAngle,
        Collisions,
        /// <summary>
        /// The combined modes rely on collisions together with a second test, an angle or a
        /// distance.
        /// </summary>
        CollisionsAndAngles,
        CollisionsAndDistance,
        Distance,
        Keyboard,
    }

    /// <summary>
    /// The names count how many fingers touch the object, from none to two.
    /// </summary>
    public enum CollisionState
    {
        NoCollision,
        OneFingerIsColliding,
        TwoFingerAreColliding,
    }
}
