/*
 * Turns a polygon outline into triangles. Process first uses the signed area from Area to build an
 * index list that runs counter-clockwise. It then walks that list, cutting off each corner that
 * IsEar accepts, appending its triangle and removing the middle vertex until two indices remain.
 * IsEar rejects reflex or flat corners, and through Inside any corner that holds another remaining
 * vertex.
 */
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin {
    /// <summary>
    /// Ear-clipping triangulation of a simple polygon (outline not closed, either winding).
    /// </summary>
    public static class Triangulate {

        /// <summary>
        /// Appends three points per triangle to p_result; false when the outline has fewer than
        /// three points or is not a simple polygon.
        /// </summary>
        public static bool Process(IList<Vector2> p_contour, ref IList<Vector2> p_result) {
            int n = p_contour.Count;
            if (n < 3) {
                return false;
            }
            // Works on a counter-clockwise index list.
            var indices = new List<int>(n);
            // A positive shoelace area means the outline already runs counter-clockwise; otherwise
            // the indices are reversed, e.g. n = 4 gives 3, 2, 1, 0.
            bool ccw = Area(p_contour) > 0f;
            for (int i = 0; i < n; i++) {
                indices.Add(ccw ? i : n - 1 - i);
            }

            // Allows two full passes without a cut and is reset after every cut; when it runs out
            // no ear was found, and false is returned with the triangles cut so far still in
            // p_result.
            int guard = 2 * n;
            int v = n - 1;
            while (indices.Count > 2) {
                if (guard-- <= 0) {
                    return false;
                }
                // u, v, w are consecutive positions that wrap to 0 past the end; starting with v =
                // n - 1 makes the first corner n - 1, 0, 1.
                int u = v >= indices.Count ? 0 : v;
                v = u + 1 >= indices.Count ? 0 : u + 1;
                int w = v + 1 >= indices.Count ? 0 : v + 1;
                if (IsEar(p_contour, indices, u, v, w)) {
                    p_result.Add(p_contour[indices[u]]);
                    p_result.Add(p_contour[indices[v]]);
                    p_result.Add(p_contour[indices[w]]);
                    indices.RemoveAt(v);
                    guard = 2 * indices.Count;
                }
            }
            return true;
        }

        static float Area(IList<Vector2> p_contour) {
            float area = 0f;
            for (int p = p_contour.Count - 1, q = 0; q < p_contour.Count; p = q++) {
                area += p_contour[p].x * p_contour[q].y - p_contour[q].x * p_contour[p].y;
            }
            return area * 0.5f;
        }

        static bool IsEar(IList<Vector2> p_contour, List<int> p_indices, int u, int v, int w) {
            Vector2 a = p_contour[p_indices[u]], b = p_contour[p_indices[v]], c = p_contour[p_indices[w]];
            // The cross product of ab and ac is zero or negative for a collinear or clockwise
            // (reflex) corner, which cannot be an ear.
            if ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) <= Mathf.Epsilon) {
                return false;
            }
            for (int i = 0; i < p_indices.Count; i++) {
                if (i == u || i == v || i == w) {
                    continue;
                }
                if (Inside(a, b, c, p_contour[p_indices[i]])) {
                    return false;
                }
            }
            return true;
        }

        static bool Inside(Vector2 a, Vector2 b, Vector2 c, Vector2 p) {
            float ab = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
            float bc = (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x);
            float ca = (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x);
            // All three edge tests non-negative means p lies inside or on an edge of the
            // counter-clockwise triangle, so points on an edge also block the ear.
            return ab >= 0f && bc >= 0f && ca >= 0f;
        }
    }
}
