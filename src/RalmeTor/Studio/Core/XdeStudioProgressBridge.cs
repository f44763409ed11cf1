using UnityEngine;
using Zenject;
using RalmeTor.Core;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Hands on the steps of the scene's physics start and stop (XsmSceneManager.Progress, whose
    /// step numbers are the order of STARTING_OPERATION) as ProgressReport, for a progress display.
    /// </summary>
    public class XdeStudioProgressBridge : MonoBehaviour
    {
        public enum STARTING_OPERATION
        {
            GENERATING_MODELS,
            GENERATING_RIGID_BODIES,
            GENERATING_JOINTS,
            GENERATING_BEHAVIOR,
            GENERATING_ENDED,
            STARTING_STOP,
            STARTING_LOAD_TABLE,
            STARTING_UNLOAD_SCENE
        }

        public delegate void ProgressReportHandler(STARTING_OPERATION operation, float ratio);
        public event ProgressReportHandler ProgressReport;

        XsmSceneManager manager;

        [Inject]
        public void Register(XsmSceneManager sceneManager)
        {
            if (manager != null)
                manager.Progress -= Report;
            manager = sceneManager;
            manager.Progress += Report;
        }

        void OnDestroy()
        {
            if (manager != null)
                manager.Progress -= Report;
        }

        void Report(int step, float ratio)
        {
            ProgressReport?.Invoke((STARTING_OPERATION)step, ratio);
        }
    }
}
