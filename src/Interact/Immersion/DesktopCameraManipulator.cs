/*
 * Lets the mouse drag simulated rigid bodies. A left click raycasts from the camera through the
 * cursor and attaches the position-based manipulator to the grabbable body that was hit. While the
 * button is held, the device transform moves along the current mouse ray at the original hit
 * distance, and the manipulator pulls the body after it. A line renderer is drawn from the grab
 * point on the body to the device. Release detaches once the manipulator reports attached.
 * Attachment holds the XDE scene lock while gains and the attach are set, and Update does nothing
 * unless the simulation is active.
 */
using UnityEngine;
using System.Threading.Tasks;
using RalmeTor.Core;
using Interact.Simulation;

namespace Interact.Immersion
{
    /// <summary>
    /// Desktop manipulator managing rigid bodies and camera grasping
    /// </summary>
    [RequireComponent(typeof(XdeTransform))]
    [RequireComponent(typeof(XdePositionBasedManipulator))]
    [RequireComponent(typeof(LineRenderer))]
    public class DesktopCameraManipulator : MonoBehaviour
    {
        /// <summary>
        /// Line width per unit of hit distance. At 0.01 and a 3 m hit the width is 0.03, so farther
        /// grabs get wider lines.
        /// </summary>
        [SerializeField]
        private float m_lineRadius = 0.01f;

        private XdeScene m_xdeScene;
        public XdePositionBasedManipulator m_manipulator;
        public Camera m_camera;
        /// <summary>
        /// Hit distance captured at attach time. Dragging keeps the device this far along every new
        /// mouse ray.
        /// </summary>
        private float m_raycastLength;
        private LineRenderer m_lineRenderer;
        /// <summary>
        /// Grab point in the body's frame. It is used to redraw the line's start as the body moves.
        /// </summary>
        private xde.unity.math.Displacement m_attachPointInBodyFrame;
        private bool m_isDraggingRigidBody;

        /// <summary>
        /// Response time in seconds
        /// </summary>
        [Tooltip("Response time in seconds")]
        [SerializeField]
        private float m_responseTime = 0.05f;
        /// <summary>
        /// Setting this pushes the value into the manipulator's tau and recomputes it, but only
        /// when a manipulator is present.
        /// </summary>
        public float ResponseTime
        {
            get => m_responseTime;
            set
            {
                m_responseTime = value;
                if(m_manipulator)
                {
                    m_manipulator.tau = value;
                    m_manipulator.UpdateTau();
                }
            }
        }

        public System.Action<bool> OnDragRigidbody;
        public event XdeManipulator.AttachedHandler AttachedEvent;
        public event XdeManipulator.DetachedHandler DetachedEvent;

        private void Awake()
        {
            // InteractPhysicsManager.Instance and its scene must already exist when this Awake
            // runs.
            m_xdeScene = InteractPhysicsManager.Instance.XdeScene;

            // configure position-based manipulator attached to device
            XdeTransform device = GetComponent<XdeTransform>();
            m_manipulator = GetComponent<XdePositionBasedManipulator>();

            // With auto attach off, bodies are attached only through AttachAsync.
            m_manipulator.autoAttach = false;
            m_manipulator.device = device;
            m_manipulator.tau = m_responseTime;
            // This value seems to work pretty well so we keep it
            m_manipulator.rotationTau = 50000;
            m_manipulator.autoComputeGains = true;
            m_manipulator.autoComputeRotationGains = false;
            m_manipulator.enableLeverArm = false;
            m_manipulator.computeOffsetOnAttach = false;
            m_manipulator.offset = xde.unity.math.Displacement.identity;
            m_manipulator.enableSaturation = true;
            m_manipulator.saturationTranslation = 0.05;
            m_manipulator.saturationRotation = 0.5;

            // The camera is searched under the grandparent, so this object needs at least two
            // ancestors.
            m_camera = transform.parent.parent.GetComponentInChildren<Camera>();

            m_lineRenderer = gameObject.GetComponent<LineRenderer>();
            m_lineRenderer.positionCount = 2;
            m_lineRenderer.enabled = false;
            m_lineRenderer.useWorldSpace = true;

            m_isDraggingRigidBody = false;
        }

        /// <summary>
        /// Routes inspector edits through the ResponseTime setter, whose null check covers the case
        /// where m_manipulator is not yet assigned.
        /// </summary>
        private void OnValidate()
        {
            ResponseTime = m_responseTime;
        }

        /// <summary>
        /// Started without awaiting from Update. It hides the line at once, polls every 2 ms until
        /// the manipulator reports attached, then detaches.
        /// </summary>
        private async void Detach()
        {
            m_lineRenderer.enabled = false;

            while (!await m_manipulator.IsAttachedAsync())
            {
                await Task.Delay(2);
            }
            await DetachAsync();
        }

