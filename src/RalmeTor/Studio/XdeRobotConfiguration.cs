using System;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;

namespace RalmeTor.Studio
{
    /// <summary>
    /// MonoBehaviour storing the configuration of a (XDE) robot.
    /// </summary>
    public class XdeRobotConfiguration : MonoBehaviour
    {
        /// <summary>
        /// The rigid body targeted by this controller
        /// </summary>
        public XdeRigidBody target;
        /// <summary>
        /// The robot that carries the gripper; it must be set before connecting, disconnecting or
        /// checking a gripper.
        /// </summary>
        public XdeRobot gripperSupport;
            
        /// <summary>
        /// The name of the segment of gripperSupport the gripper connects to
        /// </summary>
        public string segmentName;
    
        /// <summary>
        /// Gains of the Virtuose setup, stored here as given and not used by the code in this
        /// class.
        /// </summary>
        [Header("Virtuose Param")]
        public double kt;
        public double kr;
        public double bt;
        public double br;
        
        private XdeScene scene;
        
        void Start()
        {
            // Found once at Start; the gripper methods called before Start run with a null scene.
            scene = FindObjectOfType<XdeScene>();
        }

        private XdeRobotController controller;

        /// <summary>
        /// Looked up lazily in the children and cached once found; while none is found the lookup
        /// repeats on every access.
        /// </summary>
        private XdeRobotController Controller
        {
            get
            {
                if (controller == null)
                {
                    controller = GetComponentInChildren<XdeRobotController>();
                }
                return controller;
            }
        }
        
        /// <summary>
        /// Fire-and-forget wrapper, for callers that cannot await; the result is dropped.
        /// </summary>
        public async void DisconnectGripper()
        {
            await DisconnectGripperAsync();
        }
        
        /// <summary>
        /// Disconnects the gripper.
        /// </summary>
        /// <returns>True in case of success, false in case of failure.</returns>
        public async Task<bool> DisconnectGripperAsync()
        {
            if (Controller == null)
            {
                Debug.LogError("Controller null");
                return false;
            }
            
            // The scene lock is held while the controller is stopped and the gripper removed, and
            // every exit path after this point releases it.
            await scene.AcquireLock();
            
            try
            {
                await Controller.StopControllerAsync();
                
                var gripper = Controller.Gripper;
                // A gripper that is disabled in the hierarchy is not disconnected, and this still
                // counts as success.
                if (XdeBehaviour.EnabledInHierarchy(gripper))
                {
                    if (!await gripperSupport.DisconnectAsync(gripper))
                    {
                        Debug.LogError("Could not disconnect the old gripper " + gripper.name);
                        await scene.ReleaseLock();
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the lock is released here and the method reports failure.
                await scene.ReleaseLock();
                Debug.LogError(e.Message);
                return false;
            }

            await scene.ReleaseLock();
            return true;
        }
        
        /// <summary>
        /// Gets whether the provided gripper can connect to this configuration.
        /// </summary>
        /// <param name="robot">The gripper to connect.</param>
        /// <returns>False if the connection is impossible.</returns>
        public bool IsGripperConnectable(XdeRobot robot)
        {
            if (robot == null)
            {
                LastError = "Cannot connect null gripper";
                return false;
            }
            
            // Determine the rigid body of the gripperSupport to connect
            XdeRigidBody supportBody = null;
            // The last body whose segment matches segmentName wins.
            foreach (var candidateBody in gripperSupport.robotBodies)
            {
                if (candidateBody.segment == segmentName)
                {
                    supportBody = candidateBody.body;
                }
            }
            if (supportBody == null)
            {
                LastError = "Invalid segment name in the robot configuration: " + segmentName;
                return false;
            }
            
            // What is its name ?
            string maleSlotName = null;
            // Both slot lists may be null, and that case is treated like an empty list.
            if (gripperSupport.semanticLayer.maleSlots != null)
            {
                foreach (var slot in gripperSupport.semanticLayer.maleSlots)
                {
                    if (slot.support == supportBody)
                    {
                        maleSlotName = slot.name;
                    }
                }
            }
            if (maleSlotName == null)
            {
                LastError = "No male slot is associated to rigidbody " + supportBody.name + " in robot " + gripperSupport.name;
                return false;
            }
            
            // Find a female slot of same name on the target robot
            if (robot.semanticLayer.femaleSlots != null)
            {
                foreach (var femaleSlot in robot.semanticLayer.femaleSlots)
                {
                    // Connection needs a female slot whose name equals the male slot of the chosen
                    // support body.
                    if (femaleSlot.name == maleSlotName)
                    {
                        return true;
                    }
                }
            }
            
            LastError = "No Female slot named '" + maleSlotName + "' in robot " + robot.name;
            return false;
        }
        
        /// <summary>
        /// Connects a new gripper to the robot.
        /// </summary>
        /// <param name="robot">The gripper to connect</param>
        /// <returns>True in case of success, false in case of failure.</returns>
        public async Task<bool> ConnectGripperAsync(XdeRobot robot)
        {
            // The controller
            if (Controller == null)
            {
                LastError = "Controller null";
                Debug.LogError(LastError);
                return false;
            }
            
            // The gripper is connected, handed to the controller and the controller restarted, all
            // in one lock hold; the lock is released on failure too.
            await scene.AcquireLock();
            
            try
            {
                if (!await gripperSupport.ConnectAsync(robot, segmentName))
                {
                    LastError = "Could not connect the new gripper " + robot.name;
                    Debug.LogError(LastError);
                    await scene.ReleaseLock();
                    return false;
                }
                await Controller.SetGripperAsync(robot);

                // Start the controller
                await Controller.StartControllerAsync();
            }
            catch (Exception)
            {
                await scene.ReleaseLock();
                throw;
            }
            
            await scene.ReleaseLock();

            return true;
        }

        /// <summary>
        /// Holds the message of the most recent failure; a later success does not clear it.
        /// </summary>
        public string LastError { get; private set; } = "";

        /// <summary>
        /// Scaling factors kept with the configuration and not read in this class.
        /// </summary>
        public double forceFactor = 1.0;
        public double speedFactor = 1.0;
    }
}
