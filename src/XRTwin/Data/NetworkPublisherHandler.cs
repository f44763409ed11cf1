/*
 * Exposes the network-publisher settings of one entity's part for editing, linking three places
 * that hold them: feature behaviours stored on the Entity, publisher components found through the
 * part's Transform, and the static WebserviceManager, KinematicsManager and RigidBodyManager
 * helpers. Sensor and trigger topics and the trigger value are kept twice, on the behaviour and on
 * the component, so their setters write both and the Init methods copy behaviour values onto the
 * component. Collider settings go through the XdeColliderMonitor under the part or through the
 * collider publisher. The monitor's two target lists are chosen by a true or false flag, and each
 * completed add, clear or in-range remove raises the matching event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Studio;

namespace XRTwin.Data
{
    /// <summary>
    /// Members reach the part through m_transformHandler.Transform on every access rather than
    /// caching it, so a changed transform is picked up on the next read or write.
    /// </summary>
    public class NetworkPublisherHandler
    {
        private readonly Entity m_entity;
        private readonly ITransformHandler m_transformHandler;

        public ITransformHandler TransformHandler
        {
            get { return m_transformHandler; }
        }

        public NetworkPublisherHandler(Entity p_entity, ITransformHandler p_transformHandler)
        {
            m_entity = p_entity;
            m_transformHandler = p_transformHandler;
        }

        public string PublisherName
        {
            // The name is the ToString of the detected publisher type and is recomputed on every
            // read, so it changes as soon as the part's components do.
            get { return WebserviceController.GetPublisherType(m_transformHandler.Transform).ToString(); }
        }

        public WebserviceController.NetworkPublisher PublisherType
        {
            get { return WebserviceController.GetPublisherType(m_transformHandler.Transform); }
        }

        #region WsSensor fields

        /// <summary>
        /// The behaviour is looked up on every read, and the success flag of TryGetBehaviour is
        /// ignored, so callers get whatever the out parameter holds when the entity lacks
        /// WS_SENSOR.
        /// </summary>
        public WSSensorBehaviour WSSensorBehaviour
        {
            get
            {
                WSSensorBehaviour behaviour;
                m_entity.TryGetBehaviour(Feature.WS_SENSOR, out behaviour);
                return behaviour;
            }
        }

        /// <summary>
        /// Pushes the stored topic onto the raycast publisher component. It does nothing when the
        /// part has no valid XdeWSRaycastPublisher, so call it only after that component exists.
        /// </summary>
        public void InitWsSensor()
        {
            XdeWSRaycastPublisher sensor;
            if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out sensor))
            {
                return;
            }

            sensor.topicName = WSSensorBehaviour.Topic;
        }

        public string SensorPointer
        {
            get { return WSSensorBehaviour.Topic; }
            set
            {
                // The raw value is normalised through GetTopic before storing. Behaviour and
                // component are both updated only when the component exists, which keeps the two
                // copies equal; on an invalid part the value is dropped without notice.
                string pointerName = WebserviceController.GetTopic(value);
                XdeWSRaycastPublisher sensor;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out sensor))
                {
                    WSSensorBehaviour.Topic = pointerName;
                    sensor.topicName = pointerName;
                }
            }
        }

        /// <summary>
        /// Length, direction and the two colours are not kept on the behaviour; they are read from
        /// and written to the raycast publisher through WebserviceManager only.
        /// </summary>
        public float SensorLength
        {
            get { return WebserviceManager.GetPartWSRaycastPublisherRaycastLength(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSRaycastPublisherRaycastLength(m_transformHandler.Transform, value);  }
        }
        
        public Vector3 SensorDirection
        {
            get { return WebserviceManager.GetPartWSRaycastPublisherRaycastDirection(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSRaycastPublisherRaycastDirection(m_transformHandler.Transform, value); }
        }

        public Color SensorColor
        {
            get { return WebserviceManager.GetPartWSRaycastPublisherRaycastColor(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSRaycastPublisherRaycastColor(m_transformHandler.Transform, value); }
        }
        
        public Color SensorHitColor
        {
            get { return WebserviceManager.GetPartWSRaycastPublisherRaycastColorHit(m_transformHandler.Transform); }
            set { WebserviceManager.SetTargetWSRaycastPublisherRaycastColorHit(m_transformHandler.Transform, value); }
        }

        #endregion WsSensor fields

        #region WsTrigger fields

        /// <summary>
        /// Unlike WSSensorBehaviour, a failed lookup is logged, but the out value is still returned
        /// to the caller.
        /// </summary>
        private WSTriggerBehaviour TriggerBehaviour
        {
            get
            {
                WSTriggerBehaviour behaviour;
                if (!m_entity.TryGetBehaviour(Feature.WS_TRIGGER, out behaviour))
                {
                    Debug.Log("[" + GetType().Name + "] Could not resolve Trigger behaviour");
                }

                return behaviour;
            }
        }

        /// <summary>
        /// Copies both the topic and the trigger value from the behaviour to the unit joint
        /// publisher. The behaviour is read only after the component check passes, so a part
        /// without the publisher never reaches the lookup or its log.
        /// </summary>
        public void InitTrigger()
        {
            XdeWSUnitJointPublisher trigger;
            if (!WebserviceManager.IsPartValid(m_transformHandler.Transform, out trigger))
            {
                return;
            }

            WSTriggerBehaviour behaviour = TriggerBehaviour;
            trigger.topicName = behaviour.Topic;
            trigger.triggerValue = behaviour.TriggerValue;
        }

        public string TriggerPointer
        {
            get { return TriggerBehaviour.Topic; }
            set
            {
                // This follows the same two-copy update as SensorPointer, except that the
                // component is written before the behaviour.
                string pointerName = WebserviceController.GetTopic(value);
                XdeWSUnitJointPublisher trigger;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out trigger))
                {
                    trigger.topicName = pointerName;
                    TriggerBehaviour.Topic = pointerName;
                }
            }
        }
        
        public float TriggerValue
        {
            get { return TriggerBehaviour.TriggerValue; }
            set
            {
                // The value is stored as given; nothing here checks it against TriggerMinValue or
                // TriggerMaxValue.
                XdeWSUnitJointPublisher trigger;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out trigger))
                {
                    trigger.triggerValue = value;
                    TriggerBehaviour.TriggerValue = value;
                }
            }
        }
        
        /// <summary>
        /// Min and max are axis limits of the part's kinematics rather than publisher fields, so
        /// they are read and written through KinematicsManager.
        /// </summary>
        public float TriggerMinValue
        {
            get { return KinematicsManager.GetPartAxisMinValue(m_transformHandler.Transform); }
            set { KinematicsManager.SetTargetAxisMinValue(m_transformHandler.Transform, value); }
        }
        
        public float TriggerMaxValue
        {
            get { return KinematicsManager.GetPartAxisMaxValue(m_transformHandler.Transform); }
            set { KinematicsManager.SetTargetAxisMaxValue(m_transformHandler.Transform, value); }
        }

        #endregion WsTrigger fields

        #region WsCollider fields
        
        /// <summary>
        /// Raised after each add or clear, and after a remove whose index is in range, on the
        /// respective list.
        /// </summary>
        public event Action ColliderTargets1Changed;
        public event Action ColliderTargets2Changed;

        /// <summary>
        /// Searched with GetComponentInChildren on every access, so it can resolve to a monitor on
        /// a child object.
        /// </summary>
        private XdeColliderMonitor XdeCollider
        {
            get { return m_transformHandler.Transform.GetComponentInChildren<XdeColliderMonitor>(); }
        }

        public xde_types.core.collision_mode ColliderMode
        {
            get { return RigidBodyManager.GetMonitorMode(XdeCollider); }
            set { RigidBodyManager.SetMonitorMode(XdeCollider, value); }
        }
        
        public bool ColliderDisplay
        {
            get { return RigidBodyManager.GetDisplayAtStart(XdeCollider); }
            set { RigidBodyManager.EnableDisplayAtStart(XdeCollider, value); }
        }
        
        public string ColliderPointer
        {
            // The topic is read from the component through WebserviceManager. Unlike sensor and
            // trigger there is no behaviour copy, so the setter writes only the component.
            get { return WebserviceManager.GetPartWSColliderPublisherTopicName(m_transformHandler.Transform); }
            set
            {
                XdeWSColliderPublisher publisher;
                if (WebserviceManager.IsPartValid(m_transformHandler.Transform, out publisher))
                {
                    string p_topicName = WebserviceController.GetTopic(value);
                    publisher.topicName = p_topicName;
                }
            }
        }

        public Transform ColliderTarget1
        {
            get { return null; /* unimplemented */}
            // Assigning a Transform adds it as a target rather than replacing anything. The true
            // flag selects the first list, which ColliderTargets1 reads from the monitor's bodies.
            set
            {
                RigidBodyManager.AddBodyTarget(XdeCollider ,value, true);
                ColliderTargets1Changed?.Invoke();
            }
        }
        public List<string> ColliderTargets1
        {
            get
            {
                List<string> targetsList = new List<string>();
                // A missing monitor yields an empty list. Null bodies are skipped, so the result
                // can be shorter than bodies.
                List<XdeRigidBody> targets =
                    XdeCollider != null ? XdeCollider.bodies : new List<XdeRigidBody>();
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

        public string ColliderTarget1List
        {
            get
            {
                List<string> targets1 = ColliderTargets1;
                StringBuilder first = new StringBuilder();
                for (int i = 0; i < targets1.Count; i++)
                {
                    // Each name is followed by a newline, so names A and B give A\nB\n and an
                    // empty list gives an empty string.
                    first.Append(targets1[i]).Append("\n");
                }

                return first.ToString();
            }
        }

        public void ColliderClearTargets1()
        {
            RigidBodyManager.ClearTargets(XdeCollider, true);
            ColliderTargets1Changed?.Invoke();
        }

        /// <summary>
        /// p_targetId indexes the unfiltered bodies list, so it lines up with ColliderTargets1 only
        /// when no body is null. An id outside 0 to Count-1 returns without raising the event.
        /// </summary>
        public void ColliderRemoveTarget1(int p_targetId)
        {
            List<XdeRigidBody> targets =
                XdeCollider != null ? XdeCollider.bodies : new List<XdeRigidBody>();
            if (p_targetId < 0 || p_targetId >= targets.Count)
            {
                return;
            }

            RigidBodyManager.RemoveBodyTarget(XdeCollider, targets[p_targetId].transform, true);
            ColliderTargets1Changed?.Invoke();
        }
        
        public Transform ColliderTarget2
        {
            get { return null; /* unimplemented */}
            set
            {
                RigidBodyManager.AddBodyTarget(XdeCollider ,value, false);
                ColliderTargets2Changed?.Invoke();
            }
        }
        public List<string> ColliderTargets2
        {
            get
            {
                List<string> targetsList = new List<string>();
                // This second list comes from RigidBodyManager.GetOtherTargets instead of the
                // monitor's bodies field, and it is filtered for nulls the same way.
                List<XdeRigidBody> targets = RigidBodyManager.GetOtherTargets(XdeCollider);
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

        public string ColliderTarget2List
        {
            get
            {
                List<string> targets2 = ColliderTargets2;
                StringBuilder first = new StringBuilder();
                for (int i = 0; i < targets2.Count; i++)
                {
                    first.Append(targets2[i]).Append("\n");
                }

                return first.ToString();
            }
        }

        public void ColliderClearTargets2()
        {
            RigidBodyManager.ClearTargets(XdeCollider, false);
            ColliderTargets2Changed?.Invoke();
        }

        public void ColliderRemoveTarget2(int p_targetId)
        {
            // The index rules match ColliderRemoveTarget1, but are applied to GetOtherTargets; the
            // false flag removes from that second list.
            List<XdeRigidBody> targets = RigidBodyManager.GetOtherTargets(XdeCollider);
            if (p_targetId < 0 || p_targetId >= targets.Count)
            {
                return;
            }

            RigidBodyManager.RemoveBodyTarget(XdeCollider, targets[p_targetId].transform, false);
            ColliderTargets2Changed?.Invoke();
        }
        #endregion
    }
}
