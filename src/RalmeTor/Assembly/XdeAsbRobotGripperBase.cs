/*
 * Base class for gripper components. It holds the gripper state, the pending gripping action and
 * the last requested posture id, which subclasses drive. The open, close and posture requests that
 * take a GrippingAction store that action first and then call the parameterless version that
 * subclasses implement or override. The state is only read here, so subclasses are the ones that
 * set it.
 */
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Assembly
{
    [AddComponentMenu("XDE/Assembly/Robot/Xde Asb Robot Gripper Base")]
    public abstract class XdeAsbRobotGripperBase : MonoBehaviour
    {
        protected GripperState state;
        protected GrippingAction grippingAction;

        /// <summary>
        /// -1 means no posture has been requested yet.
        /// </summary>
        protected int currentPostureId = -1;


        /// <summary>
        /// Open and Close take values 0 and 1, so Position n has the integer value n + 2. Callers
        /// subtract 2 to get the posture id.
        /// </summary>
        public enum GripperPosture : int {
            Open = 0,
            Close,
            Position0,
            Position1,
            Position2,
            Position3,
            Position4,
            Position5,
            Position6,
            Position7,
            Position8,
            Position9
        };

        public enum GripperState : int {
            Opened = 0,
            Closed,
            Opening,
            Closing,
            Blocked,
            Moving,
            Positioned
        };

        public enum GrippingAction : int {
            Grip = 0,
            Release,
            None
        };

        public GripperState State {
            get {
                return state;
            }
        }

        public GrippingAction Action {
            get {
                return grippingAction;
            }
        }

        public virtual void OpenGripper(GrippingAction action = GrippingAction.None)
        {
            // The action is stored before the abstract call, so the subclass implementation can
            // read it through grippingAction.
            grippingAction = action;
            OpenGripper();
        }
        public abstract void OpenGripper();

        public virtual void CloseGripper(GrippingAction action = GrippingAction.None)
        {
            grippingAction = action;
            CloseGripper();
        }
        public abstract void CloseGripper();


        public virtual void SetAtPosture(int postureId)
        {
            currentPostureId = postureId;
        }

        /// <summary>
        /// A call with only an id resolves to the one-parameter overload above. This overload
        /// therefore runs only when an action is passed explicitly.
        /// </summary>
        public virtual void SetAtPosture(int postureId, GrippingAction action = GrippingAction.None)
        {
            grippingAction = action;
            SetAtPosture(postureId);
        }

        public int CurrentPostureId
        {
            get {
                return currentPostureId;
            }
        }

        public virtual GripperState GetGripperState()
        {
            return state;
        }

        public virtual GrippingAction GetGrippingAction()
        {
            return grippingAction;
        }
    }
}
