/*
 * Moves a selected scene object along with this game object, as used by SimulationMode. SetObject
 * picks the target and, through FindRigidBody, decides whether it is a physics body. Grasp then
 * either hands that body to the XdePositionBasedManipulator or records a pose offset that Update
 * reapplies every frame. Drop undoes whichever path Grasp took. m_isRigidBody, set during
 * SetObject, chooses the path in both Grasp and Drop, so SetObject must run before Grasp. Update
 * also drops an assembly part as soon as it is placed and not dismountable.
 */
using System;
using UnityEngine;
using UnityEngine.XR;
using RalmeTor.Assembly;
using RalmeTor.Core;
using XdeNetwork;

namespace Interact.Immersion.Modes {
    /// <summary>
    /// Specific physics manipulator to the RalmeTor controlled by collider's translation and rotation. Used in <see cref="SimulationMode"/>.
    /// </summary>
    [RequireComponent(typeof(XdePositionBasedManipulator))]
    public class Manipulator : MonoBehaviour {

        /// <summary>
        ///  Connected object
        /// </summary>
        public Transform m_manipulatedObject;

        /// <summary>
        /// Object's input transformation
        /// </summary>
        private Transform m_originalParent;

        /// <summary>
        /// Object's position containment
        /// </summary>
        private XdePositionBasedManipulator m_pbManipulator;

        /// <summary>
        ///  Manipulated object is a rigid body
        /// </summary>
        [HideInInspector]
        public bool m_isRigidBody;

        /// <summary>
        ///  Manipulated object is being grasped
        /// </summary>
        [HideInInspector]
        public bool m_isGrabbing;

        /// <summary>
        /// True while a non-rigid object is held; Update moves the object by the stored offset only
        /// while this is set.
        /// </summary>
        private bool m_activeOffset;

        /// <summary>
        /// Manipulator and object poses captured by Grasp. m_startChildPosition ends up in the
        /// manipulator's local, unscaled frame rather than in world space.
        /// </summary>
        private Vector3 m_startParentPosition;
        private Quaternion m_startParentRotationQ;
        private Vector3 m_startParentScale;
        private Vector3 m_startChildPosition;
        private Quaternion m_startChildRotationQ;
        /// <summary>
        /// Rebuilt each frame in Update from the manipulator's current position, rotation and lossy
        /// scale.
        /// </summary>
        private Matrix4x4 m_parentMatrix;

        /// <summary>
        /// Fetched on every enable, so the reference is set again each time the component is
        /// re-enabled; RequireComponent keeps one on the same game object.
        /// </summary>
        private void OnEnable() {
            m_pbManipulator = GetComponent<XdePositionBasedManipulator>();
            m_isGrabbing = false;
        }

        private void OnDestroy() {
            m_manipulatedObject = null;
            m_isGrabbing = false;
        }

        private void Update() {
            bool overlaps = false;
            if (m_manipulatedObject != null) {
                // A part counts as overlapping once it has an XdeAsbPart that is placed and not
                // Dismountable; holding then ends at once through Drop.
                overlaps = m_manipulatedObject.GetComponent<XdeAsbPart>() && m_manipulatedObject.GetComponent<XdeAsbPart>().isPlaced && !m_manipulatedObject.GetComponent<XdeAsbPart>().Dismountable;
            }
            if (overlaps) { //ensures correct overlapping
                Drop();
            }
            // Reapplies the offset recorded in Grasp. Example: grasped with the manipulator at
            // (1,0,0), no rotation and scale 2, and the object at (3,0,0), the stored local point
            // is (1,0,0); if the manipulator moves to (5,0,0), the object is placed at (7,0,0).
            // The rotation keeps the same relative turn the object had at grasp time.
            if (m_activeOffset && m_manipulatedObject != null) {
                Transform parent = transform;
                m_parentMatrix = Matrix4x4.TRS(parent.position, parent.rotation, parent.lossyScale);
                m_manipulatedObject.transform.position = m_parentMatrix.MultiplyPoint3x4(m_startChildPosition);
                m_manipulatedObject.transform.rotation = transform.rotation * Quaternion.Inverse(m_startParentRotationQ) * m_startChildRotationQ;
            }
        }

        /// <summary>
        /// True while nothing is held; Grasp clears it, Drop sets it back, and FirstPinch reports
        /// it.
        /// </summary>
        private bool m_pinch = true;

        public bool FirstPinch() {
            return m_pinch;
        }

        /// <summary>
        /// Sets the input object
        /// </summary>
        /// <param name="p_object">Input object's transform component.</param>
        public void SetObject(Transform p_object) {
            // Clearing the object welds its weldable joint, if it has one, and stops offset
            // tracking.
            if (p_object == null) {
                if (m_manipulatedObject != null && m_manipulatedObject.GetComponent<XdeWeldableJoint>()) {
                    m_manipulatedObject.GetComponent<XdeWeldableJoint>().Weld();
                }
                m_manipulatedObject = null;
                m_activeOffset = false;
            }
            else {
                // FindRigidBody may return a parent of p_object, and it sets m_isRigidBody and the
                // target body as side effects.
                m_manipulatedObject = FindRigidBody(p_object);
            }
        }

