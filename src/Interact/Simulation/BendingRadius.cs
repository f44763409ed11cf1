/*
 * Estimates a cable's local bending radius at one rendered point from its two neighbours, and maps
 * that radius to a folded or a flat color.
 */
using System.Collections.Generic;
using UnityEngine;
using Interact.XdeExtension;

namespace Interact.Simulation
{
    public static class BendingRadius
    {
        public static float CalculateOsculatingCircleRadius(List<XdeBeamMeshRenderer.BeamPoint> p_tdisp, int p_i, out Vector3 p_normalDirection)
        {
            var h1 = 1;
            var h2 = 1;

            // Clamps the index to 1..Count-2 so both neighbours exist; with 10 points, 0 becomes 1
            // and 9 becomes 8.
            p_i = (p_i - h1) < 0 ? h1 : (p_i + h2) >= p_tdisp.Count ? (p_tdisp.Count - 1) - h2 : p_i;

            Vector3 w = 0.5f * (p_tdisp[p_i + h2].pos - p_tdisp[p_i - h1].pos);

            Vector3 v = (p_tdisp[p_i + h2].pos - 2 * p_tdisp[p_i].pos + p_tdisp[p_i - h1].pos) / (w.magnitude * w.magnitude);

            // w.normalized has length 1, so k is the size of v's part perpendicular to the chord;
            // collinear points give k = 0 and a radius of +Infinity.
            var k = Vector3.Cross(w.normalized, v).magnitude / Mathf.Pow(w.normalized.magnitude, 3f);

            p_normalDirection = v.normalized;

            return 1f / k;
        }

        public static Color32 ConvertOsculatingRadiusToColor(float p_radiusOfOsculatingSphere, float p_minimalRadius,Color32 p_flattenCableColor,Color32 p_foldedCableColor)
        {
            // A radius equal to the minimum counts as folded.
            if (p_radiusOfOsculatingSphere <= p_minimalRadius)
            {
                return p_foldedCableColor;
            }

            return p_flattenCableColor;
        }
    }
}
