/*
 * Keeps an XdeSkeletonController's IK targets consistent while a simulation runs and bodies are
 * grabbed and released. Awake subscribes to the scene's simulation-state event and to the attach
 * and detach events of the manipulators found at that moment, and caches the target bodies and the
 * parent of the waist target. When the simulation turns active, target modes and arm weights are
 * applied. Grabbing a body unwelds it. Releasing it snaps its target and dependent targets to the
 * skeleton, then welds it if it is a target, the targets' parent, or tagged "LookAt".
 */
using System.Collections.Generic;
using RalmeTor.Core;
using RalmeTor.Human;
using UnityEngine;

namespace Interact.Ergonomics
{
    public class SkeletonControllerHelper : MonoBehaviour
    {
        [SerializeField]
        private XdeSkeletonController m_controller;

        /// <summary>
        /// Parent body of the waist target's XdeJoint, set in Awake; stays null if that target
        /// object has no XdeJoint.
        /// </summary>
        private XdeRigidBody m_targetsParent;

        /// <summary>
        /// Filled once in Awake, so manipulators created later are never subscribed to.
        /// </summary>
        internal List<XdeManipulator> m_manipulators = new List<XdeManipulator>();

        /// <summary>
        /// XdeRigidBody of each controller target's position object, in target order; an entry is
        /// null where the object has none. DetachedEvent uses it to decide whether to weld.
        /// </summary>
        private List<XdeRigidBody> m_targets = new List<XdeRigidBody>();

        [SerializeField]
        private xde_types.human.controller_mode m_tipMode = xde_types.human.controller_mode.pos;
        [SerializeField]
        private bool m_reduceArmWeight = true;
        [SerializeField, Range(0.0f, 1.0f)]
        private double m_leftArmWeight = 0.5;
        [SerializeField, Range(0.0f, 1.0f)]
        private double m_rightArmWeight = 0.5;

        /// <summary>
        /// Values are indices into m_controller.targets, so the order must match the controller's
        /// array; WaistTarget = 7 is the index Awake reads the parent body from.
        /// </summary>
        public enum SkeletonTarget
        {
            HeadTarget = 0,
            RightHandTarget = 1,
            RightArmTarget = 2,
            RightUpperArmTarget = 3,
            LeftHandTarget = 4,
            LeftArmTarget = 5,
            LeftUpperArmTarget = 6,
            WaistTarget = 7,
            RightThighTarget = 8,
            RightLegTarget = 9,
            RightFootTarget = 10,
            LeftThighTarget = 11,
            LeftLegTarget = 12,
            LeftFootTarget = 13,
        }

        private void Awake()
        {
            // An XdeScene must exist, otherwise the subscription on the next line fails on a null
            // result.
            XdeScene xdeScene = FindFirstObjectByType<XdeScene>();
            xdeScene.SimulationStateChangedEvent += SimulationStateChangedEvent;

            // Get all XdeManipultors in the scene to listen for Attach and Detach events.
            foreach (XdeManipulator manipulator in FindObjectsOfType<XdeManipulator>())
            {
                m_manipulators.Add(manipulator);
            }

            for (int i = 0; i < m_manipulators.Count; ++i)
            {
                if (m_manipulators[i] != null)
                {
                    m_manipulators[i].AttachedEvent += AttachedEvent;
                    m_manipulators[i].DetachedEvent += DetachedEvent;
                }
            }

            // Collect the target bodies and the targets' parent body.
            foreach (var target in m_controller.targets)
            {
                m_targets.Add(target.position.GetComponent<XdeRigidBody>());
            }
            // Index 7 is WaistTarget; the null-conditional leaves m_targetsParent null when that
            // object has no XdeJoint.
            m_targetsParent = m_controller.targets[7].position.GetComponent<XdeJoint>()?.parentBody;
        }

        /// <summary>
        /// Pushes the arm weights to indices 2 and 5 (RightArmTarget, LeftArmTarget) whenever
        /// inspector values are validated. With reduction on and weights 0.3 and 0.5, right gets
        /// 0.3 and left 0.5; with reduction off both get 1.
        /// </summary>
        private void OnValidate()
        {
            if (m_controller != null)
            {
                double leftArmWeight;
                double rightArmWeight;

                if (!m_reduceArmWeight)
                {
                    rightArmWeight = 1.0f;
                    leftArmWeight = 1.0f;
                }
                else
                {
                    rightArmWeight = m_rightArmWeight;
                    leftArmWeight = m_leftArmWeight;
                }

                m_controller.SetTargetWeight(2, rightArmWeight);
                m_controller.SetTargetWeight(5, leftArmWeight);
            }
        }

        /// <summary>
        /// Only the change to ACTIVE does work. Modes are set before weights, and every other state
        /// is ignored.
        /// </summary>
        private void SimulationStateChangedEvent(SIMULATION_STATE state)
        {
            if (state == SIMULATION_STATE.ACTIVE)
            {
                SetControllerPositionMode();
                InitializeArmWeights();
            }
        }