        private async Task DetachAsync()
        {
            // When nothing is attached, no detached event is raised.
            if (m_manipulator.AttachedRigidBody == null)
                return;

            XdeRigidBody l_rb = m_manipulator.AttachedRigidBody;
            // The event fires before the detach is awaited, so handlers run while the body is
            // still attached.
            DetachedEvent?.Invoke(l_rb);
            await m_manipulator.DetachAsync();
        }

        private async Task AttachAsync(RaycastHit hitInfo)
        {
            // A click while already attached is ignored.
            if (await m_manipulator.IsAttachedAsync())
                return;

            // Hits without a grabbable XdeRigidBody leave every field unchanged.
            if (!Utils.GetGrabbable(hitInfo.transform, out XdeRigidBody l_rb))
                return;

            m_isDraggingRigidBody = true;
            OnDragRigidbody?.Invoke(m_isDraggingRigidBody);

            m_lineRenderer.startWidth = m_lineRadius * hitInfo.distance;
            m_lineRenderer.endWidth = m_lineRadius * hitInfo.distance;

            // The attach frame sits at the hit point with the body's own rotation. Its offset in
            // the body frame is therefore a pure translation with identity rotation.
            xde.unity.math.Displacement attachPointInWorldFrame = new(hitInfo.point, l_rb.transform.rotation);
            m_attachPointInBodyFrame = xde.unity.math.Displacement.FromTransformWorld(l_rb.transform).inverse * attachPointInWorldFrame;
            
            // The lock is held across the gain update, the device move and the attach, and is
            // released afterwards.
            await m_xdeScene.AcquireLock();

            // Automatic rotation gains are used only for bodies linked to a free or weldable
            // joint.
            m_manipulator.autoComputeRotationGains = Utils.IsLinkedToFreeOrWeldableJoint(l_rb);
            await m_manipulator.UpdateTauAsync();

            m_raycastLength = hitInfo.distance;
            // The device starts exactly at the grab point, so device and grab point coincide when
            // the attach happens.
            m_manipulator.device.transform.SetPositionAndRotation(attachPointInWorldFrame.position, attachPointInWorldFrame.rotation);
            // The line is shown only when the attach call reports success.
            m_lineRenderer.enabled = await m_manipulator.AttachRigidBodyAsync(l_rb, m_attachPointInBodyFrame);
            if (m_lineRenderer.enabled)
            {
                m_lineRenderer.SetPosition(0, xde.unity.math.Displacement.FromTransformWorld(m_manipulator.AttachedRigidBody.transform) * m_attachPointInBodyFrame.position);
                m_lineRenderer.SetPosition(1, m_manipulator.device.transform.position);
            }
            
            await m_xdeScene.ReleaseLock();

            AttachedEvent?.Invoke(l_rb);
        }

        private async void Attach(RaycastHit hitInfo)
        {
            await AttachAsync(hitInfo);
        }

        /// <summary>
        /// Rejects infinite or NaN cursor coordinates before they reach ScreenPointToRay.
        /// </summary>
        private bool isMousePositionValid()
        {
            Vector2 l_mousePosition = Input.mousePosition;
            bool l_validPosition =
                l_mousePosition.y != float.PositiveInfinity
                && l_mousePosition.x != float.PositiveInfinity
                && l_mousePosition.y != float.NegativeInfinity
                && l_mousePosition.x != float.NegativeInfinity
                && !float.IsNaN(l_mousePosition.y)
                && !float.IsNaN(l_mousePosition.x);

            
            return l_validPosition;
        }

        public void Update()
        {
            if( m_xdeScene.SimulationState != RalmeTor.Core.SIMULATION_STATE.ACTIVE )
            {
                return;
            }
            
            Ray l_ray = default;
            if( isMousePositionValid() )
            {
                l_ray = m_camera.ScreenPointToRay(Input.mousePosition);
            }
            
            if (Input.GetMouseButtonDown(0) &&
                Physics.Raycast(l_ray, out RaycastHit l_hitInfo))
            {
                Attach(l_hitInfo);
            }
            if (Input.GetMouseButton(0) && m_isDraggingRigidBody)
            {
                // Until AttachAsync finishes, AttachedRigidBody is null. This return also skips
                // the release check below for that frame.
                if (m_manipulator.AttachedRigidBody == null)
                    return;

                // With a raycast length of 2, the device sits 2 units from the ray origin along
                // the cursor direction.
                transform.position = l_ray.origin + l_ray.direction * m_raycastLength;

                m_lineRenderer.SetPosition(0, xde.unity.math.Displacement.FromTransformWorld(m_manipulator.AttachedRigidBody.transform) * m_attachPointInBodyFrame.position);
                m_lineRenderer.SetPosition(1, m_manipulator.device.transform.position);
            }
            if (Input.GetMouseButtonUp(0) && m_isDraggingRigidBody)
            {
                // Detach is not awaited, so the dragging flag clears and the callback fires in
                // this same frame.
                Detach();
                m_isDraggingRigidBody = false;
                OnDragRigidbody?.Invoke(m_isDraggingRigidBody);
            }
        }
    }
}
