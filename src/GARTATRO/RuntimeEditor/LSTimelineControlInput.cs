using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// The input component LSTimelineControl adds to itself. The control reads its keys in its own Update, so
    /// this marks the control as taking input and holds nothing else.
    /// </summary>
    public class LSTimelineControlInput : MonoBehaviour
    {
    }
}
