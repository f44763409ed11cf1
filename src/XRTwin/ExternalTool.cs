using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    /// <summary>
    /// A tool added to the tools bar from outside: its behaviour (told of design and simulation
    /// when it is an IInteractiveTool), the control that starts it, and the application modes it
    /// is active in (a mask).
    /// </summary>
    [System.Serializable]
    public class ExternalTool
    {
        public MonoBehaviour script;
        public Selectable selectable;
        public XRApplicationMode modes;
    }
}
