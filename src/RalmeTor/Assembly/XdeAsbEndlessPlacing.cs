using System.Linq;
using UnityEngine;
using Xde = RalmeTor.Core;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Script that allows to place an endless number of parts. Each assembly is a copy of the original assembly.
    /// Parts are placed on the given keypoints.
    /// @cond
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Endless Placing")]
    public class XdeAsbEndlessPlacing : XdeAsbPlacing
    {
        /// <summary>
        /// FixedUpdate is called every fixed framerate frame.
        /// </summary>
        override protected void FixedUpdate()
        {
            // The base update runs first so its state is current before the checks below.
            base.FixedUpdate();

            // Check if the scenario is forbidden to update or if it is completed.
            // If it is, return immediately.
            if (this.UpdateForbidden || this.isCompleted)
            {
                // Also stops all placing once this step is completed.
                return;
            }

            // Check if the simulation state is running and the scenario is active.
            if (this.simulationState == Xde.SIMULATION_STATE.ACTIVE && isActive)
            {
                // Iterate through all the interest points and set the nearest keypoint to each interest point.
                for (int i = 0; i < this.interestPoints.Count; i++)
                {
                    // Each interest point is tried against every keypoint each physics step.
                    SetToNearestKeypoint(this.interestPoints[i]);
                }

                // Update the parts of the scenario.
                this.UpdateParts();
            }
        }

        /// <summary>
        /// Called to set the part to the nearest keypoint.
        /// </summary>
        /// <param name="intpoint">The interest point to consider.</param>
        public override void SetToNearestKeypoint(XdeAsbInterestPoint intpoint)
        {
            // When heldParts is set, only parts with manipulators are snapped.
            if (!this.heldParts || (this.heldParts && intpoint.part.manipulators != null))
            {
                // The distance between the part and the interest point.
                float closest = float.MaxValue;
                XdeAsbKeypoint bestKeypoint = null;
                for (int i = 0; i < keypoints.Count; i++)
                {
                    // The keypoint the part already reached is skipped so a placed part can move
                    // on to a new keypoint.
                    if (keypoints[i].gameObject.activeInHierarchy && intpoint.part.reachedKeypoint != keypoints[i])
                    {
                        bool isSelfParent = false;
                        // A non-welded keypoint that belongs to this part or its descendants would
                        // let a part snap to itself.
                        if (keypoints[i].parent != null && keypoints[i].welding == XdeAsbKeypoint.Welding.None)
                        {
                            XdeAsbPart partparent = keypoints[i].parent.GetComponent<XdeAsbPart>();
                            if (intpoint.part.IsPartDescendants(partparent))
                            {
                                isSelfParent = true;
                            }
                        }
                        if (!isSelfParent)
                        {
                            // Chooses by distance alone; tolerance is checked only for the winner,
                            // so a farther valid keypoint is never tried.
                            float distance = (intpoint.transform.position - keypoints[i].transform.position).magnitude;
                            if (distance < closest)
                            {
                                closest = distance;
                                bestKeypoint = keypoints[i];
                            }
                        }
                    }
                }

                if (bestKeypoint != null)
                {
                    SetAtKeypointIfTolerated(intpoint, bestKeypoint);
                }
            }
        }

        /// <summary>
        /// Called to unassign the part and keypoint associated with the given interest point.
        /// </summary>
        /// <param name="intPoint">The interest point to unassign.</param>
        /// <param name="keypoint">The keypoint to unassign.</param>
        protected override void UnasignedPartAndKeypoint(XdeAsbInterestPoint intPoint, XdeAsbKeypoint keypoint)
        {
            // Unlike a normal unassign, this links the keypoint to the interest point and marks
            // the part placed, keeping placing open-ended.
            keypoint.assignedInterestPoint = intPoint;
            if (intPoint.part.assignedKeypoint != null)
            {
                // Frees the keypoint the part was assigned to before, so it can take another part.
                intPoint.part.assignedKeypoint.assignedInterestPoint = null;
            }
            intPoint.part.reachedKeypoint = keypoint;
            intPoint.part.isPlaced = true;
        }

        /// <summary>
        /// Directly complete this scenario.
        /// </summary>
        public override void Solve()
        {
            // Completion is immediate; no part is moved.
            this.Complete();
        }

        /// <summary>
        /// Activate the scenario. :new: if the activation is not delayed (it activates itself),
        /// the assigned keypoints are removed.
        /// </summary>
        /// <param name="delayed">Whether or not the activation is delayed (meaning the
        /// activation results from an event)</param>
        public override void Activate(bool delayed = false)
        {
            // Clearing assigned keypoints lets parts start afresh when the step activates itself
            // rather than from an event.
            if (!delayed)
            {
                for (int i = 0; i < interestPoints.Count; i++)
                {
                    this.interestPoints[i].part.assignedKeypoint = null;
                }
            }
            base.Activate(delayed);
        }
    }
    /// @endcond
}
