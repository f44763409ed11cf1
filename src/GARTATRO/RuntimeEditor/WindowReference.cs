using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Hands the scene's main window (the window manager) to the components that need it.</summary>
    public class WindowReference : MonoBehaviour
    {
        public MainWindow manager;
    }
}
