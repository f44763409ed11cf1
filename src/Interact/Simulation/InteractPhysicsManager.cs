using UnityEngine;
using cysario.unity;
using Interact.Geometry;
using Interact.RuntimeTools;
using Interact.Server;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;

namespace Interact.Simulation
{
    /// <summary>
    /// The scene's entry to the simulation and its shared tools: the physics scene, the server launcher, the
    /// point cloud raycast scene, the collision groups monitor, the shape detection of the measure tools, and the
    /// screenshot, painting and ruler tools.
    /// Components are taken from this object's children (the physics scene and monitor from anywhere in the
    /// scene); the painter is built on the children's mode manager and painting service.
    /// </summary>
    public class InteractPhysicsManager : MonoBehaviour
    {
        private static InteractPhysicsManager s_instance;

        [SerializeField] private XdeScene m_xdeScene;
        [SerializeField] private StartServers m_startServers;
        [SerializeField] private OctopclRaycastScene m_raycastScene;
        [SerializeField] private XdeCollisionGroupsMonitor m_collisionGroupsMonitor;
        [SerializeField] private Ruler m_ruler;

        private Screener m_screener;
        private Painter m_painter;
        private ShapeDetectionManager m_shapeDetectionManager;

        /// <summary> The manager of the loaded scene, or null when the scene has none. </summary>
        public static InteractPhysicsManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindFirstObjectByType<InteractPhysicsManager>();
                }
                return s_instance;
            }
        }

        public static bool TryGetInstance(out InteractPhysicsManager p_instance)
        {
            p_instance = Instance;
            return p_instance != null;
        }

        public XdeScene XdeScene => m_xdeScene ? m_xdeScene : (m_xdeScene = FindFirstObjectByType<XdeScene>());
        public StartServers StartServers => m_startServers ? m_startServers : (m_startServers = GetComponentInChildren<StartServers>());
        public OctopclRaycastScene RaycastScene => m_raycastScene ? m_raycastScene : (m_raycastScene = GetComponentInChildren<OctopclRaycastScene>());
        public XdeCollisionGroupsMonitor CollisionGroupsMonitor => m_collisionGroupsMonitor ? m_collisionGroupsMonitor : (m_collisionGroupsMonitor = FindFirstObjectByType<XdeCollisionGroupsMonitor>());
        public Ruler Ruler => m_ruler ? m_ruler : (m_ruler = GetComponentInChildren<Ruler>());
        public Screener Screener => m_screener ?? (m_screener = new Screener());
        public ShapeDetectionManager ShapeDetectionManager => m_shapeDetectionManager ?? (m_shapeDetectionManager = new ShapeDetectionManager());
        public Painter Painter => m_painter ?? (m_painter = new Painter(GetComponentInChildren<MyModeManager>(), GetComponentInChildren<PaintingService>()));

        private void Awake()
        {
            if (s_instance == null)
            {
                s_instance = this;
            }
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
