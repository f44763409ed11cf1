using UnityEngine;
using System.Linq;

namespace Interact.Immersion.Navigation
{
    /// <summary>
    /// The class <c>NormalizedArrow</c> defines an arrow, used to represent
    /// the direction of the navigation.
    /// </summary>
    public class NormalizedArrow : MonoBehaviour
    {
        /// <value>Class property <c>m_intensity</c> is between [0, 1]. It
        /// represents the size of the arrow and multiply by the maximum
        /// length of the arrow gives the arrow length.</value>
        [SerializeField]
        [Tooltip("Normalized size for the arrow")]
        [Range(0, 1)]
        private float m_intensity;

        /// <value>Class property <c>m_length</c> represents the maximum length
        /// of the arrow (when intensity is set to 1).</value>
        [SerializeField]
        [Tooltip("Maximum length for the arrow (intensity = 1)")]
        private float m_length;

        [Header("Configuration")]
        /// <value>Class property <c>m_sphere</c> is a virtual sphere
        /// representing the point of view of the user.</value>
        [SerializeField]
        private Transform m_sphere;

        /// <value>Class property <c>m_target</c> is the end of the arrow.
        /// It represents where the user is directing it's gaze. It is oriented
        /// towards the sphere.</value>
        [SerializeField]
        private Transform m_target;

        /// <value>Class property <c>m_line</c> is the line linking the arrow
        /// target to the body of the arrow to improve visibility.</value>
        [SerializeField]
        private LineRenderer m_line;

        /// <value>Class property <c>m_lineOffset</c> is the value to enlarge
        /// the line linking the arrow to its target.</value>
        [SerializeField]
        private float m_lineOffset;

        /// <value>Class property <c>m_isValid</c> is
        /// <c>true</c> if the position aimed by the user is valid.</value>
        private bool m_isValid;

        /// <value>Class property <c>m_direction</c> represents the direction
        /// of the ray to the target.</value>
        private Vector3 m_direction;

        /// <value>Class property <c>m_body</c> is the list of all arrow parts
        /// except the end.</value>
        private Renderer[] m_body;

        /// <value>Class property <c>m_head</c> is the list of all parts of the
        /// end of the arrow.</value>
        private Renderer[] m_head;


        // Properties

        /// <value>Class property <c>Display</c> allows to know if the arrow
        /// is activated.</value>
        public bool Display
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <value>Class property <c>Polar</c> allows to compute new direction
        /// based on angle, not very intuitive to use.</value>
        public Vector2 Polar
        {
            set
            {
                // The angle is clamped, not wrapped, so 370 becomes 360 rather than 10.
                float angle = Mathf.Clamp(value.x, 0, 360);
                float elevation = Mathf.Clamp(value.y, -90, 90);
                const float deg2rad = Mathf.Deg2Rad;
                float cosA = Mathf.Cos(deg2rad * angle);
                float sinA = Mathf.Sin(deg2rad * angle);
                float cosE = Mathf.Cos(deg2rad * elevation);
                float sinE = Mathf.Sin(deg2rad * elevation);
                // This is a spherical-to-Cartesian conversion with angle 0 pointing along +z and
                // 90 along +x. For example, (90, 0) gives (1, 0, 0) and elevation 90 gives (0, 1,
                // 0).
                Direction = new Vector3(sinA * cosE, sinE, cosA * cosE);
            }
        }

        /// <value>Class property <c>IsActivated</c> allows to know if the
        /// arrow is activated.</value>
        public bool IsActivated
        {
            get { return Display; }
            set { Display = value; }
        }

        /// <value>Class property <c>IsValidated</c> allows to know if
        /// the position aimed by the user is valid.</value>
        public bool IsValidated
        {
            get { return m_isValid; }
            set { m_isValid = value; }
        }

        /// <value>Class property <c>Magnitude</c> is a synonym of Intensity.
        /// </value>
        public float Magnitude
        {
            get
            { return Intensity; }
            set
            { Intensity = value; }
        }

