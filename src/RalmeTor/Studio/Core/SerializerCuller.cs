using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Marks an object that is rebuilt at run time: the scene serializer writes neither it nor its
    /// children.
    /// </summary>
    public class SerializerCuller : MonoBehaviour
    {
    }
}
