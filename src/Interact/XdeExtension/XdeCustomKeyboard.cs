/*
 * Turns held keys into a velocity each frame and writes it to the attached velocity provider. Each
 * of the three key pairs gives -1, 0 or +1 on one axis, scaled by the linear speed in translation
 * mode or the angular speed in rotation mode. A toggle key switches between the two modes. When
 * m_clientId is set, input is handled only while the injected client configuration reports that
 * id.
 */
using UnityEngine;
using xde.unity.math;
using XdeNetwork;
using Zenject;

namespace Interact.XdeExtension
{
    /// <summary>
    /// Define a keyboard setup to move the active heading
    /// </summary>
    [RequireComponent(typeof(RalmeTor.Core.XdeVelocityProvider))]
    public class XdeCustomKeyboard: MonoBehaviour
    {
        /// <summary>
        /// Injected by Zenject; when it is null, a non-empty m_clientId never matches and Update
        /// returns early.
        /// </summary>
        [Inject] private readonly ClientConfig m_config;

        #region Fields
        public KeyCode m_upKey = KeyCode.UpArrow; 
        public KeyCode m_downKey = KeyCode.DownArrow;
        public KeyCode m_rightKey = KeyCode.RightArrow;
        public KeyCode m_leftKey = KeyCode.LeftArrow;
        public KeyCode m_backKey = KeyCode.PageDown;
        public KeyCode m_frontKey = KeyCode.PageUp;
        public KeyCode m_switchRotationTranslation = KeyCode.Delete;

        public float m_linearSpeed = 1f;
        public float m_angularSpeed = Mathf.PI;

        /// <summary>
        /// Empty means every client handles the keys.
        /// </summary>
        public string m_clientId = "";

        /// <summary>
        /// Rebuilt every frame, so releasing all keys writes a zero velocity.
        /// </summary>
        Twist m_velocity = new Twist(0, 0, 0, 0, 0, 0);

        public RalmeTor.Core.XdeVelocityProvider m_velocityProvider;

        private bool m_isTranslation = true;
        #endregion

        #region Methods

        private void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, so the
            // required provider is filled in without manual wiring.
            m_velocityProvider = GetComponent<RalmeTor.Core.XdeVelocityProvider>();
        }

        // Update is called once per frame
        void Update ()
        {
            if(!string.IsNullOrEmpty(m_clientId))
            {
                if(m_config?.desc.id != m_clientId)
                {
                    return;
                }
            }

            if(m_isTranslation)
            {
                // Holding right and up at linear speed 1 gives (1, 1, 0); holding left and right
                // together cancels to 0 on x.
                float tx = m_linearSpeed * ((Input.GetKey(m_rightKey) ? 1f : 0f) - (Input.GetKey(m_leftKey) ? 1f : 0f));
                float ty = m_linearSpeed * ((Input.GetKey(m_upKey) ? 1f : 0f) - (Input.GetKey(m_downKey) ? 1f : 0f));
                float tz = m_linearSpeed * ((Input.GetKey(m_frontKey) ? 1f : 0f) - (Input.GetKey(m_backKey) ? 1f : 0f));
                m_velocity = new Twist(new Vector3(0, 0, 0), new Vector3(tx, ty, tz));
            }
            else
            {
                // The same keys drive angular velocity about each axis; right alone at speed π
                // gives π about x.
                float rx = m_angularSpeed * ((Input.GetKey(m_rightKey) ? 1f : 0f) - (Input.GetKey(m_leftKey) ? 1f : 0f));
                float ry = m_angularSpeed * ((Input.GetKey(m_upKey) ? 1f : 0f) - (Input.GetKey(m_downKey) ? 1f : 0f));
                float rz = m_angularSpeed * ((Input.GetKey(m_frontKey) ? 1f : 0f) - (Input.GetKey(m_backKey) ? 1f : 0f));
                m_velocity = new Twist(new Vector3(rx, ry, rz), new Vector3(0, 0, 0));
            }

            // Read after the velocity is built, so the new mode applies from the next frame.
            if (Input.GetKeyDown(m_switchRotationTranslation))
            {
                m_isTranslation = !m_isTranslation;
            }

            // Written every frame, including zero velocity, while a provider is assigned.
            if (m_velocityProvider != null)
            {
                m_velocityProvider.WriteVelocity(m_velocity);
            }
        }
        
        #endregion
    }
}