        /// <summary>
        /// Sets the player's clientId
        /// </summary>
        /// <param name="p_clientId">Client Id.</param>
        public void SetPlayer(string p_clientId) {
            // Looks up XdeIdentity on the manipulator's own game object.
            m_pbManipulator.GetComponent<XdeIdentity>().clientId = p_clientId;
        }

        /// <summary>
        /// Divides component by component; a zero denominator component gives infinity or NaN under
        /// float rules, so the scale recorded in Grasp needs nonzero components.
        /// </summary>
        private Vector3 DivideVectors(Vector3 p_num, Vector3 p_den) {
            return new Vector3(p_num.x / p_den.x, p_num.y / p_den.y, p_num.z / p_den.z);
        }

        /// <summary>
        /// Links the selected object to the manipulator.
        /// </summary>
        public void Grasp() {
            if (m_manipulatedObject != null) {
                // Non-physics objects are not reparented. Their world offset is converted into the
                // manipulator's local frame so Update can follow it.
                if (!m_isRigidBody) {
                    m_originalParent = m_manipulatedObject.parent;
                    Transform parentTransform = transform;
                    Transform childTransform = m_manipulatedObject.transform;

                    Vector3 parentPosition = parentTransform.position;
                    Vector3 childPosition = childTransform.position;
                    Quaternion parentRotation = parentTransform.rotation;

                    m_activeOffset = true;
                    m_startParentPosition = parentPosition;
                    m_startParentRotationQ = parentRotation;
                    m_startParentScale = parentTransform.lossyScale;
                    m_startChildPosition = childPosition;
                    m_startChildRotationQ = childTransform.rotation;
                    // Undoes the manipulator's rotation, then its scale, so the stored point no
                    // longer depends on where the manipulator later moves.
                    m_startChildPosition = DivideVectors(Quaternion.Inverse(parentRotation) * (m_startChildPosition - m_startParentPosition), m_startParentScale);
                }
                else {
                    // Physics objects are unwelded before being attached, except an assembly part
                    // that is already placed, which stays welded.
                    if (m_manipulatedObject.GetComponent<XdeWeldableJoint>()) {
                        if (m_manipulatedObject.GetComponent<XdeAsbPart>()) {
                            if (!m_manipulatedObject.GetComponent<XdeAsbPart>().isPlaced) {
                                m_manipulatedObject.GetComponent<XdeWeldableJoint>().Unweld();
                            }
                        }
                        else {
                            m_manipulatedObject.GetComponent<XdeWeldableJoint>().Unweld();
                        }
                    }
                    m_pbManipulator.Attach();
                }
                m_isGrabbing = true;
                m_pinch = false;
            }
        }


        /// <summary>
        /// Unlinks the object from the manipulator.
        /// </summary>
        public void Drop() {
            if (m_manipulatedObject != null) {
                if (!m_isRigidBody) {
                    m_activeOffset = false;
                    // Restores the parent recorded in Grasp.
                    m_manipulatedObject.SetParent(m_originalParent);
                }
                else {
                    m_pbManipulator.Detach();
                    // Clearing the target body ends the link that FindRigidBody set up.
                    m_pbManipulator.targetRigidBody = null;
                }
                m_isGrabbing = false;
                m_pinch = true;
            }
        }

        /// <summary>
        /// Finds the rigid body.
        /// </summary>
        /// <returns>The rigid body.</returns>
        /// <param name="p_object">Input rigid body object.</param>
        private Transform FindRigidBody(Transform p_object) {
            // Checks the object itself first, then a mesh-collider object under a rigid body, and
            // otherwise treats the object as a plain transform moved by offset.
            XdeRigidBody xdeBody = p_object.GetComponent<XdeRigidBody>();
            if (xdeBody != null) {
                m_isRigidBody = true;
                m_pbManipulator.targetRigidBody = xdeBody;
                return xdeBody.transform;
            }
            // Handles a picked child collider: the object must have an XdeMeshCollider in itself
            // or its children and an XdeRigidBody above it. The nearest such body is used and
            // returned.
            if (p_object.GetComponentsInChildren<XdeMeshCollider>().Length > 0 && p_object.GetComponentsInParent<XdeRigidBody>().Length > 0) {
                m_isRigidBody = true;
                xdeBody = p_object.GetComponentInParent<XdeRigidBody>();
                m_pbManipulator.targetRigidBody = xdeBody;
                return xdeBody.transform;
            }

            m_isRigidBody = false;
            return p_object;
        }

    }

}
