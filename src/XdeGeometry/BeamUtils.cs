/*
 * Turns a beam's centre polyline into per-point frames or position-plus-rotation displacements,
 * and resamples displacement arrays to fewer points. GenerateOrientations and
 * GenerateDisplacements build the same frames: X along the segment to the next point, Z from
 * crossing it with an up vector carried from the previous frame, Y perpendicular to both.
 * GenerateDisplacements stores each frame as a quaternion from QuaternionFromFrame, which the
 * resamplers interpolate with Quaternion.Lerp.
 */
using UnityEngine;

namespace XdeGeometry {
    public struct Frame {
        public Vector3 X, Y, Z;

        /// <summary>
        /// Instance property, so it needs a Frame value, and it returns the world right, up and
        /// forward axes whatever that value holds.
        /// </summary>
        public Frame Identity {
            get {
                return new Frame {
                    X = Vector3.right,
                    Y = Vector3.up,
                    Z = Vector3.forward
                };
            }
        }
    }

    public struct Disp {
        public Vector3 pos;
        public Quaternion rot;
        public Disp(Vector3 v, Quaternion q) {
            pos = v;
            rot = q;
        }
    }

    public static class BeamUtils {
        /// <summary>
        /// Each part's size comes from the diagonal terms X.x, Y.y and Z.z, with Max(0, …) keeping
        /// rounding from feeding Sqrt a negative. For the world-axes frame w = sqrt(4)/2 = 1 and x,
        /// y, z are 0, the identity.
        /// </summary>
        public static Quaternion QuaternionFromFrame(Frame f) {
            Quaternion o;
            o.w = Mathf.Sqrt(Mathf.Max(0, 1F + f.X.x + f.Y.y + f.Z.z)) / 2F;
            o.x = Mathf.Sqrt(Mathf.Max(0, 1F + f.X.x - f.Y.y - f.Z.z)) / 2F;
            o.y = Mathf.Sqrt(Mathf.Max(0, 1F - f.X.x + f.Y.y - f.Z.z)) / 2F;
            o.z = Mathf.Sqrt(Mathf.Max(0, 1F - f.X.x - f.Y.y + f.Z.z)) / 2F;
            // Copies the sign of the matching off-diagonal difference onto each part, for x the
            // sign of Y.z − Z.y; w stays non-negative.
            o.x *= Mathf.Sign(-o.x * (f.Z.y - f.Y.z));
            o.y *= Mathf.Sign(-o.y * (f.X.z - f.Z.x));
            o.z *= Mathf.Sign(-o.z * (f.Y.x - f.X.y));
            return o;
        }

        /// <summary>
        /// Resamples evenly by index, not distance: count is length/divider truncated, at least 2.
        /// For 10 points and divider 3 the count is 3, p runs 0, 4.5, 9, and the middle sample lies
        /// halfway between points 4 and 5. A divider below 1 logs an error and yields an empty
        /// array.
        /// </summary>
        public static Disp[] GetSimplifiedDisplacements(Disp[] positions, float divider) {
            if (divider < 1) {
                Debug.LogError("can't use a divider < 1 to simplify beams");
                return new Disp[0];
            }
            int dlimit = divider == 1 ? positions.Length : (int)(positions.Length / divider);
            if (dlimit < 2) dlimit = 2;

            Debug.Log("get simplified displacement " + positions.Length + " -> " + dlimit);

            Disp[] np = new Disp[dlimit];
            int org_length = positions.Length;
            for (int i = 0; i < dlimit; i++) {
                // Maps sample i onto the source index range; the last sample gets p equal to the
                // last index and takes the final point exactly.
                float p = (float)(i * (org_length - 1)) / (dlimit - 1);
                int pm = (int)p;
                float pr = p - pm;
                if (pm < (org_length - 1)) {
                    np[i] = new Disp(pr * positions[pm + 1].pos + (1 - pr) * positions[pm].pos,
                        Quaternion.Lerp(positions[pm].rot, positions[pm + 1].rot, pr));
                }
                else
                    np[i] = positions[org_length - 1];
            }
            return np;
        }

