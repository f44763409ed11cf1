using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Marks an object rebuilt at run time (players, environments) whose kinematics the Studio does
    /// not edit.
    /// </summary>
    public class KinematicsCuller : MonoBehaviour
    {
    }
}
