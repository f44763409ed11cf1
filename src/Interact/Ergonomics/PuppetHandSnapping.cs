/*
 * Lets the player toggle a puppet hand between being welded to its arm and being welded to a
 * target root body, using a grasp button while the VR laser manipulator holds that hand. Start
 * finds the laser manipulator, and Update picks the hand from the body the laser targets.
 * HandleButtonPress turns a held button into one call per press, and TargetInteraction chooses
 * snap or unsnap from that hand's flag. Snapping lowers some skeleton target weights, and
 * unsnapping sets them back to 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor.Core;
using RalmeTor.Human;

namespace Interact.Ergonomics
{
    public class PuppetHandSnapping : MonoBehaviour
    {
        [SerializeField]
        private XdeSkeletonController m_skeletonController;
        private List<XdeManipulator> m_manipulators = new List<XdeManipulator>();
        [SerializeField]
        private SkeletonControllerHelper m_skeletonControllerHelper;
        [SerializeField]
        private XdePositionBasedManipulator m_VRLaserManipulator;
        [SerializeField]
        private XdeRigidBody m_rightHandRb;
        [SerializeField]
        private XdeRigidBody m_leftHandRb;
        [SerializeField]
        private XdeRigidBody m_rightArmRb;
        [SerializeField]
        private XdeRigidBody m_leftArmRb;
        [SerializeField]
        private XdeRigidBody m_targetRootRb;
        [SerializeField]
        private InputActionReference m_leftGraspToggle;
        [SerializeField]
        private InputActionReference m_rightGraspToggle;
        /// <summary>
        /// These per-button latches let a held button trigger only once; they are cleared on
        /// release.
        /// </summary>
        private bool m_leftGraspTogglePressed;
        private bool m_rightGraspTogglePressed;
        /// <summary>
        /// TargetInteraction reads these per-hand snap flags; each is set only after the weld
        /// sequence has finished.
        /// </summary>
        private bool m_rightHandSnapped;
        private bool m_leftHandSnapped;
        [SerializeField]
        private Material m_snappedMaterial;
        [SerializeField]
        private Material m_unsnappedMaterial;

        void Start()
        {
            if (m_skeletonControllerHelper != null)
            {
                // The helper's list replaces the empty default; with no helper, the laser
                // manipulator set in the Inspector is kept.
                m_manipulators = m_skeletonControllerHelper.m_manipulators;
                for (int i = 0; i < m_manipulators.Count; i++)
                {
                    // Only a manipulator named LaserManipulator with a PlayerInfo above it
                    // qualifies; if several match, the last one wins, and the cast requires an
                    // XdePositionBasedManipulator.
                    if (m_manipulators[i].name == "LaserManipulator" && m_manipulators[i].GetComponentInParent<PlayerInfo>())

                    {
                        m_VRLaserManipulator = (XdePositionBasedManipulator)m_manipulators[i];
                    }
                }
            }
        }

        void Update()
        {
            // Both grasp buttons act on whichever hand the laser holds, so here either button
            // toggles the right hand; if the laser targets neither hand, no input is read.
            if (m_VRLaserManipulator.targetRigidBody == m_rightHandRb)
            {
                HandleButtonPress(m_rightGraspToggle, ref m_rightGraspTogglePressed, TargetInteraction, true);
                HandleButtonPress(m_leftGraspToggle, ref m_leftGraspTogglePressed, TargetInteraction, true);    
 
            }
            else if (m_VRLaserManipulator.targetRigidBody == m_leftHandRb)
            {
                HandleButtonPress(m_rightGraspToggle, ref m_rightGraspTogglePressed, TargetInteraction, false);
                HandleButtonPress(m_leftGraspToggle, ref m_leftGraspTogglePressed, TargetInteraction, false);
            }
        }

        /// <summary>
        /// Handles the button press logic for grasping.
        /// </summary>
        private void HandleButtonPress(InputActionReference action, ref bool buttonState, System.Action<bool> onPress,
            bool isRightHand)
        {
            // Fires on the first frame the button is seen pressed while the latch is clear; the
            // latch then blocks further calls until WasReleasedThisFrame clears it.
            if (action.action.IsPressed() && !buttonState)
            {
                onPress?.Invoke(isRightHand);
                buttonState = true;
            }

            if (action.action.WasReleasedThisFrame())
            {
                buttonState = false;
            }
        }

        /// <summary>
        /// Snap or unsnap target
        /// </summary>
        private void TargetInteraction(bool isRightHand)
        {
            if (isRightHand)
            {
                if (!m_rightHandSnapped)
                {
                    SnapRightTarget();
                }
                else
                {
                    UnSnapRightTarget();
                }
            }
            else
            {
                if (!m_leftHandSnapped)
                {
                    SnapLeftTarget();
                }
                else
                {
                    UnSnapLeftTarget();
                }
            }
        }


        private async void SnapRightTarget()
        {
            // The mesh below the joint shows the new state at once, before the async weld steps
            // complete.
            var l_rightHandWeldable = m_rightHandRb.GetComponent<XdeWeldableJoint>();
            l_rightHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_snappedMaterial;
            // Each step is awaited before the next starts, and the snapped flag is set only after
            // all three, so a press in the meantime still sees the hand as unsnapped.
            await l_rightHandWeldable.UnweldAsync();
            l_rightHandWeldable.parentBody = m_targetRootRb;
            await l_rightHandWeldable.WeldAsync();
            await l_rightHandWeldable.ReweldAsync(m_targetRootRb);

            // For the right hand, weights 2 and 3 go to 0.5 and 0.4 and weight 7 to 0.2; the
            // left-hand snap uses 5 and 6 with the same values and shares weight 7.
            m_skeletonController.SetTargetWeight(2, 0.5f);
            m_skeletonController.SetTargetWeight(3, 0.4f);
            m_skeletonController.SetTargetWeight(7, 0.2f);
            
            m_rightHandSnapped = true;
        }

        private async void SnapLeftTarget()
        {          
            var l_leftHandWeldable = m_leftHandRb.GetComponent<XdeWeldableJoint>();
            l_leftHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_snappedMaterial;
            await l_leftHandWeldable.UnweldAsync();
            l_leftHandWeldable.parentBody = m_targetRootRb;
            await l_leftHandWeldable.WeldAsync();
            await l_leftHandWeldable.ReweldAsync(m_targetRootRb);
            
            m_skeletonController.SetTargetWeight(5, 0.5f);
            m_skeletonController.SetTargetWeight(6, 0.4f);
            m_skeletonController.SetTargetWeight(7, 0.2f);
            
            m_leftHandSnapped = true;
        }

        private async void UnSnapRightTarget()
        {     
            var l_rightHandWeldable = m_rightHandRb.GetComponent<XdeWeldableJoint>();
            l_rightHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_unsnappedMaterial;
            await l_rightHandWeldable.UnweldAsync();
            l_rightHandWeldable.parentBody = m_rightArmRb;
            await l_rightHandWeldable.WeldAsync();
            await l_rightHandWeldable.ReweldAsync(m_rightArmRb);
            
            // Weight 7 is shared with the left hand, so unsnapping the right hand sets it back to
            // 1 even while the left hand stays snapped.
            m_skeletonController.SetTargetWeight(2, 1f);
            m_skeletonController.SetTargetWeight(3, 1f);
            m_skeletonController.SetTargetWeight(7, 1f); 
            
            m_rightHandSnapped = false;
        }

        private async void UnSnapLeftTarget()
        {
            var l_leftHandWeldable = m_leftHandRb.GetComponent<XdeWeldableJoint>();
            l_leftHandWeldable.GetComponentInChildren<MeshRenderer>().material = m_unsnappedMaterial;
            await l_leftHandWeldable.UnweldAsync();
            l_leftHandWeldable.parentBody = m_leftArmRb;
            await l_leftHandWeldable.WeldAsync();
            await l_leftHandWeldable.ReweldAsync(m_leftArmRb);
            
            m_skeletonController.SetTargetWeight(5, 1f);
            m_skeletonController.SetTargetWeight(6, 1f);
            m_skeletonController.SetTargetWeight(7, 1f);
                
            m_leftHandSnapped = false;
        }
    }
}
