/*
 * Step that drives a robot through an ordered list of keypoints by moving H_ref, the reference
 * frame of a Cartesian PD coupling, while watching the coupling's target rigid body as the
 * effector. Activation enables the coupling, saves the state of any part on H_ref and snaps H_ref
 * onto the effector. Each FixedUpdate then steps H_ref toward the current keypoint at that
 * keypoint's speeds. The step moves to the next keypoint once both the effector and H_ref are
 * within tolerance, and completes after the last one. SolveAsync jumps straight to the last
 * keypoint. UndoAsync restores the saved part state and the coupling's enabled flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Move")]
    public class XdeAsbRobotMove : XdeAsbStep
    {
        [System.Serializable]
        public class RobotKeypointEvent : UnityEngine.Events.UnityEvent<XdeAsbRobotKeypoint> { }
        /// <summary>
        /// Invoked with the reached keypoint each time the tolerance check passes, which happens
        /// once per keypoint because a pass advances the index.
        /// </summary>
        [SerializeField]
        public RobotKeypointEvent keypointReached;

        public List<XdeAsbRobotKeypoint> keypoints = new List<XdeAsbRobotKeypoint>();

        public XdeCartesianPDcoupling robotCoupling = default;

        [Tooltip("Maximum distance threshold before stopping any position update of the coupling H_ref "+
            "in order to wait for the robot (in meter). Set on 0 to disable.")]
        public float waitDistanceThreshold = 0.1f;
        [Tooltip("Maximum distance threshold before stopping any rotation update of the coupling H_ref "+
            "in order to wait for the robot (in degree). Set on 0 to disable.")]
        public float waitAngleThreshold = 45;
        [Tooltip("Wait for the robot if coupling is too weak or if obstacles can block the robot movements.")]
        public bool waitForRobot = default;

        /// <summary>
        /// Index of the keypoint being approached. A value equal to keypoints.Count means every
        /// keypoint has been reached.
        /// </summary>
        protected int currentKeypoint = 0;
        /// <summary>
        /// Coupling enabled flag recorded at activation, written back by UndoAsync on a primary
        /// client.
        /// </summary>
        protected bool initialCartesianCouplingActivation = false;
        /// <summary>
        /// Last sample of the effector pose and time, used to estimate its speed for standstill
        /// checks. It is shared across all keypoints.
        /// </summary>
        protected Vector3 lastPosition = new Vector3();
        protected Quaternion lastRotation = new Quaternion();
        protected float lastTime = 0;

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (UpdateForbidden || isCompleted) { return; }

            // Unlike Activate, this runs on any client, as long as the simulation is ACTIVE and
            // the step is active.
            if (simulationState == RalmeTor.Core.SIMULATION_STATE.ACTIVE && isActive)
            {
                if (currentKeypoint < keypoints.Count)
                {
                    // A null entry is not skipped. The index never advances past it, so the step
                    // waits on it indefinitely.
                    if (keypoints[currentKeypoint] != null)
                    {
                        MoveToTarget(keypoints[currentKeypoint]);
                    }
                }
                else if (currentKeypoint == keypoints.Count)
                {
                    Complete();
                }
            }
        }

        public void MoveToTarget(XdeAsbRobotKeypoint keypoint)
        {
            Displacement targetFrame = Displacement.FromTransformWorld(keypoint.transform);

            // Position H_ref
            float distanceH_ref = Vector3.Distance(robotCoupling.H_ref.position, targetFrame.position);
            // The -1 sentinel passes the wait check against any threshold of 0 or more, so H_ref
            // keeps moving when waiting is disabled.
            float distanceTarget = -1f;
            if (waitForRobot && waitDistanceThreshold > 0)
            {
                distanceTarget = (robotCoupling.H_ref.position
                        - robotCoupling.targetRigidBody.transform.position).magnitude;
            }
            // H_ref stops moving while the effector lags more than the threshold behind it. The
            // Lerp fraction deltaTime * speed / distance moves H_ref about speed * deltaTime
            // metres per tick. For example, 0.02 s * 0.1 m/s / 0.5 m gives 0.004, a 0.002 m step.
            // Lerp clamps at 1, so the last step lands exactly on the target. The epsilon guard
            // keeps the division away from zero.
            if (distanceTarget < waitDistanceThreshold && distanceH_ref > float.Epsilon)
            {
                robotCoupling.H_ref.position = Vector3.Lerp(robotCoupling.H_ref.position,
                    targetFrame.position,
                    Time.deltaTime * keypoint.linearSpeed / distanceH_ref);
            }

            // Angle H_ref
            float angleH_ref = Quaternion.Angle(robotCoupling.H_ref.rotation, targetFrame.rotation);
            float angleTarget = -1f;
            if (waitForRobot && waitAngleThreshold > 0)
            {
                angleTarget = Quaternion.Angle(robotCoupling.H_ref.rotation,
                    robotCoupling.targetRigidBody.transform.rotation);
            }
            // Same scheme for rotation. For example, 90 deg/s * 0.02 s / 45 deg gives a fraction
            // of 0.04. Quaternion.Lerp is not a slerp, so each angular step is only close to speed
            // * deltaTime.
            if (angleTarget < waitAngleThreshold && angleH_ref > float.Epsilon)
            {
                robotCoupling.H_ref.rotation = Quaternion.Lerp(robotCoupling.H_ref.rotation,
                    targetFrame.rotation,
                    Time.deltaTime * keypoint.angularSpeed / angleH_ref);
            }

            // The index advances on the first tick that passes the check. keypoint.isUsed is not
            // set here.
            if (IsAtKeypointWithTolerance(robotCoupling.targetRigidBody.transform, keypoint))
            {
                currentKeypoint++;
            } 
        }

        // Check if effector is at the specified keypoint depending of the defined tolerance
        private bool IsAtKeypointWithTolerance(Transform effector, XdeAsbRobotKeypoint keypoint)
        {
            // mainAxis picks the two axis pairs to compare. Any value other than ForwardAndUp and
            // UpAndRight falls back to right plus forward.
            Vector3 eff1, key1, eff2, key2;
            if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.ForwardAndUp) {
                eff1 = effector.forward;
                key1 = keypoint.transform.forward;
                eff2 = effector.up;
                key2 = keypoint.transform.up;
            }
            else if (keypoint.mainAxis == XdeAsbKeypoint.MainAxis.UpAndRight) {
                eff1 = effector.up;
                key1 = keypoint.transform.up;
                eff2 = effector.right;
                key2 = keypoint.transform.right;
            }
            else {
                eff1 = effector.right;
                key1 = keypoint.transform.right;
                eff2 = effector.forward;
                key2 = keypoint.transform.forward;
            }

            float distanceTarget_effector = Vector3.Distance(effector.position, keypoint.transform.position);
            float distanceTarget_referential = 0f;
            // Without a coupling or an H_ref, the referential distance stays 0, so only the
            // effector distance matters. Both tests use a strict less-than against
            // distanceTolerance.
            if (robotCoupling != null && robotCoupling.H_ref != null)
            {
                distanceTarget_referential = Vector3.Distance(robotCoupling.H_ref.position, keypoint.transform.position);
            }
            if (distanceTarget_effector < keypoint.distanceTolerance
                && distanceTarget_referential < keypoint.distanceTolerance)
            {
                // Check first orientation
                float angle1 = Vector3.Angle(eff1, key1);
                bool axis1 = false;
                if (Mathf.Abs(angle1) < keypoint.angleToleranceAxis1)
                {
                    axis1 = true;
                }
                else if (keypoint.symmetryToleranceAxis1)
                {
                    // With symmetry allowed, an axis pointing the opposite way counts as aligned.
                    // For example, an angle of 170 gives 180 - 170 = 10, which passes a tolerance
                    // of 15.
                    angle1 = 180 - angle1;
                    if (Mathf.Abs(angle1) < keypoint.angleToleranceAxis1)
                    {
                        axis1 = true;
                    }
                }
                // Check second orientation
                float angle2 = Vector3.Angle(eff2, key2);
                bool axis2 = false;
                if (Mathf.Abs(angle2) < keypoint.angleToleranceAxis2)
                {
                    axis2 = true;
                }
                else if (keypoint.symmetryToleranceAxis2)
                {
                    angle2 = 180 - angle2;
                    if (Mathf.Abs(angle2) < keypoint.angleToleranceAxis2)
                    {
                        axis2 = true;
                    }
                }
                // Check if there is not any displacement
                if (keypoint.standStill && axis1 & axis2)
                {
                    // axis1 now holds the standstill result, so the check fails until a speed
                    // sample passes.
                    axis1 = false;
                    float deltaTime = Time.time - lastTime;
                    // A speed is estimated only from samples at least 0.1 s apart. Gaps of 1 s or
                    // more, such as the first check when lastTime is 0, only refresh the sample.
                    // For example, a gap of 0.2 s gives a frequency of 5, so a 0.0001 m move reads
                    // 0.0005 m/s, which passes the default 1e-3 m/s tolerance.
                    if (deltaTime >= 0.1f)
                    {
                        if (deltaTime < 1)
                        {
                            float frequency = 1 / deltaTime;
                            float linearSpeed = (effector.position - lastPosition).magnitude * frequency;
                            float angularSpeed = Quaternion.Angle(effector.rotation, lastRotation) * frequency;
                            if (linearSpeed <= keypoint.linearSpeedTolerance
                                && angularSpeed <= keypoint.angularSpeedTolerance)
                            {
                                axis1 = true;
                            }
                        }
                        lastTime = Time.time;
                        lastPosition = effector.position;
                        lastRotation = effector.rotation;
                    }
                }
                if (axis1 == true && axis2 == true)
                {
                    // The base class's updateEvent receives this step before keypointReached
                    // receives the keypoint.
                    var handler = updateEvent;
                    if (handler != null) {
                        handler.Invoke(this);
                    }
                    if (keypointReached != null)
                    {
                        keypointReached.Invoke(keypoint);
                    }
                    return true;
                }
            }
            return false;
        }

        public override void Activate(bool delayed = false)
        {
            // A delayed activation skips all setup and only reaches the base class.
            if (!delayed) {
                if (robotCoupling == null) {
                    // Returning before base.Activate means a step without a coupling never
                    // activates.
                    return;
                }
                if (simulationState == RalmeTor.Core.SIMULATION_STATE.ACTIVE && clientConfig != null &&
                    clientConfig.isPrimary) {
                    // The flag is recorded before the coupling is forced on, so UndoAsync can put
                    // back the earlier setting.
                    initialCartesianCouplingActivation = robotCoupling.CouplingEnabled;
                    robotCoupling.EnableCoupling(true);

                    //Enregistrement de l'etat initial de la piece
                    var part = robotCoupling.H_ref.GetComponent<XdeAsbPart>();
                    if (part != null) {
                        part.SaveCurrentState(this);
                    }

                    // placer tool_tip_gripper au premier keypoint
                    robotCoupling.H_ref.position = robotCoupling.targetRigidBody.transform.position;
                    robotCoupling.H_ref.rotation = robotCoupling.targetRigidBody.transform.rotation;
                    currentKeypoint = 0;
                }
            }
            base.Activate(delayed);
        }

        public override void Reinitialise()
        {
            // Restarts the keypoint sequence from the first entry.
            currentKeypoint = 0;
            base.Reinitialise();
        }

        public override async Task SolveAsync()
        {
            // set effector to the last key point 

            XdeAsbRobotKeypoint keypoint = keypoints[keypoints.Count - 1];
            if (keypoint != null && robotCoupling != null) {
                 robotCoupling.H_ref.position = keypoint.transform.position;
                 robotCoupling.H_ref.rotation = keypoint.transform.rotation;
            }
            Complete();

            // this function isn't asynchronous, but we need an "await" in this function
            await Task.FromResult(0);
        }

        public override async Task UndoAsync()
        {
            // Order of the undo: reset the progress, restore the part saved by Activate, clear
            // isUsed on every keypoint, put back the coupling flag on a primary client only, and
            // finally Uncomplete.
            isCompleted = false;
            currentKeypoint = 0;
            
            if (robotCoupling != null) {
                //Restore position of the part
                var part = robotCoupling.H_ref.GetComponent<XdeAsbPart>();
                if (part != null) {
                    await part.RestoreStateAsync(this);
                }
                for (int i = 0; i < keypoints.Count; i++)
                {
                    if (keypoints[i] != null)
                    {
                        keypoints[i].isUsed = false;
                    }
                }
                if (clientConfig != null && clientConfig.isPrimary)
                {
                    robotCoupling.EnableCoupling(initialCartesianCouplingActivation);
                }
            }
            Uncomplete();
        }

        //-------------------------- LAYOUT EDITING METHODS ------------------------------
        
        public void DisplayPartsPreview()
        {
            // Previews are managed only in edit mode. Each keypoint is shown or removed according
            // to its showPreview flag.
            if (!Application.isPlaying) {
                foreach (var keypoint in keypoints) {
                    if (keypoint != null) {
                        if (keypoint.showPreview) {
                            keypoint.DisplayPartPreview();
                        } else {
                            keypoint.RemovePartPreview(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike DisplayPartsPreview, this also runs in play mode.
        /// </summary>
        public void RemovePartsPreview() {
            foreach (var keypoint in keypoints) {
                if (keypoint != null) {
                    keypoint.RemovePartPreview(true);
                }
            }
        }
    }
}
