using System;
using System.Linq;
using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using TouchDevice = Interact.Immersion.TouchDevice;

namespace Interact.Immersion
{
    /// <summary>
    /// Turns finger contacts, fingertip distances or finger angles into delayed m_handClosed and
    /// m_handOpened events. The start and stop conditions are chosen separately, and nothing runs
    /// while the permission filter denies.
    /// </summary>
    public class HandGrabEvents : MonoBehaviour, IXdePermissionUser
    {
        /// <summary>
        /// When the hand have released the object it was holding
        /// </summary>
        public UnityEvent m_handOpened;

        /// <summary>
        /// When the hand Grab an object by pinching it
        /// </summary>
        public UnityEvent m_handClosed;

        /// <summary>
        /// This determine when grabbing should be activated
        /// </summary>
        [SerializeField]
        private GrabbingDetection m_startGrabbingCondition = GrabbingDetection.Collisions;

        /// <summary>
        /// This determine when grabbing should be deactivated
        /// </summary>
        [SerializeField]
        private GrabbingDetection m_stopGrabbingCondition;

        /// <summary>
        /// angle applied to the angle detection for generating a pinch grab event when colliding
        /// </summary>
        [SerializeField]
        private float m_collisionAndAngleGrabThreshold = 70f;

        /// <summary>
        /// angle applied to the pinch detection when using the compute angle version
        /// </summary>
        [SerializeField]
        private float m_computeAngleGrabThreshold = 70f;

        /// <summary>
        /// distance applied to the pinch detection when using pinch grab version
        /// </summary>
        [SerializeField]
        private float m_grabDistanceThreshold = 0.04f;

        /// <summary>
        /// distance applied to the pinch detection when using pinch ungrab version
        /// </summary>
        [SerializeField]
        private float m_ungrabDistanceThreshold = 0.07f;

        /// <summary>
        /// time the grab condition must hold before the grab event is generated
        /// </summary>
        [SerializeField]
        private float m_grabTimer = 0.1f;

        /// <summary>
        /// time the ungrab condition must hold before the ungrab event is generated
        /// </summary>
        [SerializeField]
        private float m_ungrabTimer = 0.1f;

        /// <summary>
        /// The game object related to the index 0 and 1
        /// </summary>
        public TouchDevice[] m_indexDevices;

        /// <summary>
        /// the game object related to the Thumb 0 and 1
        /// </summary>
        public TouchDevice[] m_thumbDevices;

        /// <summary>
        /// Provide the game object related to the device itself, it allow to check when the hands is getting out of range of the device
        /// </summary>
        [Tooltip("Used to detect if the hand will go out of the camera's field of view with a device like the \"Leap Motion\". This param is used to generate an ungrab event")]
        [SerializeField]
        private Transform m_devicePalm;

        /// <summary>
        /// the script used to detect the compute angle between the compute Angle 0 and 1
        /// </summary>
        [FormerlySerializedAs("m_computeAngleFinger1")]
        [SerializeField]
        private HandComputeAngle[] m_computeAngleIndex;

        /// <summary>
        /// the script used to detect the compute angle between the compute Angle 0 and 1
        /// </summary>
        [FormerlySerializedAs("m_computeAngleFinger2")]
        [SerializeField]
        private HandComputeAngle[] m_computeAngleThumb;

        [SerializeField]
        private Transform m_indexTip;

        [SerializeField]
        private Transform m_thumbTip;

        private bool m_shouldGrab = false; //Tell if the grab event can happen

        private float m_grabTime = 0;

        private float m_unGrabTime = 0;

        private bool m_areFingersClosed = false;

        private bool m_areFingersCollidingAndFingersClosed = false;

        private float m_distanceBetweenFingerTips = Single.MaxValue;

        private float m_distanceBetweenIndexAndPalm = Single.MaxValue;

        private bool m_grabbed = false;
        private bool m_ungrabbed = false;

        IXdePermissionFilter m_permissionFilter = null;

