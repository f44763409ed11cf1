using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace Interact.Ergonomics
{
    public class PuppetLookAt : MonoBehaviour
    {
        private List<XdeManipulator> m_manipulators = new List<XdeManipulator>();
        [SerializeField]
        private SkeletonControllerHelper m_skeletonControllerHelper;
        [SerializeField]
        private XdePositionBasedManipulator m_VRLaserManipulator;
        [SerializeField]
        private XdePositionBasedManipulator m_headManipulator;
        [SerializeField]
        private XdeRigidBody m_headTarget;
        [SerializeField]
        private XdeRigidBody m_lookAtTarget;
        [SerializeField]
        private Transform m_rightEye;
        [SerializeField]
        private Transform m_leftEye;
        bool m_lookAtGrabbed;
        private Transform m_resetPlacement;
        private LineRenderer m_lineRenderer;
        [SerializeField]
        private Material m_lineMaterial;
        private float m_textureOffset;
        [SerializeField]
        private float m_resetDistance = 1f;

        void Start()
        {
            if (m_skeletonControllerHelper != null)
            {
                m_manipulators = m_skeletonControllerHelper.m_manipulators;

                for (int i = 0; i < m_manipulators.Count; i++)
                {
                    if (m_manipulators[i] != null)
                    {
                        // Each manipulator is subscribed so that grabbing the white look-at target
                        // with any of them drives the head.
                        m_manipulators[i].AttachedEvent += AttachedLookAt;
                        m_manipulators[i].DetachedEvent += DetachedLookAt;
                    }

                    // This runs even when the entry is null, so every list entry must be non-null
                    // here.
                    if (m_manipulators[i].name == "LaserManipulator" && m_manipulators[i].GetComponentInParent<PlayerInfo>())
                    {
                        m_VRLaserManipulator = (XdePositionBasedManipulator)m_manipulators[i];
                    }
                }
            }

            if (m_lineRenderer == null)
            {
                m_lineRenderer = gameObject.AddComponent<LineRenderer>();
                m_lineRenderer.material = m_lineMaterial;
                m_lineRenderer.startWidth = 0.02f; 
                m_lineRenderer.endWidth = 0.02f;
                m_lineRenderer.positionCount = 2;
                m_lineRenderer.enabled = false;
                // Reading renderer.material returns the renderer's own instance, so the scrolling
                // offset does not change the serialized asset.
                m_lineMaterial = m_lineRenderer.material; // Clone the material to avoid modifying the original
            }
            // This helper object is used only as a pose to build the reset displacement.
            var emptyObject = new GameObject("ResetPlacement");
            m_resetPlacement = emptyObject.transform;
            m_resetPlacement.position = Vector3.zero;
            m_resetPlacement.rotation = Quaternion.identity;
        }

        void Update()
        {
            if (m_VRLaserManipulator != null)
            {
                if (m_lookAtGrabbed)
                {
                    // While the look-at target is held, the head manipulator is turned each frame
                    // toward whatever the laser is holding.
                    m_headManipulator.transform.LookAt(m_VRLaserManipulator.targetRigidBody.transform);
                    UpdateLinePosition();
                    AnimateTexture();
                }
            }
        }

        /// <summary>
        /// Update the line renderer visual.
        /// </summary>
        private void UpdateLinePosition()
        {
            if (m_lineRenderer != null)
            {
                // The gaze line starts between the eyes.
                Vector3 eyeMidPosition = (m_leftEye.position + m_rightEye.position) * 0.5f; // Midpoint of the eyes

                m_lineRenderer.SetPosition(0, eyeMidPosition);
                m_lineRenderer.SetPosition(1, m_VRLaserManipulator.targetRigidBody.transform.position);
                m_lineRenderer.enabled = true;
            }
        }

        /// <summary>
        /// Animate the visual effect of the line renderer material material.
        /// </summary>
        private void AnimateTexture()
        {
            if (m_lineMaterial != null)
            {
                // Adjust the texture offset to create scrolling effect
                m_textureOffset -= Time.deltaTime; 
                m_lineMaterial.mainTextureOffset = new Vector2(m_textureOffset, 0);
            }
        }
        
        /// <summary>
        /// Handle the attaching connection between a manipulator and a target rigidbody.
        /// This function is mainly used to attach the head manipulator to the white look at target.
        /// </summary>
        /// <param name="rb"></param> the rigidbody in collision with the manipulator.
        private void AttachedLookAt(XdeRigidBody rb)
        {
            if (rb == m_lookAtTarget)
            {
                m_headManipulator.targetRigidBody = m_headTarget;
                m_headManipulator.Attach();
                m_lookAtGrabbed = true;
            }  
        }

        /// <summary>
        /// Handle the detaching connection between a manipulator and a target rigidbody.
        /// This function is mainly used for detaching the head orientation target as well as reseting the look at target's position.
        /// </summary>
        /// <param name="rb"></param> the rigidbody connected to the manipulator.
        private void DetachedLookAt(XdeRigidBody rb)
        {
            if (rb == m_headTarget)
            {
                // The head manipulator goes back to the head target's orientation plus 90 degrees
                // about its own up axis. This is the frame offset the head expects.
                m_headManipulator.transform.rotation = m_headTarget.transform.rotation;
                m_headManipulator.transform.Rotate(0, 90, 0, Space.Self);
            }
            
            if (rb == m_lookAtTarget)
            {
                m_headManipulator.Detach();
                m_lookAtGrabbed = false;
                m_lineRenderer.enabled = false;

                // On release the white target is placed m_resetDistance metres from the head along
                // the last gaze direction, for example 1 m straight ahead. This keeps it within
                // reach again.
                Vector3 directionTowardsWhiteTarget = (rb.transform.position - m_headManipulator.transform.position).normalized;
                m_resetPlacement.position = m_headManipulator.transform.position + directionTowardsWhiteTarget * m_resetDistance;
                m_resetPlacement.rotation = Quaternion.LookRotation(directionTowardsWhiteTarget);

                var l_headTarg = rb.GetComponent<XdeWeldableJoint>();
                
                // Create the XdeMath.Displacement from the Transform
                xde.unity.math.Displacement l_destTransform = xde.unity.math.Displacement.FromTransformWorld(m_resetPlacement);
                
                l_headTarg.SetPosition(l_destTransform);
            }
        }

    }
}
