using UnityEngine;

namespace Interact.Geometry
{
    public static class Maths3D
    {
        /// <summary>
        /// The point nearest to p_point on the polyline p_lines (segments between consecutive points), its distance, and
        /// the indices of the nearest segment's two ends in p_closestLineIds. With fewer than two points, the first point
        /// (or p_point itself when there is none) at an infinite distance.
        /// </summary>
        public static Vector3 GetClosestPointToLines(Vector3 p_point, Vector3[] p_lines, out float p_distance, int[] p_closestLineIds)
        {
            p_distance = float.PositiveInfinity;
            Vector3 l_closest = p_lines.Length > 0 ? p_lines[0] : p_point;
            for (int i = 0; i + 1 < p_lines.Length; i++)
            {
                Vector3 l_segment = p_lines[i + 1] - p_lines[i];
                float l_t = l_segment.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p_point - p_lines[i], l_segment) / l_segment.sqrMagnitude) : 0f;
                Vector3 l_candidate = p_lines[i] + l_segment * l_t;
                float l_distance = Vector3.Distance(p_point, l_candidate);
                if (l_distance < p_distance)
                {
                    p_distance = l_distance;
                    l_closest = l_candidate;
                    p_closestLineIds[0] = i;
                    p_closestLineIds[1] = i + 1;
                }
            }
            return l_closest;
        }
    }
}