        /// <value>Class property <c>Direction</c> is a unit vector corresponding
        /// to the gaze direction.</value>
        public Vector3 Direction
        {
            get { return m_direction; }
            set
            {
                // Normalizing keeps the arrow length equal to intensity times length whatever the
                // input's magnitude. A zero vector stays zero and puts the target at the origin.
                m_direction = value.normalized;
                UpdateDirection();
            }
        }

        /// <value>Class property <c>Intensity</c> ∈ [0,1] is a normalized
        /// length to the target.</value>
        public float Intensity
        {
            get { return m_intensity; }
            set
            {
                m_intensity = value;
                UpdateDirection();
            }
        }

        /// <value>Class property <c>Length</c> is the maximum length of the
        /// arrow, used to scale the normalized intensity.</value>
        public float Length
        {
            get { return m_length; }
            set
            {
                m_length = value;
                UpdateDirection();
            }
        }

        // Functions

        /// <summary>
        /// The function <c>Start</c> initializes bodies and tops list used to
        /// select their color when arrow validity is changed.
        /// </summary>
        private void Start()
        {
            m_body = gameObject.GetComponentsInChildren<Renderer>();
            // The head renderers are found under m_target, so the target has to be a child of this
            // object for the Except call to separate head from body.
            m_head = m_target.GetComponentsInChildren<Renderer>();
            // If the color setters run before Start, m_body and m_head are still null.
            m_body = m_body.Except(m_head).ToArray();
        }

        /// <summary>
        /// The function <c>SetBodyColor</c> is a subfunction for changing only
        /// the color of the body of the arrow.
        /// </summary>
        /// <param name="p_value">Color to use for the body.</param>
        public void SetBodyColor(Color p_value)
        {
            foreach (var object3D in m_body)
            {
                // Accessing the material property gives this renderer its own material instance,
                // so recoloring does not affect other objects that share the material.
                object3D.material.SetColor("_Color", p_value);
                // The emission is the color darkened by a quarter: lerping white 25% toward black
                // gives (0.75, 0.75, 0.75).
                object3D.material.SetColor("_EmissionColor", Color.Lerp(p_value, Color.black, 0.25f));
            }
        }

        /// <summary>
        /// The function <c>SetHeadColor</c> is a subfunction for changing only
        /// the color of the top of the arrow.
        /// </summary>
        /// <param name="p_value">Color to use for the top.</param>
        public void SetHeadColor(Color p_value)
        {
            foreach (var object3D in m_head)
            {
                object3D.material.SetColor("_Color", p_value);
                object3D.material.SetColor("_EmissionColor", Color.Lerp(p_value, Color.black, 0.25f));
            }
        }

        /// <summary>
        /// The function <c>UpdateDirection</c> compute the new direction of the
        /// arrow.
        /// </summary>
        private void UpdateDirection()
        {
            // For example, direction (0, 0, 1), intensity 0.5 and length 2 place the target at (0,
            // 0, 1).
            m_target.localPosition = m_direction * m_intensity * m_length;
            // The parent NavigationController is looked up on every call, so the arrow has to sit
            // under one. The mode names must match the action map names exactly.
            if(GetComponentInParent<NavigationController>().ActiveNavigationStrategy.Equals("Walk"))
            {
                var newPosition = m_target.localPosition;
                // In Walk mode the target is pinned to the sphere's height, so the arrow stays
                // horizontal.
                newPosition.y = m_sphere.localPosition.y;
                m_target.localPosition = newPosition;
            }
            else if (GetComponentInParent<NavigationController>().ActiveNavigationStrategy.Equals("Elevator"))
            {
                var newPosition = m_target.localPosition;
                // In Elevator mode x and y are pinned to the sphere, so only z keeps the offset
                // computed above.
                newPosition.x = m_sphere.localPosition.x;
                newPosition.y = m_sphere.localPosition.y;
                m_target.localPosition = newPosition;
            }
            // Facing the sphere must come before the line end is computed, because that end uses
            // the target's new forward.
            m_target.LookAt(m_sphere.position);
            // The line positions are in this object's local space, so the world forward is
            // converted into that space first.
            Vector3 fwd = transform.InverseTransformDirection(m_target.forward);
            m_line.SetPosition(1, m_target.localPosition + fwd * m_lineOffset);
        }
    }
}
