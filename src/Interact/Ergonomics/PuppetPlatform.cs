/*
 * Finds the VR laser manipulator mode and its laser pointer at startup, then each frame runs the
 * platform laser handling only while both are active and enabled.
 */
using Interact.Immersion.Modes;
using Interact.Immersion.Tools;
using Interact.Simulation;
using UnityEngine;
using RalmeTor.Core;

namespace Interact.Ergonomics
{
    public class PuppetPlatform : MonoBehaviour
    {
        [SerializeField]
        private VRLaserManipulatorMode m_laserManipMode;
        [SerializeField]
        private LaserPointer m_laserPointer;
        [SerializeField]
        private PlatformMaterialHandler m_innerPlatformHandler;
        [SerializeField]
        private PlatformMaterialHandler m_outerPlatformHandler;

        void Awake()
        {
            // FindObjectsInactive.Include finds the mode even when its object is inactive during
            // Awake, and the pointer search also includes inactive children.
            m_laserManipMode = FindFirstObjectByType<VRLaserManipulatorMode>(FindObjectsInactive.Include);
            m_laserPointer = m_laserManipMode.GetComponentInChildren<LaserPointer>(true);
        }

        void Update()
        {
            if (m_laserPointer.isActiveAndEnabled && m_laserManipMode.isActiveAndEnabled)
            {   
                HandleLaserPointerInteraction();
            }
        }

        private void HandleLaserPointerInteraction()
        {
        }
    }
}
