/*
 * A scriptable asset, created from the editor's asset menu, that stores a serialized list of
 * camera frames and exposes it read-only as an enumeration.
 */
using UnityEngine;
using System.Collections.Generic;
using GARTATRO.XRSuite.UI;

namespace XRTwin
{
[CreateAssetMenu(fileName = "CameraFrameLibrary", menuName = "XRTwin/Library/CameraFrame", order = 1)]
public class ObserverModeLibrary : Library
{
    [System.Serializable]
    public struct ControllerItem
    {
        public ManipulatorComplement.CameraFrame m_cameraFrame;
    }

    [SerializeField] List<ControllerItem> m_cameraFrames;

    public IEnumerable<ControllerItem> CameraFrames { get => m_cameraFrames; }
}
}
