/*
 * Pairs a camera with a billboard mode: aligned to the screen or facing the camera.
 */
using UnityEngine;

namespace GARTATRO.Tools
{
    [System.Serializable]
    public struct CameraBillboard
    {
        public Camera camera;
        public BillboardType type;
    }

    [System.Serializable]
	public enum BillboardType
    {
        SCREENALIGN,
        FACECAMERA
    }
}
