using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Marks the object of a serial hinge joint as the child end of its links; the serial hinge
    /// components require it on their object.
    /// </summary>
    [AddComponentMenu("")]
    public class XdeJointChild2 : MonoBehaviour
    {
    }
}
