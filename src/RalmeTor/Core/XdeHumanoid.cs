using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Adds humanoid poses; like the base class, calls are dropped unless Humanoid exists and the
    /// simulation is active.
    /// </summary>
    [AddComponentMenu("")]
    public abstract class XdeHumanoid : XdeSkeleton
    {
        [Inject]
        XsmSceneManager m_manager;

        public bool startInNPose = true;

        public abstract xde.client.core.Humanoid Humanoid { get; }

        /// <summary>
        /// Move the humanoid to its initial posture.
        /// </summary>
        public async void GoToInitialPosture()
        {
            await GoToInitialPostureAsync();
        }

        /// <summary>
        /// Move the humanoid to its initial posture.
        /// </summary>
        public async Task GoToInitialPostureAsync()
        {
            if (Humanoid != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                // startInNPose picks the neutral pose, otherwise the T pose.
                if (startInNPose)
                    await Humanoid.call_gotoNeutralPoseAsync();
                else
                    await Humanoid.call_gotoTPoseAsync();
            }
        }

        /// <summary>
        /// Move the humanoid to its neutral posture.
        /// </summary>
        public async void GoToNeutralPosture()
        {
            await GoToNeutralPostureAsync();
        }

        /// <summary>
        /// Move the humanoid to its neutral posture.
        /// </summary>
        public async Task GoToNeutralPostureAsync()
        {
            if (Humanoid != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                await Humanoid.call_gotoNeutralPoseAsync();
        }

        /// <summary>
        /// Move the humanoid to its T posture.
        /// </summary>
        public async void GoToTPosture()
        {
            await GoToTPostureAsync();
        }

        /// <summary>
        /// Move the humanoid to its T posture.
        /// </summary>
        public async Task GoToTPostureAsync()
        {
            if (Humanoid != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                await Humanoid.call_gotoTPoseAsync();
        }
    }
}