        /// <summary>
        /// A device counts only while its TouchedObject is non-null, and the last such device in
        /// each array is used. An empty array, or no touching device, gives null for that finger.
        /// </summary>
        private CollisionState IsGrabbingWithCollision(bool p_useOneFinger = true)
        {
            GameObject indexCollider = m_indexDevices.LastOrDefault(p_finger => p_finger.TouchedObject != null)?.TouchedObject;
            GameObject thumbCollider = m_thumbDevices.LastOrDefault(p_finger => p_finger.TouchedObject != null)?.TouchedObject;

            if (indexCollider && thumbCollider)
            {
                if (indexCollider == thumbCollider)
                    return CollisionState.TwoFingerAreColliding;
            }

            if (p_useOneFinger == true)
            {
                if ((indexCollider ? indexCollider : thumbCollider) != null)
                    return CollisionState.OneFingerIsColliding;
            }

            return CollisionState.NoCollision;
        }

        void Awake()
        {
            UpdatePermission();
        }

        void Update()
        {
            if (!CheckPermission())
                return;

            #region Check if the hand is in possession to grab an object
            // Reset each frame so angle results never carry over into a frame where the distance
            // branch runs instead.
            m_areFingersClosed = false;
            m_areFingersCollidingAndFingersClosed = false;

            // Distance need to be check
            if (m_startGrabbingCondition == GrabbingDetection.Distance ||
                m_startGrabbingCondition == GrabbingDetection.CollisionsAndDistance ||
                m_stopGrabbingCondition == GrabbingDetection.Distance ||
                m_stopGrabbingCondition == GrabbingDetection.CollisionsAndDistance)
            {
                // On this path the distances keep their previous values. They start at
                // Single.MaxValue, so no distance grab can happen until both are measured.
                if (m_indexTip == null || m_thumbTip == null || m_devicePalm == null)
                {
                    Debug.LogError("Error related to Pt1 and Pt2");
                }
                else
                {
                    m_distanceBetweenFingerTips = (m_indexTip.position - m_thumbTip.position).magnitude;
                    m_distanceBetweenIndexAndPalm = (m_indexTip.position - m_devicePalm.position).magnitude;
                }
            }
            // Compute angle between fingers depending to thumb top and bottom knuckles
            if (m_startGrabbingCondition == GrabbingDetection.ComputeAngle ||
                m_startGrabbingCondition == GrabbingDetection.CollisionsAndAngles ||
                m_stopGrabbingCondition == GrabbingDetection.ComputeAngle)
            {
                #region Do the compute angle
                // Null entries are skipped and an empty array sums to 0. With an index sum of 80
                // and a thumb sum of 70, the average is 75, which is at or above the default 70,
                // so the fingers count as closed.
                float indexAngleSum = m_computeAngleIndex.Where(p_computeAngle => p_computeAngle != null).Select(p_computeAngle => p_computeAngle.GetAngle()).Sum(); // Sum all angle from index
                float thumbAngleSum = m_computeAngleThumb.Where(p_computeAngle => p_computeAngle != null).Select(p_computeAngle => p_computeAngle.GetAngle()).Sum(); // Sum all angle from thumb
                float computeAngle = (indexAngleSum + thumbAngleSum) / 2f; // Sum all angle from index and thumb then get the average

                if (computeAngle >= m_computeAngleGrabThreshold)
                    m_areFingersClosed = true;

                if (computeAngle >= m_collisionAndAngleGrabThreshold)
                    m_areFingersCollidingAndFingersClosed = true;
                #endregion
            }
            #endregion

            // CheckIfShouldGrab must run first because UpdateGrabbing reads the m_shouldGrab it
            // sets.
            CheckIfShouldGrab();
            UpdateGrabbing();
        }

