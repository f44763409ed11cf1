using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Marks an object that takes no part in the assembly scenarios (players, environments): the
    /// ScenarioManager leaves out the scenarios, steps and parts under it, and it is no keypoint
    /// target.
    /// </summary>
    public class AssemblyCuller : MonoBehaviour
    {
    }
}
