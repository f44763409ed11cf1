/*
 * Describes a robot as a list of rigid bodies with segment names, plus male and female slots used
 * to attach other robots, and exposes joint data and operations on it. Joint-derived arrays such
 * as degrees of freedom, limits and initial positions are built by walking robotBodies in order
 * and reading the unit joint on each body, so their entries follow that order. Calls that need the
 * simulation go through the injected UCRobot when both it and its client component exist.
 * Otherwise a connection is handled in the scene: a RuntimeConnection is recorded and the child
 * robot's transforms are moved so its female slot lands on the male slot. Editor resolution builds
 * a separate UCRobot and reports the bodies, joints, colliders and connected child robots this
 * robot depends on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using xde.client;
using xde.client.robots;
using xde.unity;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    [AddComponentMenu("XDE/Robots/Xde Robot")]
    public class XdeRobot : XdeSuperBehaviour, IXdeEditorBehaviour
    {
        /// <summary>
        /// Serialized entry tying one rigid body to a segment name; that segment string is what the
        /// weld and simulated connect calls pass to the component to identify the body.
        /// </summary>
        [Serializable]
        public class XdeRobotBody
        {
            public XdeRigidBody body;

            [Tooltip("Specify the segment name")]
            public string segment;

            /// <summary>
            /// FormerlySerializedAs lets data serialized under the other field name load into this
            /// one; in this class the flag is only written, as false, by BuildFromHierarchy.
            /// </summary>
            [Tooltip("The body will not be taken into account into the robot")]
            [HideInInspector]
            [FormerlySerializedAs("trimed")]
            public bool trimmed = false;

            [Tooltip("Prevent the segment from moving in the cartesian space.")]
            [HideInInspector]
            public bool frozen = false;

#pragma warning disable 0414
            [Tooltip("Obsolete, please indicate the welded status directly on the unit joint")]
            [Obsolete("This flag should no longer be used. The welded info should be stored on the unit joint.")]
            public bool weldedJoint = false;         
#pragma warning restore 0414         
            
            /// <summary>
            /// Obsolete. Please use initialPosition of each unit joint !
            /// </summary>
            [HideInInspector]
            public double[] initialPosition = new double[0];
           
        }

        /// <summary>
        /// A named attachment point: support is the body carrying it and position is its pose
        /// relative to that body; a male and a female slot are paired by having equal names.
        /// </summary>
        [Serializable]
        public class Slot
        {
            /// <summary>
            /// The slot name
            /// </summary>
            public string name;

            /// <summary>
            /// The support
            /// </summary>
            public XdeRigidBody support;

            /// <summary>
            /// The position of the slot wrt the support
            /// </summary>
            public Displacement position;
        }

        /// <summary>
        /// Records that a child robot is attached through the named connector; the connector name
        /// is the key used to find, replace and re-move the connection.
        /// </summary>
        [Serializable]
        public class RuntimeConnection
        {
            /// <summary>
            /// The child robot
            /// </summary>
            public XdeRobot childRobot;

            /// <summary>
            /// The name of the female male connection
            /// </summary>
            public string connectorName;
        }

        /// <summary>
        /// The arrays start empty rather than null, so the slot and connection lookups can iterate
        /// them without a null check.
        /// </summary>
        [Serializable]
        public class SemanticLayer
        {
            /// <summary>
            /// List of female slots.
            /// </summary>
            public Slot[] femaleSlots = new Slot[0];

            /// <summary>
            /// List of male slots
            /// </summary>
            public Slot[] maleSlots = new Slot[0];

            /// <summary>
            /// List of runtime connections
            /// </summary>
            public RuntimeConnection[] runtimeConnections = new RuntimeConnection[0];
        }

        /// <summary>
        /// Filled by Zenject; it backs UnityComponent and Component, and HasComponent treats the
        /// robot as simulated only when it and its client component are both present.
        /// </summary>
        [Inject]
        private UCRobot m_component;

        /// <summary>
        /// This is the root of the robot.
        /// </summary>
        public XdeRigidBody root;

        /// <summary>
        /// List of bodies that are part of the robot.
        /// </summary>
        public XdeRobotBody[] robotBodies;
      
        public SemanticLayer semanticLayer = new SemanticLayer();

        // UNITY COMPONENT

        private UCRobot m_component_for_resolve = null;

        /// <summary>
        /// Zenject calls [Inject] methods after field injection, so m_component is already set
        /// here; a robot disabled in the hierarchy is not registered with it.
        /// </summary>
        [Inject]
        void Register()
        {
            if(XdeBehaviour.EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
            }            
        }

        public override IUnityComponent UnityComponent => m_component;

        /// <summary>
        /// Can be null while the component has no client robot, which is why HasComponent checks it
        /// as well as UnityComponent.
        /// </summary>
        public xde.client.robots.Robot Component => m_component.ClientComponent;

        /// <summary>
        /// Counts reducible hinge and prismatic joints on the listed bodies. Entries with no body,
        /// no unit joint, a joint that cannot be reduced or another joint type add nothing, and a
        /// null robotBodies gives 0. For example a hinge, a body without a joint and a prismatic
        /// give 2.
        /// </summary>
        public int NumDofs
        {
            get
            {
                int count = 0;
                for (int i = 0; robotBodies != null && i < robotBodies.Length; i++) {
                    if (robotBodies[i].body!=null) {
                        XdeUnitJoint joint = robotBodies[i].body.GetComponent<XdeUnitJoint>();
                        if (joint == null || !joint.CanBeReduced)
                            continue;
                        if (joint as XdeHingeJoint != null)
                            ++count;
                        else if (joint as XdePrismaticJoint != null)
                            ++count;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Obtain a map from segment index to joint index. Only prismatic and revolute joints are taken into account.
        /// Segments without joints are ignored.
        /// For a given pair (i,j), j is the slot index filled by a segment for which the index is i. 
        /// Slot 0 corresponds to the root of the robot.
        /// </summary>
        /// <returns></returns>
        public async Task<KeyValuePair<int, int>[]> GetSegmentJointsOrderAsync()
        {
            // Only the component can answer; callers get an empty array rather than null
            // otherwise, so they must handle length 0.
            if (HasComponent)
            {
                return await m_component.GetSegmentJointsOrder();
            }
            return new KeyValuePair<int, int>[0]; // There cannot be joints in non-simulated robots.
        }

        /// <summary>
        /// Gets the current positions of the joints of the robot.
        /// </summary>
        public async Task<double[]> GetJointPositionsAsync()
        {
            if (HasComponent)
            {
                return await m_component.GetJointPositions();
            }
            return new double[0]; // There cannot be joints in non-simulated robots.
        }
        
        /// <summary>
        /// Set the positions of the joints of the robot.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public async Task SetJointPositionsAsync(double[] position)
        {
            // Without a component the call completes doing nothing, and the values are not kept
            // for later.
            if (HasComponent)
            {
                await m_component.SetJointPositionsAsync(position);
            }
        }

        /// <summary>
        /// Lower limits of reducible hinge and prismatic joints in robotBodies order, the same
        /// joints NumDofs counts. It expects robotBodies and every body in it to be set.
        /// </summary>
        public double[] JointMinValues
        {
            get
            {
                var ret = new List<double>();
                for(int i = 0; i < robotBodies.Length; ++i) {
                    XdeUnitJoint joint = robotBodies[i].body.GetComponent<XdeUnitJoint>();
                    if (joint != null && joint.CanBeReduced) {
                        if (joint as XdeHingeJoint != null)
                            ret.Add((joint as XdeHingeJoint).minValue);
                        else if (joint as XdePrismaticJoint != null)
                            ret.Add((joint as XdePrismaticJoint).minValue);
                    }
                }
                return ret.ToArray();
            }
        }

        /// <summary>
        /// Same walk as JointMinValues reading upper limits, so index k of both arrays refers to
        /// the same joint.
        /// </summary>
        public double[] JointMaxValues
        {
            get
            {
                var ret = new List<double>();
                for(int i = 0; i < robotBodies.Length; ++i) {
                    XdeUnitJoint joint = robotBodies[i].body.GetComponent<XdeUnitJoint>();
                    if (joint != null && joint.CanBeReduced) {
                        if (joint as XdeHingeJoint != null)
                            ret.Add((joint as XdeHingeJoint).maxValue);
                        else if (joint as XdePrismaticJoint != null)
                            ret.Add((joint as XdePrismaticJoint).maxValue);
                    }
                }
                return ret.ToArray();
            }
        }
        
        /// <summary>
        /// Takes every reducible joint that is not helical, not only hinges and prismatics, so its
        /// length can differ from NumDofs when other reducible joint types are listed. A joint
        /// without XdeUnitJointAdditionalParameters contributes 0: two hinges with only the first
        /// set to 2.0 give [2.0, 0].
        /// </summary>
        public double[] JointMaxVelocities
        {
            get
            {
                var ret = new List<double>();
                for(int i = 0; i < robotBodies.Length; ++i) {
                    var body = robotBodies[i].body;
                    XdeUnitJoint joint = body.GetComponent<XdeUnitJoint>();
                    if (joint != null && joint.CanBeReduced && joint as XdeHelicalJoint == null) {
                        var pars = body.GetComponent<XdeUnitJointAdditionalParameters>();
                        ret.Add(pars != null ? pars.maxVelocity : 0);
                    }
                }
                return ret.ToArray();
            }
        }
        
        /// <summary>
        /// Built by the same walk as JointMaxVelocities, reading maxTorque, so the two arrays have
        /// equal length and order.
        /// </summary>
        public double[] JointMaxTorques
        {
            get
            {
                var ret = new List<double>();
                for(int i = 0; i < robotBodies.Length; ++i) {
                    var body = robotBodies[i].body;
                    XdeUnitJoint joint = body.GetComponent<XdeUnitJoint>();
                    if (joint != null && joint.CanBeReduced && joint as XdeHelicalJoint == null) {
                        var pars = body.GetComponent<XdeUnitJointAdditionalParameters>();
                        ret.Add(pars != null ? pars.maxTorque : 0);
                    }
                }
                return ret.ToArray();
            }
        }
        
        /// <summary>
        /// Parameters of the connection (slot for connection is deduced from connection name on the receiving robot).
        /// </summary>
        /// <param name="rob"></param>
        /// <param name="connectionName"></param>
        public async Task<bool> ConnectAsync(XdeRobot rob, string connectionName)
        {
            // This robot holds the male slot and rob the female one, both found under the same
            // connection name. Without a component the connection is done in the scene by
            // recording it and moving transforms; with one, the component is asked to connect.
            if (!HasComponent) {
                // Find the male slot
                if (!FindMaleSlot(this, connectionName, out var support, out var offset)) {
                    // Male slots was not found, check if the name was a segment name
                    var seg_name = connectionName;
                    // The fallback overwrites connectionName with the name of the male slot on
                    // that segment, so the female lookup and the recorded connection use the slot
                    // name, not the segment name.
                    if (!FindMaleSlotFromSegmentName(this, seg_name, out support, out offset, out connectionName)) {
                        Debug.LogError($"[{name}] Segment '{seg_name}' is not a male connection point", this);
                        return false;
                    }
                }
                // Find the female slot
                if (!FindFemaleSlot(rob, connectionName, out var target, out var target_off)) {
                    Debug.LogError($"[{rob.name}] Segment '{connectionName}' is not a female connection point", rob);
                    return false;
                }
                // Record the runtime connection
                RuntimeConnection rc;
                // Connections are keyed by connector name: no entry appends one, an entry for
                // another robot is replaced at the same index, and an entry for the same robot is
                // reused as rc unchanged.
                int rid = FindRuntimeConnection(this, connectionName, out rc);
                if (rid == -1) {
                    // Arrays have fixed length, so a one-larger copy is built; e.g. 2 entries
                    // become 3 with the new connection at index 2.
                    var rcs = new RuntimeConnection[semanticLayer.runtimeConnections.Length + 1];
                    semanticLayer.runtimeConnections.CopyTo(rcs, 0);
                    rc = new RuntimeConnection {
                        childRobot = rob,
                        connectorName = connectionName,
                    };
                    rcs[semanticLayer.runtimeConnections.Length] = rc;
                    semanticLayer.runtimeConnections = rcs;
                }
                else if (semanticLayer.runtimeConnections[rid].childRobot != rob) {
                    // Builds a same-length copy with index rid swapped for the new connection and
                    // every other entry kept at its position.
                    var rcs = new RuntimeConnection[semanticLayer.runtimeConnections.Length];
                    for (int i = 0; i < rid; ++i) {
                        rcs[i] = semanticLayer.runtimeConnections[i];
                    }
                    rc = new RuntimeConnection {
                        childRobot = rob,
                        connectorName = connectionName,
                    };
                    rcs[rid] = rc;
                    for (int i = rid + 1; i < semanticLayer.runtimeConnections.Length; ++i) {
                        rcs[i] = semanticLayer.runtimeConnections[i];
                    }
                    semanticLayer.runtimeConnections = rcs;
                }
                // Move the target segment
                MoveConnector(support, offset, target, target_off, rc);
                // The private MoveConnector only returns false when a component exists, which this
                // branch has ruled out, so success is reported.
                return true;
            }
            else {
                if (FindMaleSlot(this, connectionName, out var support, out var offset)) {
                    // ok (male slot as specified)
                }
                else {
                    string seg_name = connectionName;
                    if (FindMaleSlotFromSegmentName(this, seg_name, out support, out offset, out connectionName)) {
                        // ok (segment name passed as the male slot name, which is deprecated)
                    }
                    else {
                        Debug.LogError($"[{name}] Segment '{seg_name}' is not a male connection point", this);
                        return false;
                    }
                }
                if (!FindFemaleSlot(rob, connectionName, out var target, out var target_offset)) {
                    Debug.LogError($"[{rob.name}] Segment '{connectionName}' is not a female connection point", rob);
                    return false;
                }
                // Placing the female support at support * offset * target_offset.inverse puts its
                // slot, at a further target_offset, exactly on support * offset, the male slot
                // frame.
                var female_offset = offset * target_offset.inverse;
                string slotSegment = null;
                // With no break, the last body whose rigid body is the slot support supplies the
                // segment name; if none matches, null is passed on.
                foreach (var xrb in robotBodies) {
                    if (xrb.body == support) {
                        slotSegment = xrb.segment;
                    }
                }
                return await m_component.Connect(rob, slotSegment, female_offset);
            }
        }

        /// <summary>
        /// Disconnects from the given robot
        /// </summary>
        /// <param name="rob"></param>
        /// <returns></returns>
        public async Task<bool> DisconnectAsync(XdeRobot rob)
        {
            // Without a component only the recorded runtime connection is removed; the child
            // robot's transforms stay where they are.
            if (HasComponent) {
                return await m_component.Disconnect(rob);
            }
            return RemoveRuntimeConnection(rob);
        }

        /// <summary>
        /// Freezes the joint attached to the body or unfreezes it. If rb is null the call fails silently.<br/>
        /// A suitable rigid body can be obtained calling <code>robot.robotBodies[0].body</code>
        /// </summary>
        /// <param name="rb">The (base) rigid body pertaining to a joint.</param>
        /// <param name="welded">True to freeze, false to unfreeze.</param>
        /// <seealso cref="WeldAsync(XdeRigidBody,bool)"/>
        public async void Weld(XdeRigidBody rb, bool welded)
        {
            // Being async void, callers cannot await it, and an exception from WeldAsync is raised
            // on the synchronization context instead of reaching the caller.
            await WeldAsync(rb, welded);
        }
        /// <summary>
        /// Freezes the joint attached to the body or unfreezes it. If rb is null the call fails silently.<br/>
        /// A suitable rigid body can be obtained calling <code>robot.robotBodies[0].body</code>
        /// </summary>
        /// <param name="rb">The (base) rigid body pertaining to a joint.</param>
        /// <param name="welded">True to freeze, false to unfreeze.</param>
        /// <seealso cref="WeldAsync(XdeRigidBody,bool)"/>
        public async Task WeldAsync(XdeRigidBody rb, bool welded)
        {
            // Matches by reference against robotBodies and stops at the first match; a body not
            // listed leaves bod null, which the overload below ignores.
            XdeRobotBody bod = null;
            foreach (var xrb in robotBodies) {
                if (xrb.body == rb) {
                    bod = xrb;
                    break;
                }
            }

            await WeldAsync(bod, welded);
        }

        /// <summary>
        /// Freezes the joint attached to the body or unfreezes it. If rb is null the call fails silently.<br/>
        /// </summary>
        /// <param name="xrb">Description of the segment.</param>
        /// <param name="welded">True to freeze, false to unfreeze.</param>
        /// <seealso cref="WeldAsync(XdeRobot.XdeRobotBody,bool)"/>
        public async void Weld(XdeRobotBody xrb, bool welded)
        {
            // Fire-and-forget wrapper with the same await behaviour as the other Weld overload.
            await WeldAsync(xrb, welded);
        }

        /// <summary>
        /// Freezes the joint attached to the body or unfreezes it. If rb is null the call fails silently.<br/>
        /// </summary>
        /// <param name="xrb">Description of the segment.</param>
        /// <param name="welded">True to freeze, false to unfreeze.</param>
        /// <seealso cref="WeldAsync(XdeRobot.XdeRobotBody,bool)"/>
        public async Task WeldAsync(XdeRobotBody xrb, bool welded)
        {
            if (xrb == null) return;

            // Welding needs the simulation; without a component nothing happens and the frozen
            // field is not changed either.
            if (HasComponent) {
                await m_component.Weld(xrb.segment, welded);
            }
        }

        public double[] InitialPosition
        {
            get
            {
                // Sized from NumDofs and filled with the same filter and order, so the filled
                // entries match the array length; bodies [hinge at 0.5, body without joint,
                // prismatic at 0.1] give [0.5, 0.1].
                double[] result = new double[NumDofs];
                int j = 0;
                if (robotBodies != null) {
                    foreach (var body in robotBodies) {
                        XdeUnitJoint joint = body.body.GetComponent<XdeUnitJoint>();
                        if (joint == null || !joint.CanBeReduced) {
                            continue;
                        }
                        if (joint as XdeHingeJoint != null) {
                            result[j] = (joint as XdeHingeJoint).initialAngle;
                            ++j;
                        }
                        else if (joint as XdePrismaticJoint != null) {
                            result[j] = (joint as XdePrismaticJoint).initialPosition;
                            ++j;
                        }
                    }
                }
                return result;
            }
            // Clears the legacy per-body initialPosition on every body, including those without a
            // joint, then assigns value entries in order to reducible hinges as initialAngle and
            // prismatics as initialPosition; value needs at least NumDofs entries.
            set
            {
                int j = 0;
                if (robotBodies != null) {
                    foreach (var body in robotBodies) {
                        body.initialPosition = null;
                        XdeUnitJoint joint = body.body.GetComponent<XdeUnitJoint>();
                        if (joint == null || !joint.CanBeReduced) {
                            continue;
                        }
                        if (joint as XdeHingeJoint != null) {
                            (joint as XdeHingeJoint).initialAngle = value[j++];
                        }
                        else if (joint as XdePrismaticJoint != null) {
                            (joint as XdePrismaticJoint).initialPosition = value[j++];
                        }
                    }
                }
            }
        }

        public void BuildFromHierarchy()
        {
            // Refused only while playing with an active XdeScene simulation; in play mode without
            // an active scene the rebuild still runs.
            if (Application.isPlaying ) {
                var scene = FindObjectOfType<XdeScene>();
                if (scene != null && scene.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    Debug.LogError($"[{name}] This operation can only be done in editor mode", this);
                    return;                    
                }
                
            }
            
            // GetComponentsInChildren also returns a rigid body on this object itself, and each
            // segment takes the GameObject name, so duplicate object names give duplicate segment
            // names.
            var bodies = GetComponentsInChildren<XdeRigidBody>();
            var robotBodies = new List<XdeRobot.XdeRobotBody>();
            foreach(var body in bodies) {
                var robotBody = new XdeRobotBody();
                robotBody.body = body;
                robotBody.segment = body.name;
                robotBody.trimmed = false;
                robotBody.frozen = false;                
                robotBodies.Add(robotBody);
            }
            // Replaces the whole array, so trimmed and frozen settings of earlier entries are
            // reset to false.
            this.robotBodies = robotBodies.ToArray();
        }

        /// <summary>
        /// Utility method to extract the joint initial positions from the robot body.
        /// To be called once
        /// </summary>
        public void SyncJointInitialPositions()
        {
            // Moves values from the legacy per-body array onto the unit joints: only one-element
            // arrays are copied, and every non-empty array is then set to null, so a second call
            // finds nothing to do.
            bool internalWarning = false;
            if (robotBodies == null) return;

            foreach (var body in robotBodies) {
                if (body.initialPosition != null && body.initialPosition.Length > 0) {
                    var joint = body.body.GetComponent<XdeUnitJoint>();
                    if (body.initialPosition.Length == 1)
                    {
                        // The warning is raised for any one-element array, even when the body has
                        // no reducible joint and nothing gets copied.
                        internalWarning = true;
                        if (joint == null || !joint.CanBeReduced) continue;

                        if (joint as XdeHingeJoint != null)
                        {
                            (joint as XdeHingeJoint).initialAngle = body.initialPosition[0];
                        }
                        else if (joint as XdePrismaticJoint != null)
                        {
                            (joint as XdePrismaticJoint).initialPosition = body.initialPosition[0];
                        }
                    }
                    body.initialPosition = null;
                }
            }

            if (internalWarning)
            {
                Debug.LogWarning(
                    $"[{name}] Storing the initialPosition in the XdeRobot is deprecated, please now use InitialPosition or the value stored in the unit joint directly",
                    this);
            }
        }

        /// <summary>
        /// Moves the female connection representing the runtime connection. Must be called with the physics is not active (i.e. with no component attached).
        /// </summary>
        /// <param name="connectorName">Name of the connector.</param>
        /// <returns>True on success, false otherwise.</returns>
        public bool MoveConnector(string connectorName)
        {
            // Re-applies a recorded connection: the connector name finds the runtime connection,
            // whose name and child robot then locate the male slot here and the female slot on the
            // child.
            if (HasComponent) {
                Debug.LogError($"[{name}] MoveConnector should be called when the physic is inactive", this);
                return false;
            }

            // Find the runtime connection
            if(FindRuntimeConnection(this, connectorName, out var rc) == -1) {
                return false;
            }

            // Find the male slot
            if (!FindMaleSlot(this, rc.connectorName, out var support, out var offset)) {
                Debug.LogError($"[{name}] No male slot named {rc.connectorName} in this robot", this);
                return false;
            }
            // Find the female slot
            if (!FindFemaleSlot(rc.childRobot, rc.connectorName, out var target, out var target_off)) {
                Debug.LogError($"[{name}] No female slot named {rc.connectorName} in robot {rc.childRobot}", this);
                return false;
            }

            return MoveConnector(support, offset, target, target_off, rc);
        }

        /// <summary>
        /// Moves a submechanism
        /// </summary>
        /// <param name="target"></param>
        /// <param name="maleOffset"></param>
        /// <param name="femaleSupport"></param>
        /// <param name="femaleOffset"></param>
        /// <param name="rc"></param>
        /// <returns></returns>
        private bool MoveConnector(XdeRigidBody target, Displacementd maleOffset, XdeRigidBody femaleSupport, Displacementd femaleOffset, RuntimeConnection rc)
        {
            // Moves the whole child robot rigidly by making the female support transform the
            // temporary parent of the child robot and all its rigid bodies, placing that
            // transform, then restoring every original parent.
            if (HasComponent) return false;

            // Disconnects
            var parents = new Dictionary<Transform, Transform>();
            // The female support is detached first so it can serve as root without being carried
            // by its former parent, and its old parent is saved for the restore.
            Transform root = femaleSupport.transform;
            parents[root] = root.parent;
            root.parent = null;
            // Each child rigid body's parent is saved before it is reparented under root, so the
            // dictionary holds the original hierarchy for the restore loops.
            foreach(var b in rc.childRobot.GetComponentsInChildren<XdeRigidBody>()) {
                if (b.transform != root) {
                    parents[b.transform] = b.transform.parent;
                    b.transform.parent = root;
                }
            }
            // parent the xde object containing the robot for this connection
            parents[rc.childRobot.transform] = rc.childRobot.transform.parent;
            rc.childRobot.transform.parent = root;

            // Move to the joint position
            var d = Displacementd.FromTransformWorld(target.transform) * maleOffset * femaleOffset.inverse;
            // The world pose set on root is target * maleOffset * femaleOffset.inverse, so root *
            // femaleOffset equals target * maleOffset and the female slot frame meets the male
            // slot frame; everything parented to root moves with it.
            d.ToTransformWorld(root);

            // Reparent
            foreach (var bp in parents) {
                // All saved transforms are detached before any is restored, so no transform gets
                // its original parent back while temporary links still place that parent beneath
                // it.
                bp.Key.parent = null;
            }
            foreach (var bp in parents) {
                bp.Key.parent = bp.Value;
            }
            return true;
        }

        /// <summary>
        /// Both the Unity-side and client-side components must exist; this test picks between
        /// simulated calls and scene-only edits throughout the class.
        /// </summary>
        private bool HasComponent { get => UnityComponent != null && Component != null; }

        /// <summary>
        /// The loop does not break, so the last entry for rob is the one removed; other entries for
        /// rob stay. Returns false for a null rob or when rob has no entry.
        /// </summary>
        private bool RemoveRuntimeConnection(XdeRobot rob)
        {
            if (rob == null) { return false; }
            int idx = -1;
            for(int i = 0; i < semanticLayer.runtimeConnections.Length; ++i) {
                if(semanticLayer.runtimeConnections[i].childRobot == rob) {
                    idx = i;
                }
            }
            if (idx != -1) {
                // Entries before idx keep their index and later ones shift down by one; e.g.
                // removing index 1 from [a, b, c] gives [a, c].
                var rcs = new RuntimeConnection[semanticLayer.runtimeConnections.Length - 1];
                for (int i = 0; i < idx; ++i) {
                    rcs[i] = semanticLayer.runtimeConnections[i];
                }
                for (int i = idx + 1; i < semanticLayer.runtimeConnections.Length; ++i) {
                    rcs[i - 1] = semanticLayer.runtimeConnections[i];
                }
                semanticLayer.runtimeConnections = rcs;
            }
            return idx != -1;
        }

        /// <summary>
        /// Returns the first male slot whose name equals slotName, with its serialized position
        /// converted by Displacementd.CastAndNormalize; on failure support is null and offset is
        /// identity.
        /// </summary>
        private static bool FindMaleSlot(XdeRobot robot, string slotName, out XdeRigidBody support, out Displacementd offset)
        {
            support = null;
            offset = Displacementd.identity;
            if (robot != null) {
                foreach (var s in robot.semanticLayer.maleSlots) {
                    if (s.name == slotName) {
                        support = s.support;
                        offset = Displacementd.CastAndNormalize(s.position);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deprecated lookup: the last body whose segment matches gives the support, then the first
        /// male slot on that support supplies the slot name and offset, with a warning logged. A
        /// segment carrying no male slot fails.
        /// </summary>
        private static bool FindMaleSlotFromSegmentName(XdeRobot robot, string segmentName, out XdeRigidBody support, out Displacementd offset, out string connectionName)
        {
            support = null;
            offset = Displacementd.identity;
            connectionName = null;
            if (robot != null) {
                foreach(var body in robot.robotBodies) {
                    if(body.segment == segmentName) {
                        support = body.body;
                    }
                }

                if(support != null) {
                    foreach(var slot in robot.semanticLayer.maleSlots) {
                        if(slot.support == support) {
                            connectionName = slot.name;
                            offset = Displacementd.CastAndNormalize(slot.position);
                            Debug.LogWarning($"[{robot.name}] ConnectAsync method now takes a slot name rather than the segment name.As '{segmentName}' is not a valid male slot name (but is a segment name), we used instead the associated slot {connectionName}.Please use the correct parameter in the future", robot);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rules as FindMaleSlot over the female slots; a null robot fails with identity
        /// offset.
        /// </summary>
        private static bool FindFemaleSlot(XdeRobot robot, string slotName, out XdeRigidBody support, out Displacementd offset)
        {
            support = null;
            offset = Displacementd.identity;
            if (robot != null) {
                foreach (var s in robot.semanticLayer.femaleSlots) {
                    if (s.name == slotName) {
                        support = s.support;
                        offset = Displacementd.CastAndNormalize(s.position);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the first connection with that connector name, or -1 with rc null;
        /// ConnectAsync uses the index to replace the entry.
        /// </summary>
        private static int FindRuntimeConnection(XdeRobot robot, string name, out RuntimeConnection rc)
        {
            int rid = -1;
            rc = null;
            if (robot != null) {
                for (int i = 0; i < robot.semanticLayer.runtimeConnections.Length; ++i) {
                    if (robot.semanticLayer.runtimeConnections[i].connectorName == name) {
                        rc = robot.semanticLayer.runtimeConnections[i];
                        rid = i;
                        break;
                    }
                }
            }
            return rid;
        }
        
        // EDITOR

        public UCRobot ComponentForResolve => m_component_for_resolve;

        /// <summary>
        /// Creates and registers a fresh UCRobot on every call, replacing the previous one;
        /// ComponentForResolve and GetClientComponentForResolve read whatever this call last
        /// created, so it must run first.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCRobot();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public IClientComponent GetClientComponentForResolve()
        {
            // Before GetComponentForResolve has run, m_component_for_resolve is null and this
            // access throws.
            return m_component_for_resolve.ClientComponent;
        }

        /// <summary>
        /// Collects what must be resolved with this robot: each listed rigid body, the XdeJoint on
        /// it and the mesh colliders whose nearest rigid body ancestor is that body, leaving
        /// colliders under a nested rigid body to that body. Connected child robots are added along
        /// with their own dependencies, recursively.
        /// </summary>
        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            List<IXdeEditorBehaviour> dependencies = new List<IXdeEditorBehaviour>();
            
            foreach (var body in robotBodies) {
                if (body.body == null) { continue; }
                dependencies.Add(body.body);
                XdeBehaviour joint = body.body.GetComponent<XdeJoint>();
                dependencies.Add(joint as IXdeEditorBehaviour);
                foreach (var mc in body.body.GetComponentsInChildren<XdeMeshCollider>()) {
                    // GetComponentInParent starts at the collider's own object, so a collider
                    // placed on the body's object itself also matches.
                    if(mc.GetComponentInParent<XdeRigidBody>() == body.body) {
                        dependencies.Add(mc as IXdeEditorBehaviour);
                    }
                }
            }

            foreach (var rc in semanticLayer.runtimeConnections) {
                // Null entries and connections without a child robot are skipped.
                if (rc == null || rc.childRobot == null)
                    continue;
                dependencies.Add(rc.childRobot);
                dependencies.AddRange(rc.childRobot.GetDependenciesForResolve());
            }

            return dependencies.ToArray();
        }

        /// <summary>
        /// This robot reports no super component for resolution.
        /// </summary>
        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            return null;
        }        
    }
}