        /// <summary>
        /// The order matters: the loop first sets every target to pos, then the calls below
        /// override the waist and the tips. Running the loop last would wipe out those overrides.
        /// </summary>
        private void SetControllerPositionMode()
        {
            for (int i = 0; i < m_controller.targets.Length; ++i)
            {
                m_controller.SetTargetMode(i, xde_types.human.controller_mode.pos);
            }

            m_controller.SetTargetMode((int)SkeletonTarget.WaistTarget, xde_types.human.controller_mode.rot);
            m_controller.SetTargetMode((int)SkeletonTarget.RightHandTarget, m_tipMode);
            m_controller.SetTargetMode((int)SkeletonTarget.LeftHandTarget, m_tipMode);
            m_controller.SetTargetMode((int)SkeletonTarget.RightFootTarget, m_tipMode);
            m_controller.SetTargetMode((int)SkeletonTarget.LeftFootTarget, m_tipMode);
            m_controller.SetTargetMode((int)SkeletonTarget.HeadTarget, m_tipMode);
        }

        private void SetTargetEnabled()
        {
            foreach (var target in m_controller.targets)
            {
                target.enabled = true;
            }
        }

        private void InitializeArmWeights()
        {
            // When reduction is off nothing is sent, so the weights the controller already holds
            // stay in place.
            if (m_reduceArmWeight)
            {
                // At simulation start both arms get the inspector weights m_leftArmWeight and
                // m_rightArmWeight.
                m_controller.SetTargetWeight((int)SkeletonTarget.RightArmTarget, m_rightArmWeight);
                m_controller.SetTargetWeight((int)SkeletonTarget.LeftArmTarget, m_leftArmWeight);
            }
        }

        /// <summary>
        /// Runs for any body a subscribed manipulator grabs; a body without an XdeWeldableJoint is
        /// left untouched.
        /// </summary>
        private void AttachedEvent(XdeRigidBody rb)
        {
            // Unweld the gameObject so it can move again.
            XdeWeldableJoint weldableJoint = rb.GetComponent<XdeWeldableJoint>();
            if (weldableJoint == null) return;

            weldableJoint.Unweld();
        }

        /// <summary>
        /// Snapping runs before the weld check. Every released body that owns a target is
        /// repositioned, even when it is then left unwelded.
        /// </summary>
        private void DetachedEvent(XdeRigidBody rb)
        {
            // Move the IkTarget to the hand immediately.
            ResetTargets(rb);

            // If the body isn't in the targets list, or the parent, don't weld it.
            if (!m_targets.Contains(rb) && rb != m_targetsParent && !rb.CompareTag("LookAt")) return;

            // Reached only for a target body, the targets' parent, or a "LookAt"-tagged body.
            XdeWeldableJoint weldableJoint = rb.GetComponent<XdeWeldableJoint>();
            if (weldableJoint == null) return;

            weldableJoint.Weld();
        }

        /// <summary>
        /// Shows or hides the meshes of the IK targets.
        /// </summary>
        public void ShowTargets(bool show)
        {
            foreach (var target in m_controller.targets)
            {
                var targetMesh = target.position.GetComponentsInChildren<MeshRenderer>();
                foreach (var target2 in targetMesh)
                {
                    target2.enabled = show;
                }
            }
        }


        /// <summary>
        /// Snaps the IK target of the given body, and the targets depending on it,
        /// to their skeleton positions.
        /// </summary>
        public void ResetTargets(XdeRigidBody rb)
        {
            for (int i = 0; i < m_controller.targets.Length; ++i)
            {
                if (m_controller.targets[i].position.gameObject == rb.gameObject)
                {
                    m_controller.EnableTarget(i);
                    m_controller.SetTargetPosAtSkeletonPos(i);

                    if (i == (int)SkeletonTarget.RightThighTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightFootTarget);
                    }

                    if (i == (int)SkeletonTarget.RightUpperArmTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightHandTarget);
                    }

                    if (i == (int)SkeletonTarget.RightArmTarget) m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightHandTarget);
                    if (i == (int)SkeletonTarget.RightLegTarget) m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightFootTarget);

                    if (i == (int)SkeletonTarget.RightHandTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightHandTarget);
                    }

                    if (i == (int)SkeletonTarget.LeftUpperArmTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftHandTarget);
                    }

                    if (i == (int)SkeletonTarget.LeftArmTarget) m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftHandTarget);
                    if (i == (int)SkeletonTarget.LeftLegTarget) m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftFootTarget);

                    if (i == (int)SkeletonTarget.LeftHandTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftHandTarget);
                    }

                    if (i == (int)SkeletonTarget.LeftThighTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftFootTarget);
                    }

                    if (i == (int)SkeletonTarget.WaistTarget)
                    {
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightHandTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftHandTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftArmTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.RightLegTarget);
                        m_controller.SetTargetPosAtSkeletonPos((int)SkeletonTarget.LeftLegTarget);
                    }
                }
            }
        }
    }
}
