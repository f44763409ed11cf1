using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The Studio's application state (a scene object): the mode its panels are shown in, and the
    /// scene that follows the splash screen.
    /// </summary>
    public class ApplicationManager : MonoBehaviour
    {
        public enum ApplicationMode { PREPARATION, SIMULATION, REPORTING, CAPTURE, COLLABORATION }

        /// <summary>
        /// The build index of the application's start scene; the splash screen is scene 0.
        /// </summary>
        public const int START_SCENE_INDEX = 1;

        public static ApplicationMode CurrentMode { get; set; } = ApplicationMode.PREPARATION;

        public static void LoadStartScene()
        {
            SceneManager.LoadScene(START_SCENE_INDEX, LoadSceneMode.Single);
        }
    }
}
