/*
 * Makes this object follow a target's position and its heading on the horizontal plane, ignoring
 * the target's pitch and roll.
 */
using UnityEngine;

namespace XRTwin
{
    public class Transform2DProjection : MonoBehaviour
    {
        private Transform m_projectedTransform;
        private bool m_isTransformInitialized;

        //------------------------------------------------------------------------------------------
        public Transform ProjectedTransform 
        {
            set 
            {
                m_projectedTransform = value;
                m_isTransformInitialized = true;
            }
            get
            {
                return m_projectedTransform;
            }
        }


        //------------------------------------------------------------------------------------------
        private void OnEnable()
        {
            // After each enable, following resumes only once ProjectedTransform is assigned again.
            m_isTransformInitialized = false;
        }

        //------------------------------------------------------------------------------------------
        void Update()
        {
            if (!m_isTransformInitialized)
            {
                return;
            }

            Vector3 newForward = m_projectedTransform.forward;
                    // Dropping the y component keeps only the heading: a forward of (0.6, 0.8, 0)
                    // becomes (0.6, 0, 0), which normalizes to (1, 0, 0).
                    newForward = new Vector3(newForward.x, 0.0f, newForward.z);
            newForward.Normalize();

            // Using Vector3.up as the up axis keeps this object upright.
            transform.rotation = Quaternion.LookRotation(newForward, Vector3.up);
            transform.position = m_projectedTransform.position;
        }
    }
}
