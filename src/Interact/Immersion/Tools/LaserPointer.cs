/*
 * Casts a laser from this transform along its forward axis and draws it as a two-point line. The
 * line ends at the nearest hit, or at the full length when nothing is hit. Awake starts the first
 * point-cloud raycast scene it finds. When m_hitPointClouds is true, Update queries through
 * UniversalRaycast; otherwise it uses plain physics hits wrapped in the same hit type. Optional
 * snapping moves the hit marker to a snap point. SetActive switches the pointer on or off and
 * clears its hits and snap state when switching off.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Interact.Immersion.Tools
{
    public class LaserPointer : MonoBehaviour
    {
        [Header("Laser")]
        [SerializeField] private LineRenderer m_laser;
        [SerializeField] private GameObject m_hitPoint;

        [Header("Raycast")]
        [SerializeField, Min(0), Tooltip("Length of raycast")] private float m_length = 10;
        /// <summary>
        /// Bitwise NOT of bit 2 selects every layer except layer 2.
        /// </summary>
        [SerializeField] private LayerMask m_mask = ~ (1 << 2);
        [SerializeField] private bool m_hitPointClouds = true;

        [Header("Options")]
        [SerializeField] private bool m_snapToShapes;

        [SerializeField] private bool m_activeAtStart;

        /// <summary>
        /// Sorted nearest first, so index 0 is the closest hit; SetActive(false) resets it to an
        /// empty array.
        /// </summary>
        private UniversalRaycastHit[] m_hits;

        private cysario.unity.OctopclRaycastScene m_scenePcl;
        
        /// <summary>
        /// Assigned from outside and passed to Snap.GetSnapPoint as the reference point;
        /// SetActive(false) clears it along with the current snap point.
        /// </summary>
        private Snap.SnapPoint m_firstSnapPoint;
        private Snap.SnapPoint m_currentSnapPoint;

        private Vector3 m_endPoint;

        private bool m_isActive;

        public bool SnapToShapes
        {
            get => m_snapToShapes;
            set => m_snapToShapes = value;
        }

        public UniversalRaycastHit[] Hits => m_hits;
        public UniversalRaycastHit CurrentHit => m_hits.Length == 0 ? default : m_hits[0];
        public bool HasHit => m_hits.Length != 0;

        public Snap.SnapPoint FirstSnapPoint { get => m_firstSnapPoint; set => m_firstSnapPoint = value; }
        public Snap.SnapPoint CurrentSnapPoint => m_currentSnapPoint;

        public Vector3 EndPoint => m_endPoint;

        public bool IsActive => m_isActive;

        public float MaxLength { get => m_length; set => m_length = value; }

        void Awake()
        {
            // Only the first scene found is used, and its server is started from each
            // LaserPointer's Awake.
            cysario.unity.OctopclRaycastScene[] scenes = FindObjectsByType<cysario.unity.OctopclRaycastScene>(FindObjectsSortMode.None);
            if (scenes.Length > 0) 
            {
                m_scenePcl = scenes[0];
                m_scenePcl.StartServer();
            }
            else
            {
                Debug.LogWarning("Could not find octopcl raycast scene. Please recreate [PhysicsManager]");
            }
        }

        void Start()
        {
            SetActive(m_activeAtStart);
        }

        void Update()
        {
            if (!IsActive) return;

            // Default end when nothing is hit, e.g. position (0,1,0), forward (0,0,1), length 10
            // gives (0,1,10).
            m_endPoint = transform.position + transform.forward * m_length;
            Ray ray = new Ray(transform.position, transform.forward);

            if (m_hitPointClouds)
            {
                m_hits = UniversalRaycast.RaycastAll(ray, m_length, m_mask, QueryTriggerInteraction.UseGlobal).OrderBy(p_hit => p_hit.m_distance).ToArray();
            }
            else
            {
                // Same ray, length and mask as the other branch; results are wrapped so that both
                // branches yield the same hit type and ordering.
                m_hits = Physics.RaycastAll(ray, m_length, m_mask).Select(p_hit => new UniversalRaycastHit(p_hit)).OrderBy(p_hit => p_hit.m_distance).ToArray();
            }
            
            m_hitPoint.SetActive(HasHit);
            m_laser.SetPosition(0, transform.position);
            if (HasHit)
            {
                m_hitPoint.transform.position = CurrentHit.m_point;

                if (SnapToShapes)
                {
                    m_currentSnapPoint = Snap.GetSnapPoint(CurrentHit, m_firstSnapPoint, Camera.main, Snap.SnapType.ALL);
                    // Only the marker moves to the snap point; the laser end and EndPoint below
                    // still use the raw hit point.
                    m_hitPoint.transform.position = m_currentSnapPoint.m_point;   
                }

                m_laser.SetPosition(1, CurrentHit.m_point);
                m_endPoint = CurrentHit.m_point;
            }
            else
            {
                m_laser.SetPosition(1, m_endPoint);
            }
        }

        public void SetActive(bool p_active)
        {
            if (!p_active)
            {
                m_hitPoint.SetActive(false);
                m_hits = Array.Empty<UniversalRaycastHit>();
                m_currentSnapPoint = null;
                m_firstSnapPoint = null;
                // Zero positions hides the line even before the renderer is disabled.
                m_laser.positionCount = 0;
            }
            else
            {
                // Two positions are needed because Update writes index 0 and index 1.
                m_laser.positionCount = 2;
            }

            m_laser.enabled = p_active;

            m_isActive = p_active;
        }
    }
}
