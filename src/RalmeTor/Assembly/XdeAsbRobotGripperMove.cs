/*
 * Step that commands a gripper to open, close or go to a numbered posture when it activates. It
 * completes in FixedUpdate once the gripper reports a matching state. Before sending the command,
 * Activate records the gripper's state, and its posture id while Moving or Positioned. UndoAsync
 * uses that record to send the gripper back. Commands and completion checks run only on a primary
 * client while the simulation is ACTIVE.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper Move")]
    public class XdeAsbRobotGripperMove : XdeAsbStep
    {
        public XdeAsbRobotGripperBase gripper = default;
        public XdeAsbRobotGripperBase.GripperPosture gripperPosture;
        public XdeAsbRobotGripperBase.GrippingAction grippingAction = XdeAsbRobotGripperBase.GrippingAction.None;

        private XdeAsbRobotGripperBase.GripperState initialGripperState;
        private int initialGripperPositionId = -1;

        public override void Activate(bool delayed = false)
        {
           // The snapshot is taken only when a non-delayed activation hits an inactive,
           // uncompleted step, so a repeated Activate keeps the first record. base.Activate is
           // called afterwards, which is why isActive is still false during this check.
           if (!delayed && !isActive && !isCompleted && gripper != null) {
                initialGripperState = gripper.State;
                if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Moving ||
                    initialGripperState == XdeAsbRobotGripperBase.GripperState.Positioned) {
                    // In other states the saved posture id keeps its previous value, which is -1
                    // until a posture is first recorded.
                    initialGripperPositionId = gripper.CurrentPostureId;
                }
                if (clientConfig != null && clientConfig.isPrimary &&
                    simulationState == RalmeTor.Core.SIMULATION_STATE.ACTIVE) { 
                    if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Close) {
                        gripper.CloseGripper(grippingAction);
                    }
                    else if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Open) {
                        gripper.OpenGripper(grippingAction);
                    }
                    else {
                        // Converts the enum to a posture id. For example, Position3 has value 5,
                        // and 5 - 2 gives posture 3.
                        gripper.SetAtPosture((int)gripperPosture - 2, grippingAction);
                    }
                }   
            }
            base.Activate(delayed);
        }


        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (UpdateForbidden || isCompleted) { return; }
                        
            UpdateState();
        }

        private void UpdateState()
        {
            if (clientConfig != null && clientConfig.isPrimary &&
                    simulationState == RalmeTor.Core.SIMULATION_STATE.ACTIVE &&
                    isActive && !isCompleted && gripper != null) {
                var currentGripperState = gripper.State;
                // Blocked also completes open and close commands. A posture command completes only
                // on Positioned, so a posture move that ends Blocked stays active.
                if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Close) {
                    if (currentGripperState == XdeAsbRobotGripperBase.GripperState.Closed ||
                        currentGripperState == XdeAsbRobotGripperBase.GripperState.Blocked){
                        Complete();
                    }
                } else if (gripperPosture == XdeAsbRobotGripperBase.GripperPosture.Open) {
                    if (currentGripperState == XdeAsbRobotGripperBase.GripperState.Opened ||
                        currentGripperState == XdeAsbRobotGripperBase.GripperState.Blocked)
                    {
                        Complete();
                    }
                }
                else if (currentGripperState == XdeAsbRobotGripperBase.GripperState.Positioned)
                {
                    Complete();
                }
            }
        }

        /// <summary>
        /// Transitional states are undone to their end point: Opening reopens, Closing recloses,
        /// and Moving returns to the saved posture. A Blocked start sends no command. The
        /// parameterless calls leave the gripper's stored action unchanged.
        /// </summary>
        public override async Task UndoAsync()
        {
            if (gripper != null) {
                if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Opened ||
                    initialGripperState == XdeAsbRobotGripperBase.GripperState.Opening) {
                    gripper.OpenGripper();
                }
                else if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Closed ||
                    initialGripperState == XdeAsbRobotGripperBase.GripperState.Closing) {
                    gripper.CloseGripper();
                }
                else if (initialGripperState == XdeAsbRobotGripperBase.GripperState.Positioned ||
                    initialGripperState == XdeAsbRobotGripperBase.GripperState.Moving) {
                    gripper.SetAtPosture(initialGripperPositionId);
                }
            }
            await base.UndoAsync();
        }
    }
}
