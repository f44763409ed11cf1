using UnityEngine;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A guiding line drawn as a cubic Bezier curve from origin to destination: it leaves the origin
    /// along its forward axis and enters the destination along the destination's forward axis
    /// (XdeAsbGuidingLine turns both to face each other). Without a destination the line is empty.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Guide/Xde Asb Bezier Laser Beam")]
    public class XdeAsbBezierLaserBeam : MonoBehaviour
    {
        public LineRenderer line;
        public int lineResolution = 20;
        public Transform origin;
        public Transform destination;

        private void LateUpdate()
        {
            if (line == null)
                return;
            if (origin == null || destination == null || lineResolution < 2)
            {
                line.positionCount = 0;
                return;
            }

            Vector3 p0 = origin.position, p3 = destination.position;
            // Control points at a third of the span along each end's forward axis.
            float handle = Vector3.Distance(p0, p3) / 3f;
            Vector3 p1 = p0 + origin.forward * handle, p2 = p3 + destination.forward * handle;

            line.useWorldSpace = true;
            line.positionCount = lineResolution;
            for (int i = 0; i < lineResolution; i++)
            {
                float t = i / (float)(lineResolution - 1), u = 1f - t;
                line.SetPosition(i, u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
            }
        }
    }
}
