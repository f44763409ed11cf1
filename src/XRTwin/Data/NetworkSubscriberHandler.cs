/*
 * Exposes the network-subscriber settings of one entity's part for the controller, gripper,
 * conveyor, set-position, assembly and set-color subscribers, plus the detected subscriber type.
 * Controller topics and scales, gripper topic and tolerance, and the set-color topic are kept
 * twice, on an Entity behaviour and on a component under the part's Transform. Their setters
 * update both copies, and the Init methods copy behaviour values onto the component. Other
 * settings are read and written only through WebserviceManager or RigidBodyManager. Gripper and
 * assembly target lists are edited by add, clear and index-based remove, and each completed change
 * raises its event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Studio;
using XRTwin.Utilities;

namespace XRTwin.Data
{
    /// <summary>
    /// Apart from the two unit fields, no subscriber setting is cached here; everything else is
    /// fetched from the entity or the part on each access.
    /// </summary>
    public class NetworkSubscriberHandler
    {
        private Entity m_entity;
        private readonly ITransformHandler m_transformHandler;
        
        public event Action GripperTargetsChanged;
        public event Action AssemblyTargetsChanged;

        /// <summary>
        /// The units are held only in this handler; no member here passes them to the controller or
        /// uses them in a conversion.
        /// </summary>
        private UnitType m_controllerPositionUnit;
        private UnitType m_controllerVelocityUnit;

        public ITransformHandler TransformHandler
        {
            get { return m_transformHandler; }
        }

        public NetworkSubscriberHandler(Entity p_entity, ITransformHandler p_transformHandler)
        {
            m_entity = p_entity;
            m_transformHandler = p_transformHandler;
        }
        
        #region WsController fields

        /// <summary>
        /// The behaviour is read on every access, and the success flag of TryGetBehaviour is
        /// ignored.
        /// </summary>
        public WSControllerBehaviour WSControllerBehaviour
        {
            get
            {
                WSControllerBehaviour behaviour;
                m_entity.TryGetBehaviour(Feature.WS_CONTROLLER, out behaviour);
                return behaviour;
            }
        }

        /// <summary>
        /// Copies both topics and both scales from the behaviour onto the joint controller, which
        /// is how stored settings reach the component. It returns early without touching the
        /// behaviour when the part has no XdeWSToUnitJointController.
        /// </summary>
        public void InitWsController()
        {
            XdeWSToUnitJointController controller;
            if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out controller))
            {
                return;
            }

            WSControllerBehaviour behaviour = WSControllerBehaviour;
            controller.velocityPointer = behaviour.velocityTopic;
            controller.velocityScale = behaviour.velocityScale;
            controller.positionPointer = behaviour.positionTopic;
            controller.positionScale = behaviour.positionScale;
        }

        public string ControllerPositionPointer
        {
            get { return WSControllerBehaviour.positionTopic; }
            set
            {
                // The topic is normalised with GetTopic and then written to the behaviour and to
                // the controller component fetched again from its GameObject. On an invalid part
                // nothing is stored.
                string pointerName = WebserviceController.GetTopic(value);
                XdeWSToUnitJointController controller;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out controller))
                {
                    WSControllerBehaviour.positionTopic = pointerName;
                    controller.gameObject.GetComponent<XdeWSToUnitJointController>().positionPointer = pointerName;
                }
            }
        }

        /// <summary>
        /// The scale is stored as given. The early return leaves the behaviour unchanged when the
        /// component is missing, so behaviour and component stay equal.
        /// </summary>
        public float ControllerPositionScale
        {
            get { return WSControllerBehaviour.positionScale; }
            set
            {
                XdeWSToUnitJointController controller;
                if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out controller))
                {
                    return;
                }

                WSControllerBehaviour.positionScale = value;
                controller.positionScale = value;
            }
        }

        public UnitType ControllerPositionUnit
        {
            get { return m_controllerPositionUnit; }
            set { m_controllerPositionUnit = value; }
        }

        public string ControllerVelocityPointer
        {
            get { return WSControllerBehaviour.velocityTopic; }
            set
            {
                // This uses the same pattern as the position pointer, with the guard written as an
                // early return.
                string pointerName = WebserviceController.GetTopic(value);
                XdeWSToUnitJointController controller;
                if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out controller))
                {
                    return;
                }

                WSControllerBehaviour.velocityTopic = pointerName;
                controller.velocityPointer = pointerName;
            }
        }

        public float ControllerVelocityScale
        {
            get { return WSControllerBehaviour.velocityScale; }
            set
            {
                XdeWSToUnitJointController controller;
                if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out controller))
                {
                    return;
                }

                WSControllerBehaviour.velocityScale = value;
                controller.velocityScale = value;
            }
        }

        public UnitType ControllerVelocityUnit
        {
            get { return m_controllerVelocityUnit; }
            set { m_controllerVelocityUnit = value; }
        }
        
        /// <summary>
        /// Offset, the nearest-value flag and amplitude have no behaviour copy; WebserviceManager
        /// keeps them on the component, and the getters narrow its result with a float cast.
        /// </summary>
        public float ControllerPositionOffset
        {
            get { return (float)WebserviceManager.GetPartWSControllerPositionOffset(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSControllerPositionOffset(m_transformHandler.Transform, value); }
        }
        
        public float ControllerVelocityOffset
        {
            get { return (float)WebserviceManager.GetPartWSControllerVelocityOffset(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSControllerVelocityOffset(m_transformHandler.Transform, value); }
        }
        
        public bool ControllerPositionUseNearestValue
        {
            get { return WebserviceManager.GetPartWSControllerUseNearestPosition(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSControllerUseNearestPosition(m_transformHandler.Transform, value); }
        }
        
        public float ControllerPositionAmplitude
        {
            get { return (float)WebserviceManager.GetPartWSControllerPositionAmplitude(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSControllerPositionAmplitude(m_transformHandler.Transform, value); }
        }

        #endregion WsController fields

        #region WsGripper fields

        /// <summary>
        /// Logs and returns null when the entity lacks WS_GRIPPER. InitGripper and the gripper
        /// pointer and tolerance members dereference the result directly, so they need that feature
        /// present.
        /// </summary>
        private WSGripperBehaviour GripperBehaviour
        {
            get
            {
                WSGripperBehaviour behaviour;
                if (!m_entity.TryGetBehaviour(Feature.WS_GRIPPER, out behaviour))
                {
                    Debug.Log("[" + GetType().Name + "] Could not resolve Gripper behaviour");
                    return null;
                }

                return behaviour;
            }
        }

        /// <summary>
        /// The component check runs before the behaviour lookup, so a part without
        /// XdeWSToGraspManipulator never triggers the missing-behaviour log.
        /// </summary>
        public void InitGripper()
        {
            XdeWSToGraspManipulator grasper;
            if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out grasper))
            {
                return;
            }

            WSGripperBehaviour behaviour = GripperBehaviour;
            grasper.gripperPointer = behaviour.Topic;
            grasper.gripperTolerance = behaviour.Tolerance;
        }

        public string GripperPointer
        {
            get { return GripperBehaviour.Topic; }
            set
            {
                string pointerName = WebserviceController.GetTopic(value);
                XdeWSToGraspManipulator grasper;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out grasper))
                {
                    grasper.gripperPointer = pointerName;
                    GripperBehaviour.Topic = pointerName;
                }
            }
        }

        /// <summary>
        /// Scale and offset skip the behaviour and go straight to the grasp manipulator through
        /// WebserviceManager.
        /// </summary>
        public float GripperScale
        {
            get { return (float)WebserviceManager.GetPartWSGripperScale(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSGripperScale(m_transformHandler.Transform, value); }
        }

        public float GripperOffset
        {
            get { return (float)WebserviceManager.GetPartWSGripperOffset(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSGripperOffset(m_transformHandler.Transform, value); }
        }

        /// <summary>
        /// Tolerance is written to the component and then to the behaviour, and only when the part
        /// is valid, so an invalid part keeps its old value in both places.
        /// </summary>
        public float GripperTolerance
        {
            get { return GripperBehaviour.Tolerance; }
            set
            {
                XdeWSToGraspManipulator grasper;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out grasper))
                {
                    grasper.gripperTolerance = value;
                    GripperBehaviour.Tolerance = value;

                }
            }
        }

        public Transform GripperTarget
        {
            get { return null; /* unimplemented */}
            // Assigning adds the Transform to the gripper's part list instead of replacing it;
            // GripperTargetsChanged fires after the manager call.
            set
            {
                WebserviceManager.AddTargetWSGripperPart(m_transformHandler.Transform, value);
                GripperTargetsChanged?.Invoke();
            }
        }

        public List<string> GripperTargets
        {
            get
            {
                List<string> targetsList = new List<string>();
                // Only names of non-null bodies are collected, in manager order, so the result can
                // be shorter than the list that GripperRemoveTarget indexes.
                List<XdeRigidBody> targets =
                    WebserviceManager.GetPartWSGripperParts(m_transformHandler.Transform);
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i] != null)
                    {
                        targetsList.Add(targets[i].name);
                    }
                }

                return targetsList;
            }
        }

        public string GripperTargetList
        {
            get
            {
                List<string> targets = GripperTargets;
                StringBuilder first = new StringBuilder();
                for (int i = 0; i < targets.Count; i++)
                {
                    // A newline follows each name, so two targets A and B give A\nB\n.
                    first.Append(targets[i]).Append("\n");
                }

                return first.ToString();
            }
        }

        public void GripperClearTargets()
        {
            WebserviceManager.ClearTargetWSGripperParts(m_transformHandler.Transform);
            GripperTargetsChanged?.Invoke();
        }

        /// <summary>
        /// The index is checked against the unfiltered part list. Ids outside 0 to Count-1,
        /// including negatives, return without firing the event.
        /// </summary>
        public void GripperRemoveTarget(int p_targetId)
        {
            List<XdeRigidBody> targets = WebserviceManager.GetPartWSGripperParts(m_transformHandler.Transform);
            if (p_targetId < 0 || p_targetId >= targets.Count)
            {
                return;
            }

            WebserviceManager.RemoveTargetWSGripperPart(m_transformHandler.Transform, targets[p_targetId].transform);
            GripperTargetsChanged?.Invoke();
        }

        #endregion WsGripper fields

        #region WsConveyorController fields

        /// <summary>
        /// Conveyor velocity and direction belong to the rigid body's sliding settings in
        /// RigidBodyManager, while pointer, scale and offset belong to the web-service sliding
        /// controller.
        /// </summary>
        public float ConveyorVelocity
        {
            get { return RigidBodyManager.GetSlidingVelocity(m_transformHandler.Transform); }
            set { RigidBodyManager.SetSlidingVelocity(m_transformHandler.Transform, value); }
        }

        public Vector3 ConveyorDirection
        {
            get { return RigidBodyManager.GetSlidingDirection(m_transformHandler.Transform); }
            set { RigidBodyManager.SetSlidingDirection(m_transformHandler.Transform, value); }
        }

        public string ConveyorPointer
        {
            get { return WebserviceManager.GetPartWSSlidingControllerVelocityPointer(m_transformHandler.Transform); }
            set
            {
                XdeWSToRigidBodySlidingVelocity conveyor;
                // GetTopic is applied only once the sliding-velocity component is found; otherwise
                // the value is discarded.
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out conveyor))
                {
                    string pointerName = WebserviceController.GetTopic(value);
                    conveyor.velocityPointer = pointerName;
                }
            }
        }

        public float ConveyorScale
        {
            get { return (float)WebserviceManager.GetPartWSSlidingControllerVelocityScale(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSSlidingControllerVelocityScale(m_transformHandler.Transform, value); }
        }

        public float ConveyorOffset
        {
            get { return (float)WebserviceManager.GetPartWSSlidingControllerVelocityOffset(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSSlidingControllerVelocityOffset(m_transformHandler.Transform, value); }
        }

        #endregion WsConveyorController fields

        #region WsSetPosition fields

        public string SetPositionPointer
        {
            get { return WebserviceManager.GetPartWSSPPointer(m_transformHandler.Transform); }
            set
            {
                XdeWSToSetPosition setPosition;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out setPosition))
                {
                    string pointerName = WebserviceController.GetTopic(value);
                    setPosition.posPointer = pointerName;
                }
            }
        }

        public float SetPositionScale
        {
            get { return (float)WebserviceManager.GetPartWSSPScale(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSSPScale(m_transformHandler.Transform, value); }
        }

        public float SetPositionOffset
        {
            get { return (float)WebserviceManager.GetPartWSSPOffset(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSSPOffset(m_transformHandler.Transform, value); }
        }

        /// <summary>
        /// Slots 0 and 1 are fixed views onto indices 0 and 1 of the part's position list.
        /// </summary>
        public Transform SetPositionTarget0
        {
            get { return SetPositionTarget(0); }
            set { SetPositionTarget(0, value); }
        }

        public Transform SetPositionTarget1
        {
            get { return SetPositionTarget(1); }
            set { SetPositionTarget(1, value); }
        }

        /// <summary>
        /// Returns null for an index outside the list, for example slot 1 when only one position is
        /// stored.
        /// </summary>
        private Transform SetPositionTarget(int p_targetId)
        {
            List<Transform> positions = WebserviceManager.GetPartWSSPPositions(m_transformHandler.Transform);
            if (p_targetId < 0 || positions.Count <= p_targetId)
            {
                return null;
            }

            return positions[p_targetId];
        }

        private void SetPositionTarget(int p_targetId, Transform p_target)
        {
            // Pad the list with null entries up to the requested index
            List<Transform> positions = WebserviceManager.GetPartWSSPPositions(m_transformHandler.Transform);
            // This is the number of nulls needed so that the index exists. With an empty list and
            // index 1, count is 1 + 1 - 0 = 2, giving [null, null] before the assignment. When the
            // list is already long enough, count is zero or negative and the loop is skipped.
            int count = p_targetId + 1 - positions.Count;
            for (int i = 0; i < count; i++)
            {
                positions.Add(null);
            }
            // Assign directly to the list
            positions[p_targetId] = p_target;
        }

        #endregion WsSetPosition fields

        #region WsAssembly fields

        /// <summary>
        /// Assembly has no behaviour copy, so the normalised pointer is written only to the
        /// weldable-joint component, and only when it is present.
        /// </summary>
        public string AssemblyPointer
        {
            get { return WebserviceManager.GetPartWSAssemblyPointer(m_transformHandler.Transform); }
            set
            {
                XdeWSToWeldableJoint assembler;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out assembler))
                {
                    string pointerName = WebserviceController.GetTopic(value);
                    assembler.partPointer = pointerName;
                }
            }
        }

        public float AssemblyScale
        {
            get { return (float)WebserviceManager.GetPartWSAssemblyScale(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSAssemblyScale(m_transformHandler.Transform, value); }
        }

        public float AssemblyOffset
        {
            get { return (float)WebserviceManager.GetPartWSAssemblyOffset(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSAssemblyOffset(m_transformHandler.Transform, value); }
        }

        public float AssemblyTolerance
        {
            get { return WebserviceManager.GetPartWSAssemblyTolerance(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSAssemblyTolerance(m_transformHandler.Transform, value); }
        }

        public Transform AssemblyTarget
        {
            get { return null; /* unimplemented */}
            set
            {
                // Assigning adds the Transform to the assembly part list; AssemblyTargetsChanged
                // fires after the manager call.
                WebserviceManager.AddTargetWSAssemblyPart(m_transformHandler.Transform, value);
                AssemblyTargetsChanged?.Invoke();
            }
        }

        public List<string> AssemblyTargets
        {
            get
            {
                List<string> targetsList = new List<string>();
                // Null bodies are skipped, so positions in this name list can differ from the
                // indices AssemblyRemoveTarget uses.
                List<XdeRigidBody> targets = WebserviceManager.GetPartWSAssemblyParts(m_transformHandler.Transform);
                for (int i = 0; i < targets.Count; i++)
                {
                    if (targets[i] != null)
                    {
                        targetsList.Add(targets[i].name);
                    }
                }

                return targetsList;
            }
        }

        public string AssemblyTargetList
        {
            get
            {
                List<string> targets = AssemblyTargets;
                StringBuilder first = new StringBuilder();
                for (int i = 0; i < targets.Count; i++)
                {
                    // A newline follows each name, so an empty list yields an empty string.
                    first.Append(targets[i]).Append("\n");
                }

                return first.ToString();
            }
        }

        public void AssemblyClearTargets()
        {
            WebserviceManager.ClearTargetWSAssemblyParts(m_transformHandler.Transform);
            AssemblyTargetsChanged?.Invoke();
        }

        public void AssemblyRemoveTarget(int p_targetId)
        {
            // The index is checked against the unfiltered assembly part list; an out-of-range id
            // returns before the event.
            List<XdeRigidBody> targets = WebserviceManager.GetPartWSAssemblyParts(m_transformHandler.Transform);
            if (p_targetId < 0 || p_targetId >= targets.Count)
            {
                return;
            }

            WebserviceManager.RemoveTargetWSAssemblyPart(m_transformHandler.Transform,
                targets[p_targetId].transform);
            AssemblyTargetsChanged?.Invoke();
        }

        #endregion WsAssembly fields

        #region WsSetColor fields

        /// <summary>
        /// Logs and returns null when WS_SETCOLOR is missing. InitSetColor and ColorPointer
        /// dereference the result, so they need that feature present.
        /// </summary>
        private WSSetColorBehaviour SetColorBehaviour
        {
            get
            {
                WSSetColorBehaviour behaviour;
                if (!m_entity.TryGetBehaviour(Feature.WS_SETCOLOR, out behaviour))
                {
                    Debug.Log("[" + GetType().Name + "] Could not resolve SetColor behaviour");
                    return null;
                }

                return behaviour;
            }
        }

        /// <summary>
        /// Only the topic is copied to the component. Colours are not kept on the behaviour and are
        /// read from the component through ColorValue.
        /// </summary>
        public void InitSetColor()
        {
            XdeWSToSetColor setColor;
            if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out setColor))
            {
                return;
            }

            WSSetColorBehaviour behaviour = SetColorBehaviour;
            setColor.intPointer = behaviour.Topic;
        }

        public string ColorPointer
        {
            get { return SetColorBehaviour.Topic; }
            set
            {
                string pointerName = WebserviceController.GetTopic(value);
                XdeWSToSetColor setColor;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out setColor))
                {
                    setColor.intPointer = pointerName;
                    SetColorBehaviour.Topic = pointerName;
                }
            }
        }

        /// <summary>
        /// Slot 0 holds the colour for a false value and slot 1 the colour for true. The setter
        /// writes by index through WebserviceManager, while the getter goes through ColorValue's
        /// bounds check.
        /// </summary>
        public Color FalseColorValue
        {
            get { return ColorValue(0); }
            set { WebserviceManager.SetTargetWSSetColorColor(m_transformHandler.Transform, 0, value); }
        }

        public Color TrueColorValue
        {
            get { return ColorValue(1); }
            set { WebserviceManager.SetTargetWSSetColorColor(m_transformHandler.Transform, 1, value); }
        }

        /// <summary>
        /// Out-of-range indices fall back to white. With a one-entry list, TrueColorValue (index 1)
        /// reads white while FalseColorValue reads the stored colour.
        /// </summary>
        private Color ColorValue(int p_colorId)
        {
            List<Color> colors = WebserviceManager.GetPartWSSetColorColors(m_transformHandler.Transform);
            if (p_colorId < 0 || colors.Count <= p_colorId)
            {
                return Color.white;
            }

            return colors[p_colorId];
        }

        #endregion WsSetColor fields
        
        /// <summary>
        /// The subscriber type is recomputed from the Transform on each read and converted with the
        /// enum's ToString.
        /// </summary>
        public string SubscriberName
        {
            get { return WebserviceController.GetSubscriberType(m_transformHandler.Transform).ToString(); }
        }

        public WebserviceController.NetworkSubscriber SubscriberType
        {
            get { return WebserviceController.GetSubscriberType(m_transformHandler.Transform); }
        }
    }
}
