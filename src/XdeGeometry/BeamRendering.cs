/*
 * Builds Unity meshes that draw a beam from a BeamDescription: its centre polyline, circles at
 * sampled radii, or a tube of constant radius. The radius and tube builders take one frame per
 * point from BeamUtils.GenerateOrientations and place each ring in that frame's Y–Z plane, using
 * offsets from GenerateCircle. They then convert each point into targetTransform's local space.
 * Each call returns a new Mesh and keeps no state.
 */
using UnityEngine;
using System.Collections.Generic;

namespace XdeGeometry {
    public static class BeamRendering {
        /// <summary>
        /// Connects the points in array order as one line strip, using positions as given, without
        /// the local-space conversion the other two builders apply.
        /// </summary>
        public static Mesh GenerateString(string mname, BeamDescription bd) {
            Mesh linesMesh = new Mesh();
            linesMesh.name = mname;
            linesMesh.vertices = bd.positions;
            int[] indices = new int[bd.positions.Length];
            for (int i = 0; i < indices.Length; i++)
                indices[i] = i;
            linesMesh.SetIndices(indices, MeshTopology.LineStrip, 0);
            linesMesh.RecalculateBounds();
            return linesMesh;
        }
        /// <summary>
        /// Draws one closed circle for each kept radii entry, centred on the point its radiiIndices
        /// entry names. An entry is skipped when its index is less than radiusStep past the last
        /// drawn one, so with radiusStep 3 and indices 0,1,2,3,4 only rings 0 and 3 are drawn.
        /// Orientations are empty for fewer than two positions, so indexing them needs at least
        /// two.
        /// </summary>
        public static Mesh GenerateRadiusMesh(string mname, BeamDescription bd, Transform targetTransform, int numSides = 16, int radiusStep = 1) {
            Vector2[] circle = GenerateCircle(numSides);
            var vertices = new List<Vector3>();
            List<int> indices = new List<int>();
            Frame[] orientation = BeamUtils.GenerateOrientations(bd.positions);
            int shift = 0;

            // Lets a first entry at index 0 pass the step test for any radiusStep up to 50.
            int lastradindex = -50;
            for (int j = 0; j < bd.radii.Length; j++) {
                int radindex = bd.radiiIndices[j];
                if ((radindex - lastradindex) < radiusStep)
                    continue;
                lastradindex = radindex;
                var y = orientation[radindex].Y;
                var z = orientation[radindex].Z;
                Vector3 pos = bd.positions[radindex];
                for (int i = 0; i < numSides; i++) {
                    Vector3 poscross = circle[i].x * y + circle[i].y * z;
                    Vector3 origin = targetTransform.InverseTransformPoint(pos + bd.radii[j] * poscross);
                    vertices.Add(origin);
                }
                
                // Pairs neighbouring ring vertices and closes the ring; with numSides 4 the pairs
                // are (0,1),(1,2),(2,3),(0,3). shift grows only for drawn rings, keeping indices
                // aligned with vertices.
                for (int i = 0; i < numSides - 1; i++) {
                    indices.Add(shift + i);
                    indices.Add(shift + i + 1);
                }
                indices.Add(shift); indices.Add(shift + numSides - 1);
                shift += numSides;
            }

            Mesh linesMesh = new Mesh();
            linesMesh.name = mname;
            linesMesh.vertices = vertices.ToArray();
            linesMesh.SetIndices(indices.ToArray(), MeshTopology.Lines, 0);
            linesMesh.RecalculateBounds();
            return linesMesh;
        }

        /// <summary>
        /// Returns null for fewer than two positions; otherwise every position gets a ring of
        /// bd.radius, and neighbouring rings are joined by two triangles per side.
        /// </summary>
        public static Mesh GenerateTubeMesh(string mname, BeamDescription bd, Transform targetTransform, int numSides = 8) {
            Frame[] orientation = BeamUtils.GenerateOrientations(bd.positions);
            if (orientation.Length == 0)
                return null;
            Mesh tubeMesh = new Mesh();
            tubeMesh.name = mname;
            int n_coords = bd.positions.Length;
            int n_vertices = numSides;
            Vector2[] circle = GenerateCircle(numSides);
            Vector3[] vertices = new Vector3[n_coords * n_vertices];
            Vector3[] normals = new Vector3[n_coords * n_vertices];
            int shift = 0;

            for (int i = 0; i < n_coords; i++) {
                Vector3 pos = bd.positions[i];
                for (int j = 0; j < n_vertices; j++) {
                    Vector3 poscross = circle[j].x * orientation[i].Y + circle[j].y * orientation[i].Z;
                    // The ring offset is a unit vector from the centre, so rotated into local
                    // space it serves as the outward normal.
                    normals[shift] = targetTransform.InverseTransformDirection(poscross);
                    Vector3 origin = targetTransform.InverseTransformPoint(pos + bd.radius* poscross);
                    vertices[shift] = origin;
                    shift++;
                }
            }
            tubeMesh.vertices = vertices;
            tubeMesh.normals = normals;
            // Each of the n_coords-1 gaps holds numSides quads of six indices, so 3 positions with
            // 8 sides give 96.
            int[] indices = new int[(n_coords - 1) * 6 * n_vertices];
            int index = 0;
            for (int i = 0; i < n_coords - 1; i++) {
                int start = i * n_vertices;
                for (int j = 0; j < n_vertices - 1; j++) {
                    indices[index++] = start + j;
                    indices[index++] = start + j + 1;
                    indices[index++] = start + j + n_vertices + 1;
                    indices[index++] = start + j;
                    indices[index++] = start + j + n_vertices + 1;
                    indices[index++] = start + j + n_vertices;
                }
                // Closes the band with the quad from the last ring vertex back to the first; with
                // 8 sides and start 0 the triangles are (7,0,8) and (7,8,15).
                indices[index++] = start + n_vertices - 1;
                indices[index++] = start;
                indices[index++] = start + n_vertices;
                indices[index++] = start + n_vertices - 1;
                indices[index++] = start + n_vertices;
                indices[index++] = start + n_vertices + n_vertices - 1;
            }
            tubeMesh.triangles = indices;
            tubeMesh.RecalculateBounds();
            return tubeMesh;
        }

        /// <summary>
        /// Points are evenly spaced by angle from (1,0); with 4 they are about
        /// (1,0),(0,1),(-1,0),(0,-1). The start is not repeated, so callers close each ring, and
        /// nPoints 0 yields an empty array.
        /// </summary>
        public static Vector2[] GenerateCircle(int nPoints) {
            Vector2[] circlePoints = new Vector2[nPoints];
            float invNPoints = 1.0f / nPoints;
            for (int i = 0; i < nPoints; i++) {
                float angle = Mathf.PI * 2 * (i) * invNPoints;
                Vector2 point = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                circlePoints[i] = point;
            }
            return circlePoints;
        }
    }
}
