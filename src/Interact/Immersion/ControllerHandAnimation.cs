/*
 * Drives a hand Animator from controller inputs. Each frame it eases a flex value toward the
 * trigger and eases the point and thumb layer weights toward their button states, then writes all
 * values to the animator. Start resolves layer indices and parameter hashes and latches whether
 * each button has ever been performed. While a collider belonging to an XdeAsbPart lies within the
 * manipulator's attach distance of its main grasp body, the whole update is skipped, so the hand
 * keeps its last animation values.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using RalmeTor.Assembly;

namespace Interact.Immersion
{
    /// <summary>
    /// Update an Animator hand based on Pinch & Grip state inputs and Flex input
    /// </summary>
    public class ControllerHandAnimation : MonoBehaviour
    {
        public const string ANIM_LAYER_NAME_POINT = "Point Layer";
        public const string ANIM_LAYER_NAME_THUMB = "Thumb Layer";
        public const string ANIM_PARAM_NAME_FLEX = "Flex";
        public const string ANIM_PARAM_NAME_POSE = "Pose";
        public const string ANIM_PARAM_NAME_PINCH = "Pinch";
        /// <summary>
        /// Maximum change per second for every eased value. At a deltaTime of 0.02 each frame moves
        /// at most 0.2, so a full swing from 0 to 1 takes 0.1 s.
        /// </summary>
        public const float INPUT_RATE_CHANGE = 10f;
        
        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private XdeGraspManipulator m_manipulator;

        [SerializeField]
        private InputActionReference m_thumbUpAction;
        [SerializeField]
        private InputActionReference m_pointAction;
        [SerializeField]
        private InputActionReference m_triggerAction;


        /// <summary>
        /// Layer indices come from GetLayerIndex in Start. Parameter ids are name hashes, not
        /// indices.
        /// </summary>
        int m_animLayerIndexThumb = -1, m_animLayerIndexPoint = -1;
        int m_animParamIndexFlex = -1, m_animParamIndexPose = -1, m_animParamIndexPinch = -1;

        private float m_pinch;
        private float m_pointBlend;
        private float m_baseFlex;
        private float m_thumbsUpBlend;

        /// <summary>
        /// Set true by the first performed callback and never reset. Until then the matching layer
        /// weight stays at 0.
        /// </summary>
        private bool m_thumbUpActivated;
        private bool m_pointActivated;
        
        private void Start()
        {
            m_animLayerIndexPoint = m_animator.GetLayerIndex(ANIM_LAYER_NAME_POINT);
            m_animLayerIndexThumb = m_animator.GetLayerIndex(ANIM_LAYER_NAME_THUMB);
            // Hashes let SetFloat and SetInteger address parameters by id instead of by string
            // each frame.
            m_animParamIndexFlex  = Animator.StringToHash(ANIM_PARAM_NAME_FLEX);
            m_animParamIndexPose  = Animator.StringToHash(ANIM_PARAM_NAME_POSE);
            m_animParamIndexPinch = Animator.StringToHash(ANIM_PARAM_NAME_PINCH);

            m_thumbUpAction.action.performed += p_ctx => m_thumbUpActivated = true;
            m_pointAction.action.performed += p_ctx => m_pointActivated = true;
        }

        private void Update()
        {
            // Check for assembly part proximity
            bool l_attached = false;
            // The sphere radius is the manipulator's attach distance cast to float. The first
            // collider with an XdeAsbPart on itself or any parent ends the search.
            foreach(Collider collider in Physics.OverlapSphere(m_manipulator.mainGraspBody.transform.position, (float)m_manipulator.attachMinDist))
            {
                XdeAsbPart l_asbPart = collider.gameObject.GetComponentInParent(typeof(XdeAsbPart)) as XdeAsbPart;

                if (l_asbPart != null)
                {
                    l_attached = true;
                    break;
                }
            }
            
            if(!l_attached) {
                m_baseFlex = FlexClamp(m_baseFlex, m_triggerAction.action.ReadValue<float>());
                if (m_thumbUpActivated)
                {
                    // Any reading above zero counts as pressed.
                    var l_thumb = m_thumbUpAction.action.ReadValue<float>() > 0;
                    // The inverted state means the weight falls toward 0 while the button is held
                    // and climbs toward 1 while it is released.
                    m_thumbsUpBlend = InputValueRateChange(!l_thumb, m_thumbsUpBlend);
                }

                if (m_pointActivated)
                {
                    var l_point = m_pointAction.action.ReadValue<float>() > 0;
                    m_pointBlend = InputValueRateChange(!l_point, m_pointBlend);
                }

                UpdateAnimStates();
            }
        }

        /// <summary>
        /// Steps from the old value toward the trigger by at most rate times deltaTime, then clamps
        /// to [0, 0.9]. With old 0.2, trigger 1 and deltaTime 0.02, the limit is 0.2 and the result
        /// is 0.4. A full trigger never pushes flex past 0.9.
        /// </summary>
        private float FlexClamp(float p_oldValue, float p_value)
        {
            float l_changeRateLimit = Time.deltaTime * INPUT_RATE_CHANGE;
            float l_delta = Mathf.Abs(p_value - p_oldValue);
            float l_sign = Mathf.Sign(p_value - p_oldValue);

            float l_clampedValue = Mathf.Clamp(p_oldValue + Mathf.Min(l_delta, l_changeRateLimit) * l_sign, 0f, 0.9f);
            return l_clampedValue;
        }

        /// <summary>
        /// Adds or subtracts rate times deltaTime, then clamps to [0, 1]. For example, 0.95 plus a
        /// 0.2 step becomes 1.
        /// </summary>
        private float InputValueRateChange(bool p_isDown, float p_value)
        {
            float l_changeRateLimit = Time.deltaTime * INPUT_RATE_CHANGE;
            float l_direction = p_isDown ? 1f : -1f;
            float l_newValue = p_value + l_changeRateLimit * l_direction;

            return Mathf.Clamp01(l_newValue);
        }

        private void UpdateAnimStates()
        {
            // The pose parameter is always written as 0.
            m_animator.SetInteger(m_animParamIndexPose, 0);
            m_animator.SetFloat(m_animParamIndexFlex, m_baseFlex);
            m_animator.SetLayerWeight(m_animLayerIndexPoint, m_pointBlend);
            m_animator.SetLayerWeight(m_animLayerIndexThumb, m_thumbsUpBlend);
            m_animator.SetFloat(m_animParamIndexPinch, m_pinch);
        }
    }
}
