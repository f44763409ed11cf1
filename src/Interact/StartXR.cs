/*
 * Starts the XR runtime when the scene has exactly one active PlayerInfo and that player uses an
 * HMD display, and stops it again when this object is destroyed. StartOpenXr waits for the XR
 * settings and manager to exist, initializes the loader and starts its subsystems. StopOpenXr
 * reverses both steps only when initialization has completed.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Interact.Actors;
using UnityEngine.XR.Management;

namespace Interact
{
    public class StartXr : MonoBehaviour
    {
        private async void Start()
        {
            PlayerInfo[] tmpPlayers = FindObjectsByType<PlayerInfo>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            // With zero players or more than one, XR is not started.
            if (tmpPlayers.Length == 1)
            {
                PlayerInfo tmpPlayer = tmpPlayers.FirstOrDefault();

                if (tmpPlayer?.DisplayDevice == DisplayDevice.HMD)
                {
                    await this.StartOpenXr();
                }
            }
        }

        private void OnDestroy()
        {
            this.StopOpenXr();
        }

        public async Task StartOpenXr()
        {
            // Polls every 100 ms until the XR settings and manager are available; the loop has no
            // time limit.
            while (XRGeneralSettings.Instance == null || XRGeneralSettings.Instance.Manager == null)
            {
                await Task.Delay(100);
            }

            // An already initialized manager is left as it is, so a repeated call does not
            // initialize the loader twice.
            if (XRGeneralSettings.Instance.Manager.isInitializationComplete)
            {
                return;
            }

            XRGeneralSettings.Instance.Manager.InitializeLoaderSync();
            XRGeneralSettings.Instance.Manager.StartSubsystems();
        }

        public void StopOpenXr()
        {
            // Skips shutdown when the manager is missing or was never initialized, for example
            // when Start did not find an HMD player.
            if (XRGeneralSettings.Instance?.Manager == null || !XRGeneralSettings.Instance.Manager.isInitializationComplete)
            {
                return;
            }

            XRGeneralSettings.Instance.Manager.StopSubsystems();
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
        }
    }
}
