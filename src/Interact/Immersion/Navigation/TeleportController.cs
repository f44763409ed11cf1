/*
 * Lets the user aim a ballistic arc from the active hand controller and jump to where it lands,
 * carrying the simulated hands and grasped bodies along. While the ray is active, the trajectory
 * component raises TrajectoryChanged each frame. FindCurveIntersection then samples the arc
 * against an optional point-cloud raycast scene and against physics colliders, keeps the earlier
 * hit, and writes the arc length, validity and pad normal back to the trajectory. A teleport press
 * on the matching controller hides the avatar and takes the physics scene lock. It then records
 * bodies relative to the user, moves and turns the user, restores the bodies, releases the lock
 * and fires m_onTeleport.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Interact.Immersion.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using Math = System.Math;
using cysario.unity;
using xde.unity.math;
using RalmeTor.Human;
using RalmeTor.Hand;

namespace Interact.Immersion.Navigation
{
    public class TeleportController : MonoBehaviour
    {
        [Header("User")]
        [SerializeField] private Transform m_user;
        [SerializeField] private Transform m_head;

        [Header("Settings")]
        [SerializeField] private TeleportTrajectory m_trajectory;
        [SerializeField] private LayerMask m_obstacleLayer;
        [SerializeField] private LayerMask m_walkableLayer;

        [Header("Inputs")]
        [SerializeField] private ActiveControllerTracker m_activeController;
        [SerializeField] private InputActionReference m_toggleLeftInput;
        [SerializeField] private InputActionReference m_toggleRightInput;
        [SerializeField] private InputActionReference m_teleportLeftInput;
        [SerializeField] private InputActionReference m_teleportRightInput;

        [Header("Events")]
        [SerializeField] private UnityEvent m_onTeleport;

        private bool m_isActive;
        private Vector3 m_destinationPosition;
        /// <summary>
        /// Head yaw in degrees, captured when the destination is set; Teleport uses it both for
        /// Turn and for the warp's yaw correction.
        /// </summary>
        private float m_destinationRotation;
        private bool m_foundPointCloud;

        private bool m_avatarDisabled;
        private List<Renderer> m_avatarRenderers;
        /// <summary>
        /// Trajectory MaxHeight as read in OnEnable. StartRay adds the user's current height to it,
        /// so base 2 with the user at y = 3 gives an apex limit of 5.
        /// </summary>
        private float m_baseMaxHeight;
        /// <summary>
        /// Pose of each skeleton's free joint in the user's local frame, index-aligned with
        /// m_skeletons and filled just before the user moves.
        /// </summary>
        List<Displacement> m_previousHandsPosition = new List<Displacement>();
        /// <summary>
        /// Grasped body poses in the user frame, index-aligned with m_graspRigidBodies; identity
        /// entries stand in for manipulators holding nothing.
        /// </summary>
        List<Displacement> m_previousTargetBodiesPosition = new List<Displacement>();
        List<XdeRigidBody> m_graspRigidBodies = new List<XdeRigidBody>();
        /// <summary>
        /// Skeletons whose free joints move along with the user; cleared in OnDisable so
        /// re-enabling does not add them twice.
        /// </summary>
        List<XdeSkeleton> m_skeletons = new List<XdeSkeleton>();
        private OctopclRaycastScene m_scenePcl;
        private XdeScene m_xdeScene;

        /// <summary>
        /// Setting this also enables or disables the trajectory component, which starts and stops
        /// its per-frame TrajectoryChanged event and so the destination search.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                m_isActive = value;
                if (m_trajectory != null)
                    m_trajectory.enabled = m_isActive;
            }
        }

        private void Awake()
        {
            // The physics scene is needed for locking during teleport; the point-cloud scene stays
            // null if the manager has none.
            m_xdeScene = Simulation.InteractPhysicsManager.Instance.XdeScene;
            if (Simulation.InteractPhysicsManager.Instance.RaycastScene != null)
            {
                m_scenePcl = Simulation.InteractPhysicsManager.Instance.RaycastScene;
            }

        }

        private void OnEnable()
        {
    
            m_baseMaxHeight = m_trajectory.MaxHeight;

            XdeFullBody fullBody = m_user.GetComponentInChildren<XdeFullBody>();
            if (fullBody != null)
                m_skeletons.Add(fullBody);

            foreach (XdeParametricHand hand in m_user.GetComponentsInChildren<XdeParametricHand>())
            {
                m_skeletons.Add(hand);
            }

            m_trajectory.TrajectoryChanged += UpdateCurrentPosition;

            // Starts inactive so the arc stays hidden until a toggle input.
            IsActive = false;
            m_toggleLeftInput.action.performed += ToggleLeftRay;
            m_toggleRightInput.action.performed += ToggleRightRay;
            m_teleportLeftInput.action.performed += TeleportLeft;
            m_teleportRightInput.action.performed += TeleportRight;

            var l_pclTree = FindAnyObjectByType<OctopclTree>();
            var l_pclTreeServer = FindAnyObjectByType<OctopclTreeServer>();

            // The point-cloud server is started only when a raycast scene exists and an octree
            // object is present in the scene.
            if( m_scenePcl != null)
            {
                if (l_pclTree != null || l_pclTreeServer != null)
                {
                    m_scenePcl.StartServer();
                }
            }
            // Any navigation mode change switches the ray off.
            GetComponentInParent<NavigationController>().OnNavigationChanged += StopRay;
        }

        private void OnDisable()
        {
            m_skeletons.Clear();
            m_toggleLeftInput.action.performed -= ToggleLeftRay;
            m_toggleRightInput.action.performed -= ToggleRightRay;
            m_teleportLeftInput.action.performed -= TeleportLeft;
            m_teleportRightInput.action.performed -= TeleportRight;
        }

        private void UpdateCurrentPosition(TeleportTrajectory p_trajectory)
        {
            FindCurveIntersection();
        }

        private void FindCurveIntersection()
        {
            // The arc is traced from the trajectory origin for up to 20 seconds of flight.
            // Duration is reset to 20 here and SetDestination shortens it to the hit time, so with
            // no hit the drawn arc runs the full 20 seconds.
            var l_linecastStart = m_trajectory.transform.position;
            var l_totalPoint = l_linecastStart;
            var l_velocity = m_trajectory.ComputeVelocity();

            var l_hitNormal = Vector3.up;
            var l_isValid = false;
            m_trajectory.Duration = 20;

            UniversalRaycastHit? l_pclHitInfo = null; // Store pcl hit information.
            var l_pclHitTime = m_trajectory.Duration; // Store time of pcl collision.
            if (m_scenePcl)
            {
                var l_points = new List<Vector3>();
                var l_times = new List<float>();

                float l_time;
                // Point-cloud pass: the whole arc is sampled up front because the raycast scene
                // takes all points in one batch call.
                for(l_time =  0; l_time < 20; l_time +=  m_trajectory.Timestep)
                {
                    var l_point = TeleportTrajectory.ParabolicCurve(l_linecastStart, l_velocity, TeleportTrajectory.Acceleration, l_time);
                    l_points.Add(l_point);
                    l_times.Add(l_time);
                }

                var l_raycastHits = m_scenePcl.Raycast(gameObject.GetInstanceID(), l_points.ToArray(), Mathf.Infinity);
                if (l_raycastHits.Length > 0)
                {
                    cysario.unity.RaycastHit? l_raycastHit = null;
                    foreach(var l_hit in l_raycastHits)
                    {
                        var l_hitPoint = l_hit.point;
                        // Each returned hit maps to the first sample within 0.5 units, which is
                        // the earliest matching time since samples are in time order; only the
                        // earliest time across all hits is kept, and hits with no nearby sample
                        // are ignored.
                        var l_index = l_points.FindIndex(p_point => {
                            return Vector3.Distance(l_hitPoint, p_point) <= 0.5f;
                        });
                        if (l_index >= 0 && l_times[l_index] < l_pclHitTime)
                        {
                            l_raycastHit = l_hit;
                            l_pclHitTime = l_times[l_index];
                        }
                    }

                    if (l_raycastHit != null)
                    {
                        l_pclHitInfo = new UniversalRaycastHit{
                                m_point = l_raycastHit.Value.point,
                                m_normal = l_raycastHit.Value.normal,
                                m_transform = l_raycastHit.Value.transform
                            };
                    }
                }
                
            }

            UniversalRaycastHit? l_hitInfo = null; // Stores astract raycast hit, in order to have a similar format for both pcl & ray based raycast.
            var l_rayHitTime = m_trajectory.Duration;

            // Collider pass: a linecast runs between consecutive samples and stops at the first
            // segment touching an obstacle or walkable collider. The first segment runs from the
            // start to the t = 0 sample, which is the same point.
            for (float l_time = 0; l_time < m_trajectory.Duration; l_time += m_trajectory.Timestep)
            {
                var l_point = TeleportTrajectory.ParabolicCurve(l_linecastStart, l_velocity, TeleportTrajectory.Acceleration, l_time);
                if (Physics.Linecast(l_totalPoint, l_point, out var l_raycastHit, m_obstacleLayer | m_walkableLayer))
                {
                    l_hitInfo = new UniversalRaycastHit{
                        m_point = l_raycastHit.point,
                        m_normal = l_raycastHit.normal,
                        m_transform = l_raycastHit.transform
                    };
                    
                    l_rayHitTime = l_time;
                    break;
                }
                l_totalPoint = l_point;
            }

            UniversalRaycastHit? l_bestHit = null;
            float l_hitTime = m_trajectory.Duration;
            if (l_hitInfo != null && l_pclHitInfo != null)
            {
                // The earlier hit wins; on equal times the point-cloud hit is used because the
                // comparison is strict.
                l_hitTime = l_rayHitTime < l_pclHitTime ? l_rayHitTime : l_pclHitTime;
                l_bestHit = l_rayHitTime < l_pclHitTime ? l_hitInfo : l_pclHitInfo;

            }
            else if (l_hitInfo != null)
            {
                l_hitTime = l_rayHitTime;
                l_bestHit = l_hitInfo;
            }
            else if (l_pclHitInfo != null)
            {
                l_hitTime = l_pclHitTime;
                l_bestHit = l_pclHitInfo;
            }
        

            if (l_bestHit != null)
            {          
                // The head's current yaw becomes the destination rotation.
                SetDestination(l_bestHit.Value.m_point, m_head.transform.rotation.eulerAngles.y, l_hitTime);
                // A hit is walkable only if its object's layer bit is in m_walkableLayer; shift
                // binds tighter than &, so layer 8 tests 256 against the mask. Obstacle-only hits
                // end the arc but stay invalid.
                l_isValid = (1 << l_bestHit.Value.m_transform.gameObject.layer & m_walkableLayer.value) != 0;

                l_hitNormal = l_bestHit.Value.m_normal;
            }

            // Redraws with the new Duration. This also resets the pad orientation to straight up,
            // so the hit normal must be applied afterwards.
            m_trajectory.UpdateCurve();

            var l_angle = Vector3.Angle(l_hitNormal, Vector3.up);
            // The surface normal must also lie within 45 degrees of up or of down: a floor (angle
            // 0) passes, a wall (angle 90) fails.
            m_trajectory.IsValid = l_isValid && (l_angle <= 45 || l_angle >= 135);
            m_trajectory.PadOrientation = l_hitNormal;
        }

        private void SetDestination(Vector3 p_destinationPosition, float p_destinationRotation, float p_time)
        {
            m_destinationPosition = p_destinationPosition;
            m_destinationRotation = p_destinationRotation;
            // A Duration equal to the hit time makes the drawn arc end at the hit; m_destination
            // places the valid pad.
            m_trajectory.Duration = p_time;
            m_trajectory.m_destination = p_destinationPosition;
        }

        private void ToggleLeftRay(InputAction.CallbackContext p_callbackContext)
        {
            ToggleRay();
        }

        private void ToggleRightRay(InputAction.CallbackContext p_callbackContext)
        {
            ToggleRay();
        }

        /// <summary>
        /// Both hands' toggle inputs share this one state, so either hand switches the same ray.
        /// </summary>
        private void ToggleRay()
        {
            if (!IsActive)
                StartRay();
            else
                StopRay();
        }

        private void StartRay()
        {
            m_trajectory.MaxHeight = m_user.position.y + m_baseMaxHeight;
            IsActive = true;
        }

        private void StopRay()
        {
            IsActive = false;
        }

        private void Turn(float p_rotation)
        {
            // Rotating about the head keeps the head's position fixed while the rig yaws.
            m_user.RotateAround(m_head.position, Vector3.up, p_rotation);
        }

        private async void TeleportLeft(InputAction.CallbackContext p_callbackContext)
        {
            // Only the controller currently tracked as active can teleport; a press from the other
            // hand is ignored.
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.LEFT)
            {
                await Teleport();
            }
        }

        private async void TeleportRight(InputAction.CallbackContext p_callbackContext)
        {
            if (m_activeController.ActiveControllerType == ActiveControllerTracker.Controller.RIGHT)
            {
                await Teleport();
            }
        }

        private void HideAvatar()
        {
            if (!m_avatarDisabled)
            {
                m_avatarDisabled = true;
                // Only renderers enabled now are recorded, so ones already hidden stay hidden
                // after ShowAvatar. The flag stops a second call from replacing the list with an
                // all-disabled one.
                m_avatarRenderers = m_user.GetComponentsInChildren<Renderer>().Where(p_x => p_x.enabled).ToList();
                foreach (var l_renderer in m_avatarRenderers)
                {
                    l_renderer.enabled = false;
                }
            }
        }

        private void ShowAvatar()
        {
            if (m_avatarDisabled)
            {
                foreach (var l_renderer in m_avatarRenderers)
                {
                    // Skips renderers destroyed while hidden.
                    if (l_renderer)
                    {
                        l_renderer.enabled = true;
                    }
                }

                m_avatarDisabled = false;
            }
        }


        // This functions is a temp fix for correcting the hands teleportation issue
        private void GetAllPhysicalBodies()
        {
            m_previousHandsPosition.Clear();
            foreach (var skeleton in m_skeletons)
            {
                // Stores inverse(user) times joint, so after the move, user times this value
                // rebuilds the same offset at the new location.
                m_previousHandsPosition.Add(Displacement.FromTransformWorld(m_user.transform).inverse * Displacement.FromTransformWorld(skeleton.GetComponentInChildren<XdeFreeJoint>().transform));
            }

            XdeGraspManipulator[] l_manipulators = m_user.GetComponentsInChildren<XdeGraspManipulator>();
            m_graspRigidBodies = new List<XdeRigidBody>();
            m_previousTargetBodiesPosition = new List<Displacement>();
            foreach (var l_manipulator in l_manipulators)
            {
                if (l_manipulator.AttachedRigidBody != null)
                {
                    m_previousTargetBodiesPosition.Add(Displacement.FromTransformWorld(m_user.transform).inverse * Displacement.FromTransformWorld(l_manipulator.AttachedRigidBody.transform));
                    m_graspRigidBodies.Add(l_manipulator.AttachedRigidBody);
                }
                else
                {
                    // Empty manipulators still get entries so that indices stay aligned with
                    // m_graspRigidBodies.
                    m_previousTargetBodiesPosition.Add(Displacement.identity);
                    m_graspRigidBodies.Add(null);
                }

            }

        }

        // This functions is a temp fix for correcting the hands teleportation issue
        private async Task TeleportPhysicalBodies()
        {
            // The bound is the shorter of the two lists, so both indexings stay in range.
            for (int l_i = 0; l_i < System.Math.Min(m_skeletons.Count,m_previousHandsPosition.Count) ; l_i++)
            {
                // Each skeleton is updated and its free joint placed in turn, awaiting every step
                // in order.
                await m_skeletons[l_i].UpdateSkeletonPositionAsync();
                await m_skeletons[l_i].GetComponentInChildren<XdeFreeJoint>().SetPositionAsync(Displacement.FromTransformWorld(m_user.transform) * m_previousHandsPosition[l_i]);
            }

            for (int l_i = 0; l_i < m_graspRigidBodies.Count; l_i++)
            {
                if (m_graspRigidBodies[l_i] != null)
                {
                    var l_pose = Displacement.FromTransformWorld(m_user.transform) * m_previousTargetBodiesPosition[l_i];
                    // A weldable joint is used over a free joint when a body has both; bodies with
                    // neither stay where they are.
                    if (m_graspRigidBodies[l_i].GetComponent<XdeWeldableJoint>() != null)
                    {
                        await m_graspRigidBodies[l_i].GetComponent<XdeWeldableJoint>().SetPositionAsync(l_pose);
                    }
                    else if (m_graspRigidBodies[l_i].GetComponent<XdeFreeJoint>() != null)
                    {
                        await m_graspRigidBodies[l_i].GetComponent<XdeFreeJoint>().SetPositionAsync(l_pose);
                    }
                }
            }

        }

        private void WarpVRPlayer()
        {
            // Shifts the rig so the head's horizontal position lands on the destination, while the
            // rig height becomes the hit height. Example: with the rig at the origin, the head at
            // (0.3, 1.7, 0.2) and the destination at (5, 0.5, 3), the rig moves to (4.7, 0.5,
            // 2.8), which puts the head at (5, 2.2, 3).
            var l_offset = m_user.transform.position + (m_destinationPosition - m_head.position);
            var l_angleToRotate = m_destinationRotation;

            m_user.transform.position = new Vector3(l_offset.x, m_destinationPosition.y, l_offset.z);
            // The yaw correction is measured after Turn and applied around the head's new
            // position, so the head stays over the destination.
            m_user.transform.RotateAround(m_head.position, Vector3.up, l_angleToRotate - m_head.eulerAngles.y);
        }

        private async Task Teleport()
        {
            // Does nothing unless the ray is showing and the last computed arc was valid.
            if (!IsActive || !m_trajectory.IsValid)
                return;

            HideAvatar();

            // Recording, moving and restoring bodies all happen between AcquireLock and
            // ReleaseLock on the physics scene.
            await m_xdeScene.AcquireLock();

            // This functions is a temp fix for correcting the hands teleportation issue
            GetAllPhysicalBodies();

            // Turn rotates by the stored yaw, then WarpVRPlayer subtracts the head yaw measured
            // after that turn; if the head yaw is unchanged since SetDestination, the two
            // rotations cancel modulo 360.
            Turn(m_destinationRotation);
            WarpVRPlayer();

            // Stopping the ray disables the trajectory before the bodies are restored.
            StopRay();

            // This functions is a temp fix for correcting the hands teleportation issue
            await TeleportPhysicalBodies();

            await m_xdeScene.ReleaseLock();

            ShowAvatar();

            m_onTeleport?.Invoke();
        }
    }
}
