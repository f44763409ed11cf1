/*
 * Computes a ballistic arc from this object's transform, renders it as a flat scrolling ribbon
 * mesh, and places a valid or invalid landing pad at its end. While enabled, Update raises
 * TrajectoryChanged every frame. TeleportController's handler responds by setting Duration,
 * calling UpdateCurve, then setting IsValid and PadOrientation; the orientation comes last because
 * UpdateCurve resets it to straight up. ComputeVelocity derives the launch velocity from the
 * transform's pitch and clamps it by MaxDistance and MaxHeight, and the static ParabolicCurve
 * helpers evaluate positions from it. Start builds the mesh and pads, which the IsValid, IsInPOI
 * and PadOrientation setters depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Navigation
{
    public class TeleportTrajectory : MonoBehaviour
    {
        public event Action<TeleportTrajectory> TrajectoryChanged;

        [SerializeField] private float m_thickness = 0.02f;
        [SerializeField] private float m_timestep = 0.01f;
        [SerializeField] private float m_maxDistance = 7.0f;
        [SerializeField] private float m_maxHeight = 2.0f;
        [SerializeField] private Material m_material;
        [SerializeField] private GameObject m_validPadPrefab;
        [SerializeField] private GameObject m_invalidPadPrefab;
        [SerializeField] private Color m_validColor;
        [SerializeField] private Color m_invalidColor;
        
        /// <summary>
        /// Landing point for the valid pad, written by TeleportController's SetDestination; the
        /// invalid pad uses the last curve point instead.
        /// </summary>
        public Vector3 m_destination;


        private List<Vector3> m_points;
        private Mesh m_mesh;
        private GameObject m_validPad;
        private GameObject m_invalidPad;
        private Vector3 m_padOrientation;

        private float m_duration;
        private bool m_isInPoi;
        private bool m_isValid;

        /// <summary>
        /// Texture scroll rate in UV units per second of Time.time.
        /// </summary>
        float ParabolaSpeed = 6.0f;

        /// <summary>
        /// Gravity in metres per second squared along world down, shared by the curve and by the
        /// clamps in ComputeVelocity.
        /// </summary>
        public static Vector3 Acceleration => Vector3.up * -9.8f;

        public float MaxHeight
        {
            get => m_maxHeight;
            set => m_maxHeight = value;
        }

        public float MaxDistance
        {
            get => m_maxDistance;
            set => m_maxDistance = value;
        }

        public float Angle
        {
            get
            {
                return m_validPad.transform.eulerAngles.y;
            }
        }

        public float Thickness
        {
            get => m_thickness;
            set => m_thickness = value;
        }

        public float Timestep
        {
            get => m_timestep;
            // Clamped so that loops adding the timestep always advance.
            set => m_timestep = Mathf.Max(value, 0.0001f);
        }

        /// <summary>
        /// Seconds of flight to sample; with a 0.01 s timestep, a duration of 1 gives about 100
        /// samples plus the start point.
        /// </summary>
        public float Duration
        {
            get => m_duration;
            set => m_duration = value;
        }



        public Vector3 Velocity
        {
            get
            {
                // Speed is 8 scaled by 90 over the angle between forward and world up: level aim
                // (90 degrees) gives 8, 45 degrees up gives 16, and 45 degrees down (135) gives
                // about 5.3. The direction is the transform's forward.
                var l_forward = Vector3.forward * (8.0f * (90.0f / Vector3.Angle(transform.forward, Vector3.up)));
                return transform.TransformDirection(l_forward);
            }
        }

        public bool IsValid
        {
            get => m_isValid;
            set
            {
                m_isValid = value;
                m_material.color = m_isValid ? m_validColor : m_invalidColor;
                // The valid pad also stays hidden while in a point of interest; IsInPOI applies
                // the same rule.
                m_validPad.SetActive(m_isValid && !m_isInPoi);
                m_invalidPad.SetActive(!m_isValid);
            }
        }

        public bool IsInPOI
        {
            get => m_isInPoi;
            set
            {
                m_isInPoi = value;
                m_validPad.SetActive(m_isValid && !m_isInPoi);
            }
        }

        public Color ValidColor 
        {
            get => m_validColor; 
            set => m_validColor = value;
        }
        public Color InvalidColor
        {
            get => m_invalidColor; 
            set => m_invalidColor = value;
        }

        public Vector3 PadOrientation
        {
            get => m_padOrientation;
            set
            {
                m_padOrientation = value;
                ValidOrientation = m_padOrientation;
                InvalidOrientation = m_padOrientation;
            }
        }

        private Vector3 ValidOrientation
        {
            set
            {
                // The valid pad ends at m_destination. It is turned toward the arc origin, flipped
                // 180 degrees to face away from it, then tilted so its up axis matches the given
                // normal.
                m_validPad.transform.position = m_points.Last();

                m_validPad.transform.position = m_destination;
                var l_rotationFixedXZ = transform.position;
                l_rotationFixedXZ.y = m_validPad.transform.position.y;
                m_validPad.transform.LookAt(l_rotationFixedXZ);
                m_validPad.transform.Rotate(0, 180, 0);

                var l_padCurrentOrientation = m_validPad.transform.up;
                Vector3 l_rotationAxis = Vector3.Cross(l_padCurrentOrientation, value);
                var l_rotationAngle = Vector3.Angle(l_padCurrentOrientation, value);
                m_validPad.transform.Rotate(l_rotationAxis, l_rotationAngle, Space.World);
            }
        }

        private Vector3 InvalidOrientation
        {
            set
            {
                m_invalidPad.transform.position = m_points.Last();
                m_invalidPad.transform.rotation = Quaternion.LookRotation(value);
                // LookRotation points the pad's forward along the normal; the 90 degree turn about
                // local X then makes its up axis the normal.
                m_invalidPad.transform.Rotate(90, 0, 0);
            }
        }

        private void OnEnable()
        {
            // Each enable resets duration and validity and overwrites both colours, replacing any
            // serialized or assigned values. m_isValid is set directly, so the material and pads
            // are not touched here.
            m_duration = 1.0f;
            m_isValid = true;
            m_validColor = new Color(0.12f, 0.42f, 0.61f);
            m_invalidColor = new Color(0.6f, 0.12f, 0.12f);
            m_points = new List<Vector3>();
        }

        private void OnDisable()
        {
            if (m_validPad != null)
            {
                m_validPad.SetActive(false);
            }

            if (m_invalidPad != null)
            {
                m_invalidPad.SetActive(false);
            }
        }

        // Use this for initialization
        private void Start()
        {
            // Marked dynamic because GenerateParabolaMesh rebuilds it on every UpdateCurve.
            m_mesh = new Mesh();
            m_mesh.MarkDynamic();
            m_mesh.name = "Parabolic Pointer";
            m_mesh.vertices = new Vector3[0];
            m_mesh.triangles = new int[0];
            // The pads are children of this object and start hidden.
            m_validPad = Instantiate(m_validPadPrefab, transform);
            m_validPad.SetActive(false);
            m_invalidPad = Instantiate(m_invalidPadPrefab, transform);
            m_invalidPad.SetActive(false);
            UpdateCurve();
        }

        // Update is called once per frame
        private void Update()
        {
            TrajectoryChanged?.Invoke(this);
        }

        public void UpdateCurve()
        {
            var l_fwd = ComputeVelocity();

            ComputeParabolicCurve(l_fwd);
            GenerateParabolaMesh(l_fwd, Time.time * ParabolaSpeed);

            // DrawMesh submits the mesh for the current frame only, so the arc shows only in
            // frames where UpdateCurve runs.
            Graphics.DrawMesh(m_mesh, Matrix4x4.identity, m_material, 0);
        }

        private void GenerateParabolaMesh(Vector3 fwd, float uvoffset)
        {
            int l_vertexCount = m_points.Count * 2;
            Vector3[] l_vertices = new Vector3[l_vertexCount];
            Vector2[] l_uvs = new Vector2[l_vertexCount];

            // The ribbon's width lies along forward cross up, which is horizontal and
            // perpendicular to the aim; each point gets one vertex half the thickness to either
            // side.
            Vector3 l_biNormal = Vector3.Cross(fwd, Vector3.up).normalized;
            l_biNormal *= m_thickness / 2f;

            var offset = uvoffset;
            for (int i = 0; i < m_points.Count; i++)
            {
                l_vertices[2 * i] = m_points[i] - l_biNormal;
                l_vertices[2 * i + 1] = m_points[i] + l_biNormal;
                offset = uvoffset;
                // When the final segment is shorter than the one before, its v coordinate is
                // pulled back to keep texture density even: a previous length of 0.1 and a final
                // length of 0.05 add 0.5 to the offset, so the last v lies half a unit past the
                // previous one.
                if (i == m_points.Count - 1 && i > 1)
                {
                    float lastSegmentLength = (m_points[i - 2] - m_points[i - 1]).magnitude;
                    float currentSegmentLength = (m_points[i] - m_points[i - 1]).magnitude;
                    offset += 1f - currentSegmentLength / lastSegmentLength;
                }

                l_uvs[2 * i] = new Vector2(0, i - offset);
                l_uvs[2 * i + 1] = new Vector2(1, i - offset);
            }

            // Each quad between consecutive point pairs gets four triangles, ABC and CBD plus both
            // again with reversed winding, so the ribbon shows from both sides. That is 12 indices
            // per quad; for example, 3 points give 6 vertices and 24 indices.
            int[] l_triangles = new int[6 * (l_vertices.Length - 2)];
            for (int i = 0; i < l_vertices.Length / 2 - 1; i++)
            {
                int l = 2 * i;
                int r = 2 * i + 1;
                int nextLeft = 2 * i + 2;
                int nextRight = 2 * i + 3;
                l_triangles[12 * i] = l;       //A
                l_triangles[12 * i + 1] = r;   //B
                l_triangles[12 * i + 2] = nextLeft; //C

                l_triangles[12 * i + 3] = nextLeft;  //C
                l_triangles[12 * i + 4] = r;    //B
                l_triangles[12 * i + 5] = nextRight; //D

                l_triangles[12 * i + 6] = nextLeft; //C
                l_triangles[12 * i + 7] = r;   //B
                l_triangles[12 * i + 8] = l;        //A

                l_triangles[12 * i + 9] = nextRight;     //D
                l_triangles[12 * i + 10] = r;   //B
                l_triangles[12 * i + 11] = nextLeft;  //C
            }

            m_mesh.Clear();
            m_mesh.vertices = l_vertices;
            m_mesh.uv = l_uvs;

            m_mesh.triangles = l_triangles;
            m_mesh.RecalculateBounds();
            m_mesh.RecalculateNormals();
        }

        private void ComputeParabolicCurve(Vector3 p_velocity)
        {
            var l_start = transform.position;

            m_points.Clear();
            // The start point is added once on its own and again as the t = 0 sample.
            m_points.Add(l_start);

            for (float l_time = 0; l_time < m_duration; l_time += m_timestep)
            {
                m_points.Add(ParabolicCurve(l_start, p_velocity, Acceleration, l_time));
            }

            // Resets the pad orientation to straight up; callers apply the hit normal after
            // UpdateCurve.
            PadOrientation = Vector3.up;
        }

        public Vector3 ComputeVelocity()
        {
            var l_velocity = Velocity;
            // Horizontal reach is checked against the flight time down to world height 0. If the
            // reach exceeds m_maxDistance, the horizontal velocity is scaled so the reach equals
            // it, and vertical velocity is left unchanged.
            var l_time = GetTimeToDestination(l_velocity);

            var l_globalVelocity = new Vector2(l_velocity.x, l_velocity.z) * l_time;
            if (l_globalVelocity.magnitude > m_maxDistance)
            {
                l_velocity.x = (l_velocity.x * m_maxDistance) / l_globalVelocity.magnitude;
                l_velocity.z = (l_velocity.z * m_maxDistance) / l_globalVelocity.magnitude;
            }

            // Caps upward speed at the value whose apex sits exactly at m_maxHeight, from v
            // squared = 2gh; from y 1.5 with a max height of 2 that is sqrt(9.8), about 3.13 m/s.
            // At or above max height the cap is 0, and downward velocities are never raised.
            var l_maxVerticalVelocity = Mathf.Sqrt(Mathf.Max(2 * Acceleration.y * (transform.position.y - m_maxHeight), 0));
            if (l_velocity.y > l_maxVerticalVelocity)
                l_velocity.y = l_maxVerticalVelocity;

            return l_velocity;
        }

        private float GetTimeToDestination(Vector3 p_velocity)
        {
            var l_start = transform.position;
            // Solves y0 + vy t + 0.5 a t^2 = 0 for the positive root. Example: vy 0 and y0 1.5
            // give sqrt(29.4), about 5.42, divided by 9.8 for about 0.55 s.
            var l_squarePolynomial = p_velocity.y * p_velocity.y - 4 * l_start.y * 0.5f * Acceleration.y;
            return (-p_velocity.y - (float)Math.Sqrt(l_squarePolynomial)) / (1 * Acceleration.y);
        }

        public static float ParabolicCurve(float p_start, float p_velocity, float p_acceleration, float p_time)
        {
            // Constant-acceleration position s + vt + at^2/2, applied per axis by the vector
            // overload.
            return p_start + p_velocity * p_time + 0.5f * p_acceleration * p_time * p_time;
        }

        // Deriv(S_{a,v,s}) = S'_{a,v,s}(t) = v + a*t;
        public static float ParabolicCurveDeriv(float p_velocity, float p_acceleration, float p_time)
        {
            return p_velocity + p_acceleration * p_time;
        }

        public static Vector3 ParabolicCurve(Vector3 p_start, Vector3 p_velocity, Vector3 p_acceleration, float p_time)
        {
            return new Vector3
            {
                x = ParabolicCurve(p_start.x, p_velocity.x, p_acceleration.x, p_time),
                y = ParabolicCurve(p_start.y, p_velocity.y, p_acceleration.y, p_time),
                z = ParabolicCurve(p_start.z, p_velocity.z, p_acceleration.z, p_time)
            };
        }

        public static Vector3 ParabolicCurveDeriv(Vector3 p_velocity, Vector3 p_acceleration, float p_time)
        {
            return new Vector3
            {
                x = ParabolicCurveDeriv(p_velocity.x, p_acceleration.x, p_time),
                y = ParabolicCurveDeriv(p_velocity.y, p_acceleration.y, p_time),
                z = ParabolicCurveDeriv(p_velocity.z, p_acceleration.z, p_time)
            };
        }

        public static TeleportTrajectory InstanciateTrajectory(GameObject p_parent, Material p_material, GameObject p_validPadPrefab, GameObject p_invalidPadPrefab)
        {
            var l_unifiedGameObject = new GameObject("Trajectory");
            // Parented without keeping world position, so the trajectory sits at the parent's
            // origin.
            l_unifiedGameObject.transform.SetParent(p_parent.transform, false);

            // The material and prefabs are assigned after AddComponent but before Start, which
            // needs the prefabs to instantiate the pads.
            var l_trajectory = l_unifiedGameObject.AddComponent<TeleportTrajectory>();
            l_trajectory.m_material = p_material;
            l_trajectory.m_validPadPrefab = p_validPadPrefab;
            l_trajectory.m_invalidPadPrefab = p_invalidPadPrefab;
            return l_trajectory;
        }
    }
}