        /// <summary>
        /// Resamples evenly by path length: mcoss holds running distance from the first point,
        /// interior samples sit at multiples of total/(count−1), and both end points are copied
        /// unchanged.
        /// </summary>
        public static Disp[] GetModifiedDisplacements(Disp[] original_positions, float divider) {
            if (divider < 1) {
                Debug.LogError("can't use a divider < 1 to simplify beams");
                return new Disp[0];
            }
            int dlimit = divider == 1 ? original_positions.Length : (int)(original_positions.Length / divider);
            if (dlimit < 2) dlimit = 2;

            int n = original_positions.Length;
            float[] mcoss = new float[n];
            mcoss[0] = 0;
            for (int i = 1; i < n; i++) {
                float d = (original_positions[i].pos - original_positions[i - 1].pos).magnitude;
                mcoss[i] = mcoss[i - 1] + d;
            }

            Disp[] dns = new Disp[dlimit];
            dns[0] = original_positions[0];
            dns[dlimit - 1] = original_positions[n - 1];

            float step = mcoss[n - 1] / (dlimit - 1);
            int current = 0;
            // Targets only grow, so current never moves back. For points at x = 0, 1, 3, 6 and
            // divider 1, step is 2; target 2 falls on segment 1–3 with rate 1, giving x = 2 and
            // rotation fraction 1/2.
            for (int i = 1; i < dlimit - 1; i++) {
                float target = i * step;
                while (mcoss[current + 1] < target) {
                    current++;
                }
                float rate = target - mcoss[current];
                Vector3 dir = (original_positions[current + 1].pos - original_positions[current].pos).normalized;
                dns[i] = new Disp(original_positions[current].pos + rate * dir,
                    Quaternion.Lerp(original_positions[current].rot, original_positions[current + 1].rot
                        , rate / (mcoss[current + 1] - mcoss[current])));
            }
            return dns;
        }

        /// <summary>
        /// Returns no frames for null or fewer than two positions. For a segment along +x with up
        /// +y, Z is (0,0,1) and Y is (0,1,0).
        /// </summary>
        public static Frame[] GenerateOrientations(Vector3[] positions) {
            if (positions == null || positions.Length < 2)
                return new Frame[0];
            Frame[] orientations = new Frame[positions.Length];
            int n = orientations.Length;
            Vector3 up = Vector3.up;
            Vector3 dir = positions[1] - positions[0];
            if (Vector3.Cross(dir, up).sqrMagnitude < Mathf.Epsilon)
                up = Vector3.right;
            for (int i = 0; i < n - 1; i++) {
                Vector3 tangent = positions[i + 1] - positions[i];
                tangent = tangent.normalized;
                Vector3 normal = Vector3.Cross(tangent, up);
                // A tangent parallel to the carried up makes the cross product vanish, so up is
                // reseeded with world up, or world right if the tangent lies along world up.
                if (normal.sqrMagnitude < Mathf.Epsilon) {
                    if (Vector3.Cross(tangent, Vector3.up).sqrMagnitude < Mathf.Epsilon)
                        up = Vector3.right;
                    else
                        up = Vector3.up;
                    normal = Vector3.Cross(tangent, up);
                }
                up = Vector3.Cross(normal, tangent);
                up = up.normalized;
                orientations[i] = new Frame {
                    X = tangent,
                    Y = up,
                    Z = normal
                };
            }
            orientations[n - 1] = orientations[n - 2];
            return orientations;
        }

        public static Disp[] GenerateDisplacements(Vector3[] positions) {
            if (positions == null || positions.Length < 2)
                return new Disp[0];
            Disp[] original_positions = new Disp[positions.Length];
            int n = original_positions.Length;
            Vector3 up = Vector3.up;
            Vector3 dir = positions[1] - positions[0];
            if (Vector3.Cross(dir, up).sqrMagnitude < Mathf.Epsilon)
                up = Vector3.right;
            for (int i = 0; i < n - 1; i++) {
                Vector3 tangent = positions[i + 1] - positions[i];
                tangent = tangent.normalized;
                Vector3 normal = Vector3.Cross(tangent, up);
                if (normal.sqrMagnitude < Mathf.Epsilon) {
                    if (Vector3.Cross(tangent, Vector3.up).sqrMagnitude < Mathf.Epsilon)
                        up = Vector3.right;
                    else
                        up = Vector3.up;
                    normal = Vector3.Cross(tangent, up);
                }
                up = Vector3.Cross(normal, tangent);
                up = up.normalized;
                Disp d = new Disp(positions[i],
                    QuaternionFromFrame(new Frame {
                        X = tangent,
                        Y = up,
                        Z = normal
                    }));
                original_positions[i] = d;
            }
            // No segment follows the last point, so it keeps the previous rotation with its own
            // position.
            Disp last = original_positions[n - 2];
            last.pos = positions[n - 1];
            original_positions[n - 1] = last;
            return original_positions;
        }
    }
}