        /// <summary>
        /// Start cases only ever set m_shouldGrab to true and stop cases only ever set it to false,
        /// so it latches between frames. The stop switch runs second, so it wins when both hold in
        /// the same frame.
        /// </summary>
        void CheckIfShouldGrab()
        {
            #region grab
            switch (m_startGrabbingCondition)
            {
                case GrabbingDetection.ComputeAngle:
                    if (m_areFingersClosed == true)
                        m_shouldGrab = true;
                    break;
                case GrabbingDetection.Collisions:
                    CollisionState collisionState = IsGrabbingWithCollision();
                    if (collisionState == CollisionState.TwoFingerAreColliding)
                        m_shouldGrab = true;
                    break;
                // With the 0.04 offset, an index-to-palm distance of 0.07 gives 0.03, which is
                // under the default 0.04 threshold and starts a grab.
                case GrabbingDetection.Distance:
                    // need to add the 0.04f to ensure grabbing from a distance like "Leap motion"
                    if (m_distanceBetweenFingerTips < m_grabDistanceThreshold || (m_distanceBetweenIndexAndPalm - 0.04f) < m_grabDistanceThreshold)
                        m_shouldGrab = true;

                    break;
                case GrabbingDetection.CollisionsAndDistance:
                    collisionState = IsGrabbingWithCollision();
                    if (collisionState == CollisionState.TwoFingerAreColliding || (collisionState == CollisionState.OneFingerIsColliding && m_distanceBetweenFingerTips < m_grabDistanceThreshold))
                        m_shouldGrab = true;

                    break;
                case GrabbingDetection.CollisionsAndAngles:
                    collisionState = IsGrabbingWithCollision();
                    if (collisionState == CollisionState.TwoFingerAreColliding || (collisionState == CollisionState.OneFingerIsColliding && m_areFingersCollidingAndFingersClosed))
                        m_shouldGrab = true;
                    break;
                case GrabbingDetection.Keyboard:
                    if (Input.GetKeyDown(KeyCode.Space))
                        m_shouldGrab = true;
                    break;
                default:
                    // Any GrabbingDetection value not listed above throws on every frame.
                    throw new ArgumentOutOfRangeException();
            }
            #endregion

            #region Ungrab
            switch (m_stopGrabbingCondition)
            {
                case GrabbingDetection.ComputeAngle:
                    if (m_areFingersClosed == false)
                    {
                        m_shouldGrab = false;
                        return;
                    }

                    break;
                case GrabbingDetection.Distance:
                    // Both distances must exceed the threshold. The gap between the 0.04 grab and
                    // 0.07 ungrab defaults stops a hand hovering near one value from toggling
                    // every frame.
                    if (m_distanceBetweenFingerTips > m_ungrabDistanceThreshold && (m_distanceBetweenIndexAndPalm - 0.04f) > m_ungrabDistanceThreshold)
                    {
                        m_shouldGrab = false;
                        return;
                    }

                    break;
                // These stop conditions only log and never clear m_shouldGrab, so once a grab
                // starts it stays on.
                case GrabbingDetection.Collisions:
                case GrabbingDetection.CollisionsAndAngles:
                case GrabbingDetection.CollisionsAndDistance:
                    Debug.LogError("Collisions can't work for un-grabbing");
                    break;
                case GrabbingDetection.Keyboard:
                    if (Input.GetKeyUp(KeyCode.Space))
                    {
                        m_shouldGrab = false;
                        return;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            #endregion
        }

        /// <summary>
        /// Each event fires once per transition, after its condition has held for longer than its
        /// timer. At 60 fps and 0.1 s that takes about 7 frames. p_forceUnGrab skips only the
        /// ungrab wait, and Update always passes false.
        /// </summary>
        private void UpdateGrabbing(bool p_forceUnGrab = false)
        {
            // Update grab timer
            if (m_shouldGrab == true)
            {
                // Switching state resets the opposite timer and flag, so the next release needs
                // the full ungrab time again.
                m_unGrabTime = 0;
                m_ungrabbed = false;
                if (m_grabbed == false)
                {
                    m_grabTime += Time.deltaTime;
                    if (m_grabTime > m_grabTimer)
                    {
                        m_handClosed?.Invoke();
                        m_grabbed = true;

                        return;
                    }
                }
            }
            else
            {
                m_grabTime = 0;
                m_grabbed = false;

                // m_ungrabbed starts false and m_shouldGrab starts false, so m_handOpened fires
                // once after m_ungrabTimer at startup, before any grab.
                if (m_ungrabbed == false)
                {
                    m_unGrabTime += Time.deltaTime;
                    if (m_unGrabTime > m_ungrabTimer || p_forceUnGrab == true)
                    {
                        m_handOpened?.Invoke();
                        m_ungrabbed = true;

                        return;
                    }
                }
            }
        }

        #region IXdePermissionUser
        /// <summary>
        /// Without a filter component everything is permitted.
        /// </summary>
        public bool CheckPermission()
        {
            bool permission = true;
            if (m_permissionFilter != null)
                permission = m_permissionFilter.HasPermission();
            return permission;
        }

        public void UpdatePermission()
        {
            // Looked up only in Awake. A filter added later takes effect only after
            // UpdatePermission is called again.
            m_permissionFilter = GetComponent<IXdePermissionFilter>();
        }
        #endregion
    }
}
