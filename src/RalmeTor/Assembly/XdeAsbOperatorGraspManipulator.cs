/*
 * A Unity component, built on the assembly operator manipulator, that keeps the grasp target lists
 * of the left and right grasp manipulators in step with the grabbable assembly parts in the scene,
 * and finds palm and tracker transforms for each hand. Start runs the base setup, casts the
 * inherited manipulators to grasp manipulators, fills their target lists, then clears
 * updatePhysicBodiesAtAttach. UpdateParts adds bodies from all parts at once, while UpdatePart
 * adds or removes one part's body. Both call UpdateTargets only while the simulation is active.
 * FindPalms fills only the physic and tracked body fields that are still null.
 */
using UnityEngine;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator Grasp Manipulator")]
    public class XdeAsbOperatorGraspManipulator : XdeAsbOperatorManipulator
    {
        /// <summary>
        /// Cached casts of the inherited manipulators; each stays null when that manipulator is not
        /// a grasp manipulator, and that side is then skipped everywhere.
        /// </summary>
        private Core.XdeGraspManipulator graspManipulatorLeft = null;
        private Core.XdeGraspManipulator graspManipulatorRight = null;

        /// <summary>
        /// Find grasp manipulators
        /// </summary>
        private void FindGraspManipulators()
        {
            // Casts only while the cache is null, so once set the field is not re-read even if
            // manipulatorLeft later changes.
            if (graspManipulatorLeft == null)
            {
                graspManipulatorLeft = manipulatorLeft as Core.XdeGraspManipulator;
            }
            if (graspManipulatorRight == null)
            {
                graspManipulatorRight = manipulatorRight as Core.XdeGraspManipulator;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Must run before UpdateParts, which skips any side whose cached grasp manipulator is
            // still null.
            FindGraspManipulators();

            UpdateParts();
            updatePhysicBodiesAtAttach = false;
        }

        /// <summary>
        /// Update parts
        /// </summary>
        public void UpdateParts()
        {
            XdeAsbPart[] parts = null;
            // The scene-wide search runs only when at least one side will use it; otherwise parts
            // stays null and both loops below are skipped.
            if (graspManipulatorLeft != null || graspManipulatorRight != null)
            {
                parts = FindObjectsOfType<XdeAsbPart>();
            }

            if (graspManipulatorLeft != null)
            {
                // Drops entries that compare equal to null before the duplicate checks; existing
                // entries for parts no longer grabbable are not removed here, only additions are
                // filtered.
                graspManipulatorLeft.targetBodies.RemoveAll(bodie => bodie == null);
                foreach (XdeAsbPart part in parts)
                {
                    if (part.RigidBody != null && part.Grabbable && !graspManipulatorLeft.targetBodies.Contains(part.RigidBody))
                    {
                        graspManipulatorLeft.targetBodies.Add(part.RigidBody);
                    }
                }
                // When the simulation is not active, the list change still stands but
                // UpdateTargets is not called.
                if (scene && scene.SimulationState == Core.SIMULATION_STATE.ACTIVE)
                    graspManipulatorLeft.UpdateTargets();
            }
            if (graspManipulatorRight != null)
            {
                graspManipulatorRight.targetBodies.RemoveAll(bodie => bodie == null);
                foreach (XdeAsbPart part in parts)
                {
                    if (part.RigidBody != null && part.Grabbable && !graspManipulatorRight.targetBodies.Contains(part.RigidBody))
                    {
                        graspManipulatorRight.targetBodies.Add(part.RigidBody);
                    }
                }
                if (scene && scene.SimulationState == Core.SIMULATION_STATE.ACTIVE)
                    graspManipulatorRight.UpdateTargets();
            }
        }

        /// <summary>
        /// Update part
        /// </summary>
        public void UpdatePart(XdeAsbPart part)
        {
            if (graspManipulatorLeft != null)
            {
                // Non-grabbable parts are removed, which does nothing if the body is absent;
                // grabbable ones are added only when missing, so repeated calls do not duplicate
                // entries.
                if (!part.Grabbable)
                {
                    graspManipulatorLeft.targetBodies.Remove(part.RigidBody);
                    if (scene && scene.SimulationState == Core.SIMULATION_STATE.ACTIVE)
                        graspManipulatorLeft.UpdateTargets();
                }
                else
                {
                    if (!graspManipulatorLeft.targetBodies.Contains(part.RigidBody))
                        graspManipulatorLeft.targetBodies.Add(part.RigidBody);
                    if (scene && scene.SimulationState == Core.SIMULATION_STATE.ACTIVE)
                        graspManipulatorLeft.UpdateTargets();
                }
            }
            if (graspManipulatorRight != null)
            {
                if (!part.Grabbable)
                {
                    graspManipulatorRight.targetBodies.Remove(part.RigidBody);
                    if (scene && scene.SimulationState == Core.SIMULATION_STATE.ACTIVE)
                        graspManipulatorRight.UpdateTargets();
                }
                else
                {
                    if (!graspManipulatorRight.targetBodies.Contains(part.RigidBody))
                        graspManipulatorRight.targetBodies.Add(part.RigidBody);
                    if (scene && scene.SimulationState == Core.SIMULATION_STATE.ACTIVE)
                        graspManipulatorRight.UpdateTargets();
                }
            }
        }

        /// <summary>
        /// Find palms
        /// </summary>
        public void FindPalms()
        {
            // Called first so FindPalms also works when invoked before Start.
            FindGraspManipulators();

            if (physicBodyLeft == null && graspManipulatorLeft != null)
            {
                // Looks for a child named "palm" under the main grasp body's parent; Find yields
                // null when there is none.
                physicBodyLeft = graspManipulatorLeft.mainGraspBody.transform.parent.Find("palm");
            }
            if (physicBodyRight == null && graspManipulatorRight != null)
            {
                physicBodyRight = graspManipulatorRight.mainGraspBody.transform.parent.Find("palm");
            }

            if (trackedBodyLeft == null && graspManipulatorLeft != null)
            {
                var transformSkeleton = graspManipulatorLeft.mainGraspBody.GetComponentInParent<Core.XdeTransformSkeletonDevice>();
                if (transformSkeleton != null)
                {
                    // Takes the first tracker of the skeleton device found on the grasp body or
                    // one of its ancestors.
                    trackedBodyLeft = transformSkeleton.trackers[0];
                }                    
            }
            if (trackedBodyRight == null && graspManipulatorRight != null)
            {
                var transformSkeleton = graspManipulatorRight.mainGraspBody.GetComponentInParent<Core.XdeTransformSkeletonDevice>();
                if (transformSkeleton != null)
                {
                    trackedBodyRight = transformSkeleton.trackers[0];
                }
            }

            // Fallback for a side still without a tracked body, for example when no skeleton
            // device exists; searches under the first LeapMotionTransforms found in the scene.
            if (trackedBodyLeft == null)
            {
                var leap = FindObjectOfType<Hand.Device.LeapMotionTransforms>();
                if (leap != null)
                {
                    trackedBodyLeft = leap.transform.Find("leap_lefthandleap_palm");
                }
            }
            if (trackedBodyRight == null)
            {
                var leap = FindObjectOfType<Hand.Device.LeapMotionTransforms>();
                if (leap != null)
                {
                    trackedBodyRight = leap.transform.Find("leap_righthandleap_palm");
                }
            }
        }
    }
}
