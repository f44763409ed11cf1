/*
 * Two Unity components drive a robot gripper during an assembly sequence. XdeAsbRobotGrasp is a
 * step that polls from FixedUpdate, running one async update at a time: it commands a close or an
 * open, waits for the gripper to report the matching state, then welds the part to the effector or
 * unwelds it, saving the part's state first so UndoAsync can restore it. XdeAsbRobotGripper turns
 * open, close, block and posture commands into position and speed targets for per-joint PD
 * controllers. Each frame it compares monitor readings with those targets to move from Closing,
 * Opening or Moving to Closed, Opened, Positioned or Blocked. Only the primary client writes joint
 * targets and attaches or detaches parts, while the frame-by-frame state checks run on every
 * client.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using Zenject;
using XdeNetwork;
using System.Threading.Tasks;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A class to grasp a part with an eeffector.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Grasp")]
    [System.Obsolete("Consider using XdeAsbRobotGripperMove instead.")]
    public class XdeAsbRobotGrasp : XdeAsbStep
    {
        /// <summary>
        /// Chooses which branch of UpdateAsync runs: Close shuts the gripper and then attaches the
        /// part, Open opens it and then detaches the part.
        /// </summary>
        public enum GripperAction { Open, Close };

        /// <summary>
        /// Part welded to the effector on Close and unwelded on Open; if it or the effector is
        /// null, the step still completes without touching any part.
        /// </summary>
        public XdeAsbPart objectToGrasp;
        /// <summary>
        /// The Open branch detaches the part only when the part's parent body is this effector's
        /// transform.
        /// </summary>
        public XdeRigidBody effector;
        /// <summary>
        /// When null, the step issues no gripper commands and attaches or detaches the part on its
        /// first poll.
        /// </summary>
        public XdeAsbRobotGripper gripper;
        public GripperAction gripperAction;

        /// <summary>
        /// Gripper state read just before this step sent its open or close command; UndoAsync uses
        /// it to pick the reverse command. It is not updated when the gripper was already in the
        /// target state, so it can hold a value from an earlier run or its default.
        /// </summary>
        private XdeAsbRobotGripperBase.GripperState initialGripperState;

        /// <summary>
        /// Keeps at most one UpdateAsync in flight; FixedUpdate starts one when this is null and
        /// clears it once it has finished.
        /// </summary>
        private Task updateTask;

        /// <summary>
        /// Update the client.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // No new poll starts once the step is completed or updates are forbidden.
            if (UpdateForbidden || isCompleted)
            {
                return;
            }
            
            if(updateTask == null)
            {
                // Starts a poll and returns. A finished task is cleared on one tick and the next
                // poll starts on the tick after, so polls run at most every second fixed step.
                updateTask = UpdateAsync();
                return;
            }
            if (updateTask.IsCompleted)
            {
                updateTask = null;
            }
        }

        async private Task UpdateAsync()
        {
            // Only the primary client changes the gripper or the part, and only while the
            // simulation is active and the step is active and not completed; on other clients the
            // poll returns at once.
            if (clientConfig != null && clientConfig.isPrimary
                    && simulationState == SIMULATION_STATE.ACTIVE && isActive && !isCompleted)
            {
                if (gripperAction == GripperAction.Close)
                {
                    if (gripper != null)
                    {
                        // Moving, and any state not named in either test below, also falls through
                        // without action, so the step keeps polling.
                        XdeAsbRobotGripperBase.GripperState gripperState = gripper.GetGripperState();
                        // Closing is commanded only from Positioned, Opening or Opened. While the gripper
                        // is Closing, nothing happens and the step waits for Closed or Blocked.
                        if (gripperState == XdeAsbRobotGripperBase.GripperState.Positioned || gripperState == XdeAsbRobotGripperBase.GripperState.Opening
                            || gripperState == XdeAsbRobotGripperBase.GripperState.Opened)
                        {
                            // close the gripper
                            initialGripperState = gripperState; // save gripper state
                            gripper.CloseGripper();
                        }
                        else if (gripperState == XdeAsbRobotGripperBase.GripperState.Closed || gripperState == XdeAsbRobotGripperBase.GripperState.Blocked)
                        {
                            if (objectToGrasp != null && effector != null)
                            {
                                // The scene lock is held from the state save through the weld
                                // changes and is released before Complete; the saved state is what
                                // UndoAsync restores.
                                await scene.AcquireLock();
                                await objectToGrasp.SaveCurrentStateAsync(this, true);
                                // A part that is already welded is rewelded onto the effector
                                // instead of being reparented and welded anew.
                                if (await objectToGrasp.IsWeldedAsync())
                                {
                                    await objectToGrasp.ReweldAsync(effector.transform);
                                }
                                else
                                {
                                    // grasp the object
                                    await objectToGrasp.SetParentBodyAsync(effector.transform);
                                    await objectToGrasp.WeldAsync();
                                }
                                await scene.ReleaseLock();
                            }

                            // Complete runs even when the part or the effector is missing, so a
                            // Closed or Blocked gripper always ends the step.
                            Complete();
                        }
                    }
                    else
                    {
                        // grasp the object
                        if (objectToGrasp != null && effector != null)
                        {
                            // With no gripper to wait for, the part is attached and the step
                            // completes within the first poll.
                            await scene.AcquireLock();
                            await objectToGrasp.SaveCurrentStateAsync(this, true);
                            if (await objectToGrasp.IsWeldedAsync())
                            {
                                await objectToGrasp.ReweldAsync(effector.transform);
                            }
                            else
                            {
                                await objectToGrasp.SetParentBodyAsync(effector.transform);
                                await objectToGrasp.WeldAsync();
                            }
                            await scene.ReleaseLock();
                        }
                        Complete();
                    }
                }
                else // gripperAction == GripperAction.Open
                {
                    if (gripper != null)
                    {
                        XdeAsbRobotGripperBase.GripperState gripperState = gripper.GetGripperState();
                        // Closing is also matched here, so an open command reverses a close that
                        // is still in progress.
                        if (gripperState == XdeAsbRobotGripperBase.GripperState.Closed || gripperState == XdeAsbRobotGripperBase.GripperState.Closing
                            || gripperState == XdeAsbRobotGripperBase.GripperState.Blocked)
                        {
                            // open the gripper
                            initialGripperState = gripperState; // save gripper state
                            gripper.OpenGripper();
                        }
                        else if (gripperState == XdeAsbRobotGripperBase.GripperState.Opening || gripperState == XdeAsbRobotGripperBase.GripperState.Positioned
                            || gripperState == XdeAsbRobotGripperBase.GripperState.Opened)
                        {
                            // release the object
                            if (effector != null && objectToGrasp != null && await objectToGrasp.IsWeldedAsync() && objectToGrasp.GetParentBody() == effector.transform)
                            {
                                // The weld and parent test above fails once the part has been
                                // detached, so later polls made while the gripper is still Opening
                                // skip this block.
                                await scene.AcquireLock();
                                await objectToGrasp.SaveCurrentStateAsync(this, true);
                                await objectToGrasp.UnweldAsync();
                                await objectToGrasp.SetParentBodyAsync(null);
                                await scene.ReleaseLock();
                            }

                            // wait the end of the opening
                            if (gripperState == XdeAsbRobotGripperBase.GripperState.Positioned || gripperState == XdeAsbRobotGripperBase.GripperState.Opened)
                            {
                                // While the gripper is still Opening, the part is already free,
                                // but the step stays incomplete and polls again.
                                Complete();
                            }
                        }
                    }
                    else
                    {
                        // release the object
                        if (effector != null && objectToGrasp != null && await objectToGrasp.IsWeldedAsync() && objectToGrasp.GetParentBody() == effector.transform)
                        {
                            // Without a gripper, the part is detached and the step completes on
                            // the first poll.
                            await scene.AcquireLock();
                            await objectToGrasp.SaveCurrentStateAsync(this, true);
                            await objectToGrasp.UnweldAsync();
                            await objectToGrasp.SetParentBodyAsync(null);
                            await scene.ReleaseLock();
                        }
                        Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the part state saved under this step, reverses the gripper command according to
        /// initialGripperState, and marks the step not completed. The gripper command is only
        /// issued and is not awaited.
        /// </summary>
        public override async Task UndoAsync()
        {
            if (objectToGrasp != null)
            {
                await objectToGrasp.RestoreStateAsync(this);
            }
            if (gripper != null)
            {
                // Positioned, Opening or Opened before the step leads to an open command; any other saved
                // state leads to a close command.
                if ( initialGripperState == XdeAsbRobotGripperBase.GripperState.Positioned
                    || initialGripperState == XdeAsbRobotGripperBase.GripperState.Opening
                    || initialGripperState == XdeAsbRobotGripperBase.GripperState.Opened)
                {
                    gripper.OpenGripper();
                }
                else
                {
                    gripper.CloseGripper();
                }
            }

            Uncomplete();
        }
    }

    /// <summary>
    /// Gripper with one PD controller per joint. State changes come from Update, which compares
    /// monitored positions and velocities with the targets written by the command methods.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper")]
    public class XdeAsbRobotGripper : XdeAsbRobotGripperBase
    {
        /// <summary>
        /// Per-joint settings: close and open targets, indexed postures, the controller that
        /// receives targets, and the monitor that is read back. Units follow the joint: meters for
        /// linear joints, degrees for hinge joints.
        /// </summary>
        [System.Serializable]
        public class JointControl
        {
            [System.Serializable]
            public struct Posture
            {
                public float position;  // the position to reach (in meter or degree)
                /// <summary>
                /// SetAtPosture uses only the magnitude of this value and sets the sign from the
                /// direction of travel.
                /// </summary>
                public float speed; // the speed to apply (in meter per second  or degree per second)
            }
            public float targetPositionToClose; // to manage gripper opening
            public float targetSpeedToClose;
            public float targetPositionToOpen; // to manage gripper opening
            public float targetSpeedToOpen;
            /// <summary>
            /// Indexed by postureId, with the same index used on every joint; a joint whose array
            /// is too short is skipped by SetAtPosture and by the isSet check.
            /// </summary>
            public Posture[] targetPostures; // to manage gripper moving
            public XdeUnitJointPDController controller;
            /// <summary>
            /// Joints without a monitor are left out of every reached or stopped test and are
            /// skipped by BlockGripper and SetAtPosture.
            /// </summary>
            public XdeUnitJointMonitor monitor;
        };
        /// <summary>
        /// A null config is treated as non-primary: commands still change the state but write no
        /// targets.
        /// </summary>
        [Inject] protected ClientConfig clientConfig = null;
        [Tooltip("Linear tolerance to consider the target reached (in meter)")]
        public float linearTolerance = 1.0e-3f;
        [Tooltip("Angular tolerance to consider the target reached (in degree)")]
        public float angularTolerance = 0.5f;
        /// <summary>
        /// Velocity tolerances set isStopped in Update; a gripper that stops without reaching any
        /// target is treated as blocked.
        /// </summary>
        [Tooltip("Linear velocity tolerance to consider the gripper blocked (in meter per second)")]
        public float linearVelocityTolerance = 1.0e-3f;
        [Tooltip("Angular velocity tolerance to consider the gripper blocked (in meter per second)")]
        public float angularVelocityTolerance = 1.0e-2f;
        public JointControl[] jointControllers;
        public XdeGraspManipulator graspManipulator;

        /// <summary>
        /// Copied from the scene in Start and kept current by its event; Update does nothing unless
        /// the value is ACTIVE.
        /// </summary>
        protected SIMULATION_STATE simulationState = SIMULATION_STATE.INACTIVE;

        /// <summary>
        /// 0 means the timer is not running. Update stores Time.time on the first stopped frame and
        /// declares Blocked once more than 0.01 s have passed.
        /// </summary>
        protected float startBlocked = 0; // record the time when the fingers reaches a stationnary configuration

        // Start is called before the first frame update
        protected virtual void Start() 
        {
            // Only the first XdeScene found is followed; without one the state stays INACTIVE and
            // Update never runs its checks.
            XdeScene scene = GameObject.FindObjectOfType<XdeScene>();
            if (scene)
            {
                scene.SimulationStateChangedEvent += new XdeScene.SimulationStateChangedHandler(OnSimulationStateChanged);
                simulationState = scene.SimulationState;
            }
        }

        /// <summary>
        /// On activation, the gripper infers Closed or Opened from where its joints already stand;
        /// if neither matches, the previous state is kept.
        /// </summary>
        protected virtual void OnSimulationStateChanged(SIMULATION_STATE simulation_state)
        {
            simulationState = simulation_state;
            if (simulationState == SIMULATION_STATE.ACTIVE)
            {
                bool isClosed = true;
                bool isOpened = true;
                for (int i = 0; i < jointControllers.Length; ++i)
                {
                    if (jointControllers[i] != null && jointControllers[i].monitor != null)
                    {
                        float tol = linearTolerance;
                        // The cast yields null for joints that are not hinges, and Unity's
                        // object-to-bool conversion then makes the test false.
                        if (jointControllers[i].controller.targetJoint as XdeHingeJoint)
                        {
                            tol = angularTolerance;
                        }

                        if (Mathf.Abs((float)(jointControllers[i].monitor.currentPosition - jointControllers[i].targetPositionToClose)) > tol)
                        {
                            isClosed = false;
                        }
                        if (Mathf.Abs((float)(jointControllers[i].monitor.currentPosition - jointControllers[i].targetPositionToOpen)) > tol)
                        {
                            isOpened = false;
                        }
                    }
                }

                // If both flags hold, for example when no joint has a monitor, Opened wins because
                // it is assigned last.
                if (isClosed)
                {
                    state = GripperState.Closed; 
                }
                if (isOpened)
                {
                    state = GripperState.Opened;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (simulationState == SIMULATION_STATE.ACTIVE)
            {
                // Only Closing, Opening, Blocked and Moving are evaluated; any other state stays
                // until a command changes it.
                if (
                        (state == GripperState.Closing)
                        || (state == GripperState.Opening)
                        || (state == GripperState.Blocked)
                        || (state == GripperState.Moving)
                        )
                {
                    // All four flags start true and each joint can only clear them, so with no
                    // monitored joints every test passes.
                    bool isClosed = true;
                    bool isOpened = true;
                    bool isStopped = true;
                    bool isSet = true;
                    for (int i = 0; i < jointControllers.Length; ++i)
                    {
                        if (jointControllers[i] != null && jointControllers[i].monitor != null)
                        {
                            float tol = linearTolerance;
                            float tolv = linearVelocityTolerance;
                            if (jointControllers[i].controller.targetJoint as XdeHingeJoint)
                            {
                                tol = angularTolerance;
                                tolv = angularVelocityTolerance;
                            }
                            
                            if (Mathf.Abs((float)(jointControllers[i].monitor.currentPosition - jointControllers[i].targetPositionToClose)) > tol)
                            {
                                isClosed = false;
                            }
                            if (Mathf.Abs((float)(jointControllers[i].monitor.currentPosition - jointControllers[i].targetPositionToOpen)) > tol)
                            {
                                isOpened = false;
                            }
                            // isSet is checked only for joints whose posture list contains
                            // currentPostureId; with -1 it stays true.
                            if (currentPostureId >= 0 && currentPostureId < jointControllers[i].targetPostures.Length)
                            {
                                if (Mathf.Abs((float)(jointControllers[i].monitor.currentPosition - jointControllers[i].targetPostures[currentPostureId].position)) > tol)
                                {
                                    isSet = false;
                                }
                            }
                            if (Mathf.Abs((float)(jointControllers[i].monitor.currentVelocity)) > tolv)
                            {
                                isStopped = false;
                            }
                        }
                    }
                    // Reaching the close target zeroes any non-zero desired velocity, but Closed
                    // is declared only once every joint is also below the velocity tolerance.
                    // Until then, this branch repeats each frame.
                    if (isClosed && state == GripperState.Closing)
                    {
                        // clamp gripper      
                        for (int i = 0; i < jointControllers.Length; ++i)
                        {
                            if (jointControllers[i] != null && jointControllers[i].controller != null)
                            {
                                if (jointControllers[i].controller.desiredVelocity != 0)
                                {
                                    jointControllers[i].controller.WriteDesiredVelocity(0);
                                }
                            }
                        }
                        if (isStopped)
                        {
                            state = GripperState.Closed;
                        }
                        startBlocked = 0;
                    }
                    else if (isOpened && state == GripperState.Opening)
                    {
                        // stop moving      
                        for (int i = 0; i < jointControllers.Length; ++i)
                        {
                            if (jointControllers[i] != null && jointControllers[i].controller != null)
                            {
                                if (jointControllers[i].controller.desiredVelocity != 0)
                                {
                                    jointControllers[i].controller.WriteDesiredVelocity(0);
                                }
                            }
                        }
                        startBlocked = 0;
                        if (isStopped)
                        {
                            state = GripperState.Opened;
                        }
                    }
                    else if (isSet && state == GripperState.Moving)
                    {
                        // stop moving     
                        for (int i = 0; i < jointControllers.Length; ++i)
                        {
                            if (jointControllers[i] != null && jointControllers[i].controller != null)
                            {
                                if (jointControllers[i].controller.desiredVelocity != 0)
                                {
                                    jointControllers[i].controller.WriteDesiredVelocity(0);
                                }
                            }
                        }
                        startBlocked = 0;
                        if (isStopped)
                        {
                            state = GripperState.Positioned;
                        }
                    }
                    else
                    {
                        // No target was reached: a stopped gripper that is still Closing, Opening
                        // or Moving is taken to be held by a part, when gripping.
                        if (isStopped)
                        {
                            if (state == GripperState.Closing || state == GripperState.Opening || state == GripperState.Moving)
                            {
                                // Example: the first stopped frame at Time.time 5.00 sets
                                // startBlocked; a later frame at 5.02 gives 0.02 > 0.01, so the
                                // state becomes Blocked and, on the primary, the closest target is
                                // attached.
                                if (grippingAction == GrippingAction.Grip )
                                {
                                    // start blocking timer
                                    if (startBlocked == 0)
                                    {
                                        startBlocked = Time.time;
                                    }
                                    else if (Time.time - startBlocked > 0.01)
                                    {
                                        // the gripper is blocked, grab the part
                                        state = GripperState.Blocked;
                                        if (graspManipulator != null && clientConfig != null && clientConfig.isPrimary)
                                        {
                                            graspManipulator.AttachClosestTargetAtMinimalDistance();
                                        }
                                    }
                                }
                                // Returns without resetting the timer so it keeps running. When
                                // grippingAction is not Grip, the state stays unchanged while the
                                // gripper is stopped.
                                return;
                            }
                        }
                        // Moving again, or being already Blocked, clears the timer, so a later
                        // stop starts a fresh 0.01 s window.
                        startBlocked = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Open the gripper.
        /// </summary>
        override public void OpenGripper()
        {
            // State and posture id change on every client, but only the primary writes joint
            // targets and detaches parts.
            state = GripperState.Opening;
            currentPostureId = -1;
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            for (int i = 0; i < jointControllers.Length; ++i)
            {
                if (jointControllers[i] != null && jointControllers[i].controller != null)
                {
                    jointControllers[i].controller.Write(jointControllers[i].targetPositionToOpen, jointControllers[i].targetSpeedToOpen);
                }
            }

            // Release is async void, so this method returns before any detach finishes.
            Release();
        }

        /// <summary>
        /// Close the grapper.
        /// </summary>
        override public void CloseGripper()
        {
            state = GripperState.Closing;
            currentPostureId = -1;
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            for (int i = 0; i < jointControllers.Length; ++i)
            {
                if (jointControllers[i] != null && jointControllers[i].controller != null)
                {
                    jointControllers[i].controller.Write(jointControllers[i].targetPositionToClose, jointControllers[i].targetSpeedToClose);
                }
            }

            Release();
        }

        /// <summary>
        /// Holds each monitored joint at its current position with zero speed. It does not call
        /// Release, so an attached part stays attached.
        /// </summary>
        public void BlockGripper()
        {
            state = GripperState.Blocked;
            currentPostureId = -1;
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            // Stop the fingers at the current position.
            for (int i = 0; i < jointControllers.Length; ++i)
            {
                if (jointControllers[i] != null 
                    && jointControllers[i].controller != null
                    && jointControllers[i].monitor != null)
                {
                    jointControllers[i].controller.Write(jointControllers[i].monitor.currentPosition, 0);
                }
            }
        }

        /// <summary>
        /// Move the gripper fingers at a given posture.
        /// </summary>
        /// <param name="postureId"></param>
        public override void SetAtPosture(int postureId)
        {
            // Non-primary clients only clear the posture id here; unlike open and close, their
            // state is not changed.
            currentPostureId = -1;
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            for (int i = 0; i < jointControllers.Length; ++i)
            {
                if (jointControllers[i] != null 
                    && jointControllers[i].controller != null 
                    && jointControllers[i].targetPostures != null
                    && 0 <= postureId && postureId < jointControllers[i].targetPostures.Length
                    && jointControllers[i].monitor != null
                    )
                {
                    // The state becomes Moving only if at least one joint has this posture;
                    // otherwise the state is unchanged and currentPostureId stays -1.
                    state = GripperState.Moving;
                    currentPostureId = postureId;
                    float speed = Mathf.Abs(jointControllers[i].targetPostures[postureId].speed);
                    // Example: current 30°, target 10° and speed 20 give 10 − 30 < 0, so the
                    // written speed is −20.
                    if (jointControllers[i].targetPostures[postureId].position - jointControllers[i].monitor.currentPosition < 0)
                    {
                        speed = -speed;
                    }
                    jointControllers[i].controller.Write(jointControllers[i].targetPostures[postureId].position, speed);
                }
            }

            Release();
        }

        public void UpdateGrabbleParts()
        {
            if (graspManipulator != null)
            {
                // The target list is rebuilt from scratch, and each grabbable part with a rigid
                // body is added once.
                XdeAsbPart[] parts = GameObject.FindObjectsOfType<XdeAsbPart>();
                graspManipulator.targetBodies.Clear();
                foreach (XdeAsbPart part in parts)
                {
                    if (part.RigidBody != null && part.Grabbable && !graspManipulator.targetBodies.Contains(part.RigidBody))
                    {
                        graspManipulator.targetBodies.Add(part.RigidBody);
                    }
                }
                // Targets are pushed to the manipulator only while the simulation is active; a
                // null sceneManager skips this step.
                if(sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    graspManipulator.UpdateTargets();
                }
            }
        }

        /// <summary>
        /// async void: callers cannot await it or see its failures. It detaches only on the primary
        /// and only when the base's grippingAction is Release.
        /// </summary>
        public async void Release()
        {
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            if (graspManipulator != null && grippingAction == GrippingAction.Release)
            {
                await graspManipulator.DetachAsync();
            }
        }

        /// <summary>
        /// Filled by Zenject and used only by UpdateGrabbleParts.
        /// </summary>
        [Inject]
        XsmSceneManager sceneManager = null;


    }
}
