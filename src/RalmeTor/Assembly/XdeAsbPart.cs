using System.Collections.Generic;
using UnityEngine;
using Zenject;
using xde.unity.math;
using xde.unity;
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Monitoring;
using CollisionMode = xde_types.core.collision_mode;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// Component to describe a part to assemble
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Part")]
    public class XdeAsbPart : XdeAsbInterestPoint
    {
        [Inject]
        protected XdeNetwork.ClientConfig config; //< Distributed simulation configuration
        [Inject]
        private XsmSceneManager sceneManager; //< Scene manager instance (to get the simulation state)
        private XdeScene scene; //< XDE simulation acting on the part

        /// <summary>
        ///  enum of different joint types
        /// </summary>
        public enum JointType
        {
            Weldable, Hinge, Prismatic, Fixed, Free, Mapped, NoJoint, Helical, Ball
        }
        
        [UnityEngine.SerializeField]
        protected bool grabbable = true; //< Indicates the possibility for a procedure step to be the subject of a grasp manipulator
        public bool Grabbable
        {
            get { return grabbable; }
            set
            {
                grabbable = value;
                // The grasp manipulators are told about the change only while simulating, and only
                // after Start has collected them.
                if (operatorGraspManipulators != null && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                {
                    foreach (XdeAsbOperatorGraspManipulator manipulator in operatorGraspManipulators)
                        manipulator.UpdatePart(this);
                }
            }
        }

        [HideInInspector]
        protected XdeRigidBody xdeRigidBody; //< XDE rigid body corresponding to the part to be assembled
        public XdeRigidBody RigidBody
        {
            get { if (!xdeRigidBody) xdeRigidBody = this.GetComponent<XdeRigidBody>(); return xdeRigidBody; }
        }

        //Initial XDE Part (position, parent and links)
        protected Displacement initialDisp; //< Initial (at simulation start) displacement of the part
        protected Displacement initialLocalDisp; //< Initial (at simulation start) local displacement of the part (local to parent)
        protected Transform initialParent; //< Initial (at simulation start) parent of the part
        protected XdeRigidBody initialXdeParent; //< Initial (at simulation start) XDE parent of the part
        protected double initialReferenceAngle; //< Initial (at simulation start) reference position of the part when it is link to its parent via a unit XDE joint (hinge or helical), ie. its angle according to the axis of the joint
        protected double initialInitialAngle; //< Initial (at simulation start) position of the part when it is link to its parent via a unit XDE joint (hinge or helical), ie. its angle according to the axis of the joint
        protected double initialUnitVelocity; //< Initial angular velocity of the part when it is link to its parent via a unit XDE joint (hinge or helical)
        protected List<List<xde_types.core.collision_mode>> initialInteractions = new List<List<xde_types.core.collision_mode>>(); //< Initial (at simulation start) collision modes of collision groups of the part with other collision groups in scene 
        protected Dictionary<XdeAsbPart, CGInfo[]> initialInteractionsWithParents; //< Initial (at simulation start) collision modes of collision groups of the part with collision groups of parents parts
        protected bool initialGrabbable = true; //< Initial grabbability of the part
        protected bool initialWeldedAtStart = false; //< Indicates that this part must be welded or not at the beginning of the simulation, initial associated event (if link to its parent via a unit XDE joint (hinge or helical))
        protected Twist initialVelocity; //< Initial velocity of the part (if link to its parent via weldable or free XDE joint)
        protected Vector3 initialBallVelocity; //< Initial angular velocity of the part (if link to its parent via ball XDE joint)

        //PART'S JOINT : XDE ROBOT //
        protected XdeWeldableJoint xdeWeldableJoint; //< XDE weldable joint corresponding to the joint linking the part its ancestor (if any, when the part is not fixed in scene)
        protected XdeHingeJoint xdeHingeJoint; //< XDE hinge joint corresponding to the joint linking the part its ancestor (if any, when the part is animated with a rotation)
        protected XdePrismaticJoint xdePrismaticJoint; //< XDE prismatic joint corresponding to the joint linking the part its ancestor (if any, when the part is animated with a translation)
        protected XdeFixedJoint xdeFixedJoint; //< XDE fixed joint corresponding to the joint linking the part its ancestor if the part is fixed in the scene
        protected XdeFreeJoint xdeFreeJoint; //< XDE free joint corresponding to the joint linking the part its ancestor (if any, when the part is not fixed in scene)
        protected XdeMappedJoint xdeMappedJoint; //< XDE mapped joint corresponding to the joint linking the part its ancestor (if any, when the part is animate with arbitrary animation)
        protected XdeHelicalJoint xdeHelicalJoint; //< XDE Helical joint corresponding to the joint linking the part its ancestor (if any, when the part is animated with a helical motion)
        protected XdeBallJoint xdeBallJoint; //< XDE Ball joint corresponding to the joint linking the part its ancestor (if any, when the part is animated with a spherical motion)

        protected XdeUnitJointMonitor xdeJointMonitor; //< XDE joint monitor that allows to get the position of the joint of the part
        [System.NonSerialized]
        public XdeAsbKeypoint assignedKeypoint; //< Keypoint associated to the part
        [System.NonSerialized]
        public XdeAsbKeypoint reachedKeypoint; //< Keypoint currently reached by the part
        [HideInInspector]
        protected JointType jointType = JointType.NoJoint; //< Type of the XDE joint to which this part is linked to its ancestor
        [System.NonSerialized]
        public bool isPlaced = false; //< Indicates if the part is actually place to the good place according to associated event or not

        [System.NonSerialized]
        public List<MonoBehaviour> manipulators = new List<MonoBehaviour>(); //< Manipulators associated to manage the movements and the way to react when movements are applied to the part
        protected Dictionary<XdeAsbStep, XdeAsbPartState> statesHistory = new Dictionary<XdeAsbStep, XdeAsbPartState>(); //< States history of the part (description of events that concerned it and which will move it or not)
        public Dictionary<XdeAsbStep, XdeAsbPartState> StatesHistory // Properties giving access to states history
        {
            get { return statesHistory; }
        }

        [System.NonSerialized]
        public List<XdeAsbPart> childrenParts = new List<XdeAsbPart>(); //< Parts of this part in the assembly tree
        [SerializeField]
        protected bool dismountable = false; //< Indicates that this part can be dismounted or not (ie. is a mounting part)
        [System.Obsolete("Use XdeJointType instead")]
        public JointType XdeJoinType { get { return XdeJointType; } }
        public JointType XdeJointType //< Give the type of the XDE joint (if any) to which this part is linked to its ancestor
        {
            get { return jointType; }
        }

        /// <summary>
        /// Indicates if this part is linked to its ancestor via any kind of unit XDE joint
        /// </summary>
        /// <returns></returns>
        public bool IsXdeUnitJoint()
        {
            return GetXdeJoint() is XdeUnitJoint;
        }

        public XdeWeldableJoint XdeWeldableJoint { get { return xdeWeldableJoint; } }
        public XdeHingeJoint XdeHingeJoint { get { return xdeHingeJoint; } }
        public XdePrismaticJoint XdePrismaticJoint { get { return xdePrismaticJoint; } }
        public XdeFixedJoint XdeFixedJoint { get { return xdeFixedJoint; } }
        public XdeFreeJoint XdeFreeJoint { get { return xdeFreeJoint; } }
        public XdeMappedJoint XdeMappedJoint { get { return xdeMappedJoint; } }
        public XdeHelicalJoint XdeHelicalJoint { get { return xdeHelicalJoint; } }
        public XdeBallJoint XdeBallJoint { get { return xdeBallJoint; } }
        public XdeUnitJointMonitor XdeJointMonitor { get { return xdeJointMonitor; } }
        /// <summary>
        /// Get the XDE joint (weldable, hinge, prismatic, fixed, free, mapped, etc.) linking this part to its ancestor
        /// </summary>
        /// <returns>The XDE joint of the part or null</returns>
        public XdeJoint GetXdeJoint()
        {
            switch (jointType)
            {
                case JointType.Weldable: return xdeWeldableJoint;
                case JointType.Hinge: return xdeHingeJoint;
                case JointType.Prismatic: return xdePrismaticJoint;
                case JointType.Fixed: return xdeFixedJoint;
                case JointType.Free: return xdeFreeJoint;
                case JointType.Mapped: return xdeMappedJoint;
                case JointType.Helical: return xdeHelicalJoint;
                case JointType.Ball: return xdeBallJoint;
                default: break;
            }
            return null;
        }

        public bool Dismountable
        {
            get { return dismountable; }
            set { dismountable = value; }
        }
        
        private XdeCollisionRuleSet ruleSet; //< The rule set of the scene (instantiate only if no other XdeCollisionRuleSet is currently instantiated)

        private XdeAsbOperatorGraspManipulator[] operatorGraspManipulators;

        protected override void Awake()
        {
            base.Awake();
            this.scene = FindObjectOfType<XdeScene>();
            this.ruleSet = FindObjectOfType<XdeCollisionRuleSet>();
            // The joint type must be known in Awake, because Start and the other parts' Awake link
            // parts through GetParentPart.
            this.SetJointTypeAndParent();
        }

        // Use this for initialization
        protected virtual void Start()
        {
            this.SetCurrentStateAsInitState();
        }

        private void OnDestroy()
        {
            if (Application.isPlaying)
            {
                // This unlinks the part from its parent's children so the parent's tree walks do
                // not reach a destroyed part; the check skips it when objects are destroyed
                // outside play mode.
                this.RemoveFromChildrenPartsOfParent();
            }
        }

        /// <summary>
        /// Set the joint type and parent get from kinematic data as the current joint type and parent
        /// </summary>
        public void SetJointTypeAndParent()
        {

            this.xdeRigidBody = this.GetComponent<XdeRigidBody>();

            // Check XDE weldable joint
            if (this.GetComponent<XdeWeldableJoint>() != null)
            {
                this.xdeWeldableJoint = this.GetComponent<XdeWeldableJoint>();
                this.jointType = JointType.Weldable;
                this.initialXdeParent = this.xdeWeldableJoint.parentBody;
                this.initialWeldedAtStart = this.xdeWeldableJoint.weldAtStart;
                this.initialVelocity = this.xdeWeldableJoint.initialVelocity;
            }
            // Else if joint is XDE hinge joint
            else if (this.GetComponent<XdeHingeJoint>() != null)
            {
                this.xdeHingeJoint = this.GetComponent<XdeHingeJoint>();
                this.jointType = JointType.Hinge;
                this.initialXdeParent = this.xdeHingeJoint.parentBody;
                this.initialReferenceAngle = this.xdeHingeJoint.referenceAngle;
                this.initialInitialAngle = this.xdeHingeJoint.initialAngle;
                this.initialWeldedAtStart = this.xdeHingeJoint.weldedAtStart;
                this.initialUnitVelocity = this.xdeHingeJoint.initialVelocity;
                this.xdeJointMonitor = this.GetComponent<XdeUnitJointMonitor>();
            }
            else if (this.GetComponent<XdePrismaticJoint>() != null)
            {
                this.xdePrismaticJoint = this.GetComponent<XdePrismaticJoint>();
                this.jointType = JointType.Prismatic;
                this.initialXdeParent = this.xdePrismaticJoint.parentBody;
                this.initialReferenceAngle = this.xdePrismaticJoint.referencePosition;
                this.initialInitialAngle = this.xdePrismaticJoint.initialPosition;
                this.initialWeldedAtStart = this.xdePrismaticJoint.weldedAtStart;
                this.initialUnitVelocity = this.xdePrismaticJoint.initialVelocity;
                this.xdeJointMonitor = this.GetComponent<XdeUnitJointMonitor>();
            }
            // Else if link is XDE fixed joint
            else if (this.GetComponent<XdeFixedJoint>() != null)
            {
                this.xdeFixedJoint = this.GetComponent<XdeFixedJoint>();
                this.jointType = JointType.Fixed;
                this.initialXdeParent = this.xdeFixedJoint.parentBody;
            }
            // Else if link is XDE free joint
            else if (this.GetComponent<XdeFreeJoint>() != null)
            {
                this.xdeFreeJoint = this.GetComponent<XdeFreeJoint>();
                this.jointType = JointType.Free;
                this.initialXdeParent = this.xdeFreeJoint.parentBody;
                this.initialVelocity = this.xdeFreeJoint.velocity;
            }
            // Else if link is XDE mapped joint
            else if (this.GetComponent<XdeMappedJoint>() != null)
            {
                this.xdeMappedJoint = this.GetComponent<XdeMappedJoint>();
                this.jointType = JointType.Mapped;
                this.initialXdeParent = this.xdeMappedJoint.parentBody;
                this.initialReferenceAngle = this.xdeMappedJoint.referencePosition;
            }
            // Else if link is XDE Helical joint
            else if (this.GetComponent<XdeHelicalJoint>() != null)
            {
                this.xdeHelicalJoint = this.GetComponent<XdeHelicalJoint>();
                this.jointType = JointType.Helical;
                this.initialXdeParent = this.xdeHelicalJoint.parentBody;
                this.initialReferenceAngle = this.xdeHelicalJoint.referenceAngle;
                this.initialInitialAngle = this.xdeHelicalJoint.initialAngle;
                this.initialWeldedAtStart = this.xdeHelicalJoint.weldedAtStart;
                this.initialUnitVelocity = this.xdeHelicalJoint.initialVelocity;
                this.xdeJointMonitor = this.GetComponent<XdeUnitJointMonitor>();
            }
            // Else if link is XDE Ball joint
            else if (this.GetComponent<XdeBallJoint>() != null)
            {
                this.xdeBallJoint = this.GetComponent<XdeBallJoint>();
                this.jointType = JointType.Ball;
                this.initialXdeParent = this.xdeBallJoint.parentBody;
                this.initialBallVelocity = this.xdeBallJoint.initialVelocity;
            }
            // Else
            else
            {
                this.jointType = JointType.NoJoint;
                this.initialParent = this.transform.parent;
            }

            AddToChildrenPartsOfParent();
        }

        /// <summary>
        ///  Replace the initial state at the current state (to use if the part or part hierarchy is moved randomly after Editor/Unity awake/start methods: ex scatter during awake)
        /// </summary>
        public async void SetCurrentStateAsInitState()
        {
            await SetCurrentStateAsInitStateAsync();
        }

        /// <summary>
        /// Replace the initial state at the current state (to use if the part or part hierarchy is moved randomly after Editor/Unity awake/start methods: ex scatter during awake)
        /// </summary>
        public async Task SetCurrentStateAsInitStateAsync()
        {
            this.SaveInitialInteractions();

            // Collisions with the parent tree are disabled from the start, after the modes they
            // had are saved.
            await this.SetInteractionWithParentPartAsync(CollisionMode.NONE);

            // The startup displacement is stored relative to the parent body when there is one;
            // SetPosition* methods and SaveCurrentStateAsync rely on this frame.
            if (this.GetParentBody() != null)
                initialDisp = Displacement.FromTransformWorld(this.GetParentBody()).inverse * Displacement.FromTransformWorld(this.transform);
            else
                initialDisp = Displacement.FromTransformWorld(this.transform);

            initialLocalDisp = Displacement.FromTransformLocal(this.transform);

            initialGrabbable = this.Grabbable;

            operatorGraspManipulators = FindObjectsOfType<XdeAsbOperatorGraspManipulator>();
        }
        
        /// <summary>
        /// Save current part state as a state associated to a step
        /// </summary>
        /// <param name="step">Step to associate with the saved state</param>
        public async void SaveCurrentState(XdeAsbStep step)
        {
            await this.SaveCurrentStateAsync(step);
        }


        /// <summary>
        /// Save current part state as a state associated to a step
        /// </summary>
        /// <param name="step">Step to associate with the saved state</param>
        /// <param name="lookForParent">Indicates if need to save state of the part it is attached to (GetParentPart) if it exists. By default, it's true. Do not use to false, this parameter is only use internally.</param>
        public async Task SaveCurrentStateAsync(XdeAsbStep step, bool lookForParent = true)
        {
            if (step != null)
            {
                // Saving is delegated to the topmost parent part, which then saves its whole
                // subtree, so every part in one assembly saves under the same step.
                XdeAsbPart parent = this.GetParentPart();
                if (parent != null && lookForParent)
                    await parent.SaveCurrentStateAsync(step);
                else
                {
                    XdeAsbPartState state = new XdeAsbPartState();

                    state.parentHierachy = this.transform.parent;
                    state.worldDisp = Displacement.FromTransformWorld(this.transform);
                    if (GetParentBody() != null)
                        state.disp = Displacement.FromTransformWorld(GetParentBody()).inverse * Displacement.FromTransformWorld(this.transform);
                    else
                        state.disp = state.worldDisp;

                    if (xdeWeldableJoint != null)
                    {
                        state.parentXde = xdeWeldableJoint.parentBody;
                        bool welded = await xdeWeldableJoint.WeldedAsync();
                        state.welded = welded;
                    }
                    else if (xdeHingeJoint != null)
                    {
                        state.parentXde = xdeHingeJoint.parentBody;
                        state.welded = xdeHingeJoint.Welded;

                        if (xdeJointMonitor != null)
                        {
                            // Radians from the monitor. The fallback below computes the angle in
                            // degrees with SignedAngle, so the two branches use different units.
                            state.jointPosition = xdeJointMonitor.currentPosition; // in rad
                        }
                        // compute joint position in radians
                        else
                        {
                            // The fallback turns the vector perpendicular to the hinge axis by
                            // both the initial and the current relative rotation and measures the
                            // signed angle between them about the axis.
                            Vector3 up = xdeHingeJoint.axis;
                            Vector3 right = Vector3.zero; // right orthogonal vector to up
                            Vector3.OrthoNormalize(ref up, ref right);

                            Vector3 v1 = initialDisp.rotation * right;
                            Vector3 v2 = state.disp.rotation * right;
                            float angle = Vector3.SignedAngle(v1, v2, xdeHingeJoint.axis);
                            state.jointPosition = angle - xdeHingeJoint.referenceAngle;
                        }
                    }
                    else if (xdePrismaticJoint != null)
                    {
                        state.parentXde = xdePrismaticJoint.parentBody;
                        state.welded = xdePrismaticJoint.Welded;
                        if (xdeJointMonitor != null)
                        {
                            state.jointPosition = xdeJointMonitor.currentPosition;
                        }
                        // compute position on translation axis
                        else
                        {
                            // The sign comes from the dot product with the axis, and the length
                            // from the whole displacement. Example: with axis +X, a move of (0.3,
                            // 0.4, 0) gives +0.5 before subtracting referencePosition.
                            Vector3 displacement = state.disp.position - initialDisp.position;

                            if (Vector3.Dot(xdePrismaticJoint.axis.normalized, displacement) > 0)
                            {
                                state.jointPosition = displacement.magnitude - xdePrismaticJoint.referencePosition;
                            }
                            else
                            {
                                state.jointPosition = -displacement.magnitude - xdePrismaticJoint.referencePosition;
                            }
                        }
                    }
                    else if (xdeFixedJoint != null)
                    {
                        state.parentXde = xdeFixedJoint.parentBody;
                        state.welded = true;
                    }
                    else if (xdeFreeJoint != null)
                    {
                        state.parentXde = xdeFreeJoint.parentBody;
                        state.welded = false;
                    }
                    else if (xdeMappedJoint != null)
                    {
                        state.parentXde = xdeMappedJoint.parentBody;
                        state.welded = true;
                    }
                    else if (xdeHelicalJoint != null)
                    {
                        state.parentXde = xdeHelicalJoint.parentBody;
                        state.welded = xdeHelicalJoint.Welded;
                        if (xdeJointMonitor != null)
                        {
                            state.jointPosition = xdeJointMonitor.currentPosition; // in rad
                        }
                    }
                    else if (xdeBallJoint != null)
                    {
                        // For a ball joint neither the weld flag nor the joint position is
                        // recorded, so both keep their default values.
                        state.parentXde = xdeBallJoint.parentBody;
                    }
                    else
                    {
                        state.parentXde = null;
                        state.welded = false;
                    }

                    // Saving again for the same step replaces the earlier state.
                    if (statesHistory.ContainsKey(step))
                        statesHistory[step] = state;
                    else
                        statesHistory.Add(step, state);

                    // The children list is copied first because the awaits inside the loop can let
                    // other code change childrenParts.
                    var childParts = this.childrenParts.ToArray();
                    foreach (XdeAsbPart childPart in childParts)
                    {
                        if (childPart != null)
                        {
                            await childPart.SaveCurrentStateAsync(step, false);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Restore a state from a step
        /// </summary>
        /// <param name="step">Step to restore</param>
        public async Task RestoreStateAsync(XdeAsbStep step)
        {
            await RestoreStateAsync(step, true);
        }

        /// <summary>
        /// Restore a state from a step
        /// </summary>
        /// <param name="step">Step to restore</param>
        /// <param name="lookForParent">Indicates if need to restore state of the part it is attached to (GetParentPart) if it exists. By default, it's true. Do not use to false, this parameter is only use internally.</param>
        public async Task<bool> RestoreStateAsync(XdeAsbStep step, bool lookForParent = true)
        {
            if (step != null && statesHistory.ContainsKey(step))
            {
                XdeAsbPartState state = statesHistory[step];
                // 1. Get parent part
                XdeAsbPart parentPart = null;
                if (state.parentXde != null)
                    parentPart = state.parentXde.GetComponent<XdeAsbPart>();

                // Restore for parent part
                if (parentPart != null && lookForParent)
                {
                    if (!await parentPart.RestoreStateAsync(step, true))
                    {
                        await this.RestoreStateAsync(step, false);
                    }
                }
                else // Restore for this
                {
                    // Weldable joint
                    if (jointType == JointType.Weldable)
                    {
                        // Physics changes are only applied on the primary instance while
                        // simulating; otherwise the weldable branch changes nothing but still
                        // cascades to its children.
                        if (config != null && config.isPrimary && scene && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                        {
                            // The lock covers the whole unweld, reparent, weld and move sequence,
                            // so the physics never sees the part half reparented.
                            await scene.AcquireLock();

                            await SetVelocityToZeroAsync();
                            // The part is unwelded before reparenting, because SetParentBodyAsync
                            // ignores welded parts.
                            await this.UnweldAsync();

                            // restore parent
                            if (state.parentXde != null)
                                await SetParentBodyAsync(state.parentXde.transform);
                            else
                                await SetParentBodyAsync(null);

                            // restore weld
                            if (state.welded)
                                await this.WeldAsync();

                            // restore displacement
                            await this.SetDisplacementAsync(state.disp);

                            await scene.ReleaseLock();
                        }
                    }
                    // Link
                    else if (jointType == JointType.NoJoint)
                    {
                        // Only whether a hierarchy parent was saved is used; the part is always
                        // reattached to its startup parent, not to the saved parentHierachy
                        // transform.
                        if (state.parentHierachy != null)
                            await this.SetParentBodyAsync(initialParent);
                        else
                            await this.SetParentBodyAsync(null);

                        this.initialLocalDisp.ToTransformLocal(this.transform);
                    }
                    // Unit joint
                    else if (jointType == JointType.Hinge)
                    {
                        if (config != null && config.isPrimary && scene && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                        {
                            await scene.AcquireLock();

                            // The joint is unwelded so the position can be set, then welded again
                            // to the saved weld flag.
                            await xdeHingeJoint.WeldAsync(false);

                            await xdeHingeJoint.SetPositionAsync(state.jointPosition);

                            await xdeHingeJoint.WeldAsync(state.welded);

                            await scene.ReleaseLock();
                        }
                    }
                    // Unit joint
                    else if (jointType == JointType.Prismatic)
                    {
                        if (config != null && config.isPrimary && scene && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                        {
                            await scene.AcquireLock();

                            await xdePrismaticJoint.WeldAsync(false);

                            await xdePrismaticJoint.SetPositionAsync(state.jointPosition);

                            await xdePrismaticJoint.WeldAsync(state.welded);

                            await scene.ReleaseLock();
                        }
                    }
                    // Unit joint
                    else if (jointType == JointType.Helical)
                    {
                        if (config != null && config.isPrimary && scene && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                        {
                            await scene.AcquireLock();

                            await xdeHelicalJoint.WeldAsync(false);

                            await xdeHelicalJoint.SetPositionAsync(state.jointPosition);

                            await xdeHelicalJoint.WeldAsync(state.welded);

                            await scene.ReleaseLock();
                        }
                    }
                    // Ball joint
                    else if (jointType == JointType.Ball)
                    {
                        if (config != null && config.isPrimary && scene && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                        {
                            await scene.AcquireLock();

                            // A ball joint is always reset to identity; the saved state holds no
                            // ball rotation.
                            await xdeBallJoint.SetPositionAsync(Quaternion.identity);

                            await scene.ReleaseLock();
                        }
                    }

                    var children = this.childrenParts.ToArray();
                    foreach (var part in children)
                    {
                        // Children are restored with lookForParent false so they do not call back
                        // up to this part and recurse forever.
                        await part.RestoreStateAsync(step, false);
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set the XDE transformation of the part
        /// </summary>
        /// <param name="transform">Local transform wrt parent to set (position, rotation)</param>
        public async void SetTransform(Transform transform)
        {
            await SetTransformAsync(transform);
        }

        /// <summary>
        /// Set the XDE transformation of the part (asynchronous)
        /// </summary>
        /// <param name="target">Local transform wrt parent to set (position, rotation)</param>
        public async Task SetTransformAsync(Transform target)
        {
            if (config == null || !config.isPrimary)
                return;
            switch (this.jointType)
            {
                case JointType.Weldable:
                    Displacement disp = Displacement.FromTransformLocal(target);

                    // The world scale of the parent is applied to the local position, and a
                    // rotation component is negated whenever the product of the other two scale
                    // axes is negative. Example: a parent scale of (2, 1, 1) turns a local
                    // position of (1, 0, 0) into (2, 0, 0).
                    if (target.parent != null)
                    {
                        Vector3 scale = target.parent.transform.lossyScale;
                        // correction scale factors because setparent add scale factors in transform.
                        disp.position = new Vector3(disp.position.x * scale.x, disp.position.y * scale.y, disp.position.z * scale.z);
                        disp.rotation = new Quaternion(Mathf.Sign(scale.y * scale.z) * disp.rotation.x,
                               Mathf.Sign(scale.x * scale.z) * disp.rotation.y,
                               Mathf.Sign(scale.x * scale.y) * disp.rotation.z,
                               disp.rotation.w);
                    }

                    await this.xdeWeldableJoint.SetRelativePositionAsync(disp);
                    break;
                case JointType.Fixed:
                    // Fixed and free joints get the target's world pose, while weldable joints get
                    // the local pose.
                    await this.xdeFixedJoint.SetPositionAsync(Displacement.FromTransformWorld(target));
                    break;
                case JointType.Free:
                    await this.xdeFreeJoint.SetPositionAsync(Displacement.FromTransformWorld(target));
                    break;
                case JointType.Prismatic:
                    await this.SetPositionPrismaticAsync(target.position);
                    break;
                case JointType.Hinge:
                    Displacement disp_hinge = Displacement.FromTransformWorld(target);
                    await this.SetPositionHingeAsync(disp_hinge);
                    break;
                case JointType.Helical:
                    Displacement disp_helical = Displacement.FromTransformWorld(target);
                    await this.SetPositionHelicalAsync(disp_helical);
                    break;
                case JointType.Ball:
                    Displacement disp_ball = Displacement.FromTransformWorld(target);
                    await this.SetPositionBallAsync(disp_ball.rotation);
                    break;
                case JointType.NoJoint:
                    // With no joint, only the transform is moved, and this happens even though no
                    // physics joint exists.
                    this.transform.position = target.position;
                    this.transform.rotation = target.rotation;
                    break;
            }
        }


        /// <summary>
        /// Set the XDE displacement of the part (asynchronous)
        /// </summary>
        /// <param name="disp">Displacement to set (position, rotation)</param>
        public async Task SetDisplacementAsync(Displacement disp)
        {
            if (config == null || !config.isPrimary)
                return;
            switch (this.jointType)
            {
                case JointType.Weldable:
                    await this.xdeWeldableJoint.SetRelativePositionAsync(disp);
                    break;
                case JointType.Fixed:
                    await this.xdeFixedJoint.SetPositionAsync(disp);
                    break;
                case JointType.Free:
                    await this.xdeFreeJoint.SetPositionAsync(disp);
                    break;
                case JointType.Prismatic:
                    await this.SetPositionPrismaticAsync(disp.position);
                    break;
                case JointType.Hinge:
                    await this.SetPositionHingeAsync(disp);
                    break;
                case JointType.Helical:
                    await this.SetPositionHelicalAsync(disp);
                    break;
                case JointType.Ball:
                    await this.SetPositionBallAsync(disp.rotation);
                    break;
                case JointType.NoJoint:
                    this.transform.position = disp.position;
                    this.transform.rotation = disp.rotation;
                    break;
            }
        }

        /// <summary>
        /// Set the position of the prismatic joint of this part
        /// </summary>
        /// <param name="position">Position of the part in world</param>
        private async Task SetPositionPrismaticAsync(Vector3 position)
        {
            if (config == null || !config.isPrimary || scene == null)
                return;

            // parent position
            Vector3 posP = Vector3.zero;
            // The reference point is the startup displacement carried into world space through the
            // parent's current pose.
            Transform parent = this.GetParentBody();
            if (parent == null)
                posP = this.initialDisp.position;
            else
                posP = Displacement.FromTransformWorld(parent) * this.initialDisp.position;

            Vector3 diff = position - posP;

            // search axis
            Vector3 axis = Vector3.one;
            if (this.xdePrismaticJoint.configurationTransform == null)
            {
                if (parent != null)
                    axis = parent.rotation * xdePrismaticJoint.axis;
                else
                    axis = xdePrismaticJoint.axis;
            }
            else
                axis = xdePrismaticJoint.configurationTransform.rotation * xdePrismaticJoint.axis;

            // The axis is scaled by the hierarchy parent's world scale before normalizing,
            // matching the scale correction in SetTransformAsync.
            if (this.transform.parent != null)
                axis.Scale(this.transform.parent.lossyScale);

            axis.Normalize();

            // Only the part of the target offset along the axis counts. Example: with axis +X, a
            // target 0.2 along X and 0.5 along Y from the reference point, and
            // initialReferenceAngle 0.05, the result is 0.2 - 0.05 = 0.15.
            Vector3 projPos = posP + Vector3.Dot(axis, diff) * axis;
            float sign = Mathf.Sign(Vector3.Dot(axis, projPos - posP));
            float positionDesired = sign * Vector3.Distance(projPos, posP) - (float)this.initialReferenceAngle;

            await scene.AcquireLock();

            // The weld state is remembered and restored, so moving a welded joint leaves it
            // welded.
            bool wasWelded = false;
            if (xdePrismaticJoint.Welded)
            {
                await xdePrismaticJoint.WeldAsync(false);
                wasWelded = true;
            }

            await xdePrismaticJoint.SetPositionAsync(positionDesired);

            if (wasWelded)
            {
                await xdePrismaticJoint.WeldAsync(true);
            }

            await scene.ReleaseLock();
        }

        /// <summary>
        /// Set the position of the hinge joint that is associated with this part
        /// </summary>
        /// <param name="disp">Displacement to set</param>
        private async Task SetPositionHingeAsync(Displacement disp)
        {
            if (config == null || !config.isPrimary || scene == null)
                return;

            // joint axis and point transformed to world coordinate
            Vector3 center;
            Vector3 axis;
            float d;          
            if (this.xdeHingeJoint.configurationTransform == null)
            {
                if (this.xdeHingeJoint.parentBody != null)
                {
                    Transform parentTransform = this.xdeHingeJoint.parentBody.transform;
                    axis = parentTransform.rotation * this.xdeHingeJoint.axis;
                    center = parentTransform.TransformPoint(this.xdeHingeJoint.center);
                }
                else
                {
                    axis = this.xdeHingeJoint.axis;
                    center = this.xdeHingeJoint.center;
                }
            }
            else
            {
                axis = this.xdeHingeJoint.configurationTransform.rotation * this.xdeHingeJoint.axis;
                center = this.xdeHingeJoint.configurationTransform.TransformPoint(this.xdeHingeJoint.center);
            }

            axis.Normalize();

            // Plane is a.x + b.y + c.z + d = 0
            d = -Vector3.Dot(axis, center);

            // Point on plane closest to v
            float t = Vector3.Dot(disp.position, axis) + d;

            // Projected v in plane
            Vector3 projectionOnPlane = disp.position - t * axis;

            Vector3 from = this.initialDisp.position;
            Transform parent = GetParentBody();
            if (parent != null)
                from = Displacement.FromTransformWorld(parent) * from;


            // Project the point of origin of initialDisp and disp on the hinge plane
            // Compute the angle between those two points committed on the vector from the center
            // of the hinge to the point of origin of each displacement
            await scene.AcquireLock();

            bool wasWelded = false;
            if (xdeHingeJoint.Welded)
            {
                await xdeHingeJoint.WeldAsync(false);
                wasWelded = true;
            }

            Vector3 target = disp.position - center;
            float angle = 0;
            // When the target lies on the hinge center, the position gives no direction, so the
            // angle is taken from the change in orientation instead.
            if (target.magnitude > 0.0001)
            { 
                angle = Vector3.SignedAngle(target, projectionOnPlane - center, axis);
            }
            else
            {
                Quaternion rot = initialDisp.rotation;
                if (parent != null)
                    rot = parent.rotation * rot ;
                Vector3 initDir = rot * Vector3.right;
                Vector3 newDir = disp.rotation * Vector3.right;
                // A local axis almost parallel before and after the move (|dot| above 0.9) gives
                // an unreliable signed angle about the hinge axis, so the next local axis is
                // tried.
                if (Mathf.Abs(Vector3.Dot(newDir, initDir)) > 0.9f)
                {
                    initDir = rot * Vector3.forward;
                    newDir = disp.rotation * Vector3.forward;
                    if (Mathf.Abs(Vector3.Dot(newDir, initDir)) >0.9f)
                    {
                        initDir = rot * Vector3.up;
                        newDir = disp.rotation * Vector3.up;
                    }
                }
                angle = Vector3.SignedAngle(initDir, newDir, axis);
            }
            
            await xdeHingeJoint.SetPositionAsync(angle);

            if (wasWelded)
            {
                await xdeHingeJoint.WeldAsync(true);
            }

            await scene.ReleaseLock();
        }

        /// <summary>
        /// Set the position of the helical joint that is associated with this part
        /// </summary>
        /// <param name="disp">Displacement to set</param>
        private async Task SetPositionHelicalAsync(Displacement disp)
        {
            if (config == null || !config.isPrimary || scene == null)
                return;

            // joint axis and point transformed to world coordinate
            Vector3 center;
            Vector3 axis;
            float d;

            if (this.xdeHelicalJoint.configurationTransform == null)
            {
                if (this.xdeHelicalJoint.parentBody != null)
                {
                    Transform parentTransform = this.xdeHelicalJoint.parentBody.transform;
                    axis = parentTransform.rotation * this.xdeHelicalJoint.axis;
                    center = parentTransform.TransformPoint(this.xdeHelicalJoint.center);
                }
                else
                {
                    axis = this.xdeHelicalJoint.axis;
                    center = this.xdeHelicalJoint.center;
                }
            }
            else
            {
                axis = this.xdeHelicalJoint.configurationTransform.rotation * this.xdeHelicalJoint.axis;
                center = this.xdeHelicalJoint.configurationTransform.TransformPoint(this.xdeHelicalJoint.center);
            }

            axis.Normalize();

            // Plane is a.x + b.y + c.z + d = 0
            d = -Vector3.Dot(axis, center);

            // Point on plane closest to v
            float t = Vector3.Dot(disp.position, axis) + d;

            // Projected v in plane
            Vector3 projectionOnPlane = disp.position - t * axis;

            Vector3 from = this.initialDisp.position;
            Transform parent = GetParentBody();
            if (parent != null)
                from = Displacement.FromTransformWorld(parent) * from;


            // Project the point of origin of initialDisp and disp on the hinge plane
            // Compute the angle between those two points committed on the vector from the center
            // of the hinge to the point of origin of each displacement
            await scene.AcquireLock();

            bool wasWelded = false;
            if (xdeHelicalJoint.Welded)
            {
                await xdeHelicalJoint.WeldAsync(false);
                wasWelded = true;
            }

            Vector3 target = disp.position - center;
            float angle = 0;
            // The same fallback as for the hinge, but with a much smaller threshold of 1e-6
            // instead of 0.0001.
            if (target.magnitude > 1e-6)
            {
                angle = Vector3.SignedAngle(target, projectionOnPlane - center, axis);
            }
            else
            {
                Quaternion rot = initialDisp.rotation;
                if (parent != null)
                    rot = parent.rotation * rot;
                Vector3 initDir = rot * Vector3.right;
                Vector3 newDir = disp.rotation * Vector3.right;
                if (Mathf.Abs(Vector3.Dot(newDir, initDir)) > 0.9f)
                {
                    initDir = rot * Vector3.forward;
                    newDir = disp.rotation * Vector3.forward;
                    if (Mathf.Abs(Vector3.Dot(newDir, initDir)) > 0.9f)
                    {
                        initDir = rot * Vector3.up;
                        newDir = disp.rotation * Vector3.up;
                    }
                }
                angle = Vector3.SignedAngle(initDir, newDir, axis);
            }

            await xdeHelicalJoint.SetPositionAsync(angle);

            if (wasWelded)
            {
                await xdeHelicalJoint.WeldAsync(true);
            }

            await scene.ReleaseLock();
        }

        /// <summary>
        /// Set the position of the ball joint that is associated with this part
        /// </summary>
        /// <param name="rotation">Rotation to give to the part</param>
        private async Task SetPositionBallAsync(Quaternion rotation)
        {
            if (config == null || !config.isPrimary || scene == null)
                return;

            Transform parent = GetParentBody();
            Quaternion localRotation;
            if (parent == null)
                localRotation = rotation;
            else
                localRotation = Displacement.FromTransformWorld(parent).inverse.rotation * rotation;

            await scene.AcquireLock();

            await xdeBallJoint.SetPositionAsync(localRotation);

            await scene.ReleaseLock();
        }

        /// <summary>
        /// Set velocity of the part to zero (ie. the part does not move anymore)
        /// </summary>
        public async void SetSetVelocityToZero()
        {
            await this.SetVelocityToZeroAsync();
        }

        /// <summary>
        /// Set velocity of the part to zero (ie. the part does not move anymore)
        /// </summary>
        public async Task SetVelocityToZeroAsync()
        {
            await this.SetVelocityAsync(new Twist(0, 0, 0, 0, 0, 0));
        }

        /// <summary>
        /// Set velocity of the part
        /// </summary>
        /// <param name="velocity">Velocity to set for the part (position cannot be set)</param>
        public async Task SetVelocityAsync(Twist velocity)
        {
            //Check if it is a distributed simulation
            if (config == null || !config.isPrimary)
                return;

            switch (this.jointType)
            {
                case JointType.Weldable:
                    await this.xdeWeldableJoint.SetVelocityAsync(velocity);
                    break;
                case JointType.Free:
                    await this.xdeFreeJoint.SetVelocityAsync(velocity);
                    break;
            }
        }

        /// <summary>
        /// Set desired position of the XdeJoint to the joint corresponding to this part (of any type managed: prismatic, hinge or helical joint)
        /// </summary>
        /// <param name="position">Position in radian for the angle of rotation and in meters for translation</param>
        public async void SetJointPosition(float position)
        {
            await this.SetJointPositionAsync(position);
        }

        /// <summary>
        /// Set desired position of the XdeJoint to the joint corresponding to this part (of any type managed: prismatic, hinge or helical joint)
        /// </summary>
        /// <param name="position">Position in radian for the angle of rotation and in meters for translation</param>
        public async Task SetJointPositionAsync(float position)
        {
            //Check if it is a distributed simulation
            if (config == null || !config.isPrimary)
                return;

            switch (this.jointType)
            {
                case JointType.Prismatic:
                    await this.xdePrismaticJoint.SetPositionAsync(position);
                    break;
                case JointType.Hinge:
                    await this.xdeHingeJoint.SetPositionAsync(position);
                    break;
                case JointType.Helical:
                    await this.xdeHelicalJoint.SetPositionAsync(position);
                    break;
            }
        }

        /// <summary>
        /// Set velocity of the XdeJoint corresponding to this part (of any type managed: prismatic, hinge or helical joint)
        /// </summary>
        /// <param name="velocity">Velocity in radian/s for the angle of rotation and in meters/s for translation</param>
        public async void SetJointVelocity(float velocity)
        {
            await this.SetJointVelocityAsync(velocity);
        }

        /// <summary>
        /// Set velocity of the XdeJoint corresponding to this part (of any type managed: prismatic, hinge or helical joint)
        /// </summary>
        /// <param name="velocity">Velocity in radian/s for the angle of rotation and in meters/s for translation</param>
        public async Task SetJointVelocityAsync(float velocity)
        {
            //Check if it is a distributed simulation
            if (config == null || !config.isPrimary)
                return;

            switch (this.jointType)
            {
                case JointType.Prismatic:
                    await this.xdePrismaticJoint.SetVelocityAsync(velocity);
                    break;
                case JointType.Hinge:
                    await this.xdeHingeJoint.SetVelocityAsync(velocity);
                    break;
                case JointType.Helical:
                    await this.xdeHelicalJoint.SetVelocityAsync(velocity);
                    break;
            }
        }

        /// <summary>
        /// Set parent part of this part
        /// </summary>
        /// <param name="parent">Object in XDE scene to set as parent of this part</param>
        public async void SetParentBody(Transform parent)
        {
            await this.SetParentBodyAsync(parent);
        }

        /// <summary>
        /// Set parent part of this part
        /// </summary>
        /// <param name="parent">Object in XDE scene to set as parent of this part</param>
        public async Task SetParentBodyAsync(Transform parent)
        {
            //Check if it is a distributed simulation
            if (config == null || !config.isPrimary)
                return;

            if (this.jointType == JointType.Weldable)
            {
                await scene.AcquireLock();

                // Reparenting is only done while the joint is unwelded; a welded part keeps its
                // parent, and ReweldAsync is the path for changing the parent of a welded part.
                if (!await this.xdeWeldableJoint.WeldedAsync())
                {
                    // Link
                    if (parent != null)
                    {
                        XdeAsbPart parentXdeAsbPart = parent.GetComponent<XdeAsbPart>();

                        // Check if parent is descendant of this
                        if (parentXdeAsbPart != null && this.IsPartDescendants(parentXdeAsbPart))
                        {
                            await scene.ReleaseLock();
                            return;
                        }

                        XdeRigidBody parentRigidBody = parent.GetComponent<XdeRigidBody>();
                        await this.xdeWeldableJoint.SetParentAsync(parentRigidBody);
                    }
                    // Unlink
                    else
                    {
                        await this.xdeWeldableJoint.SetParentAsync(null);
                    }
                }

                await scene.ReleaseLock();
            }
            else if (this.jointType == JointType.NoJoint)
            {
                // A null parent sends the part back to its hierarchy parent captured at startup
                // rather than to the scene root.
                if (parent == null)
                    this.transform.SetParent(this.initialParent);
                else
                    this.transform.SetParent(parent);
            }
        }

        /// <summary>
        /// Get the body/transform of the parent of this part (if it exists)
        /// </summary>
        public virtual Transform GetParentBody()
        {
            // Each branch checks the joint field, its parent body and the joint type together,
            // because several joint fields can be set while only the one matching jointType is
            // active.
            if (this.xdeWeldableJoint && this.xdeWeldableJoint.parentBody && this.jointType == JointType.Weldable)
                return this.xdeWeldableJoint.parentBody.transform;
            else if (this.xdeFreeJoint && this.xdeFreeJoint.parentBody && this.jointType == JointType.Free)
                return this.xdeFreeJoint.parentBody.transform;
            else if (this.xdeFixedJoint && this.xdeFixedJoint.parentBody && this.jointType == JointType.Fixed)
                return this.xdeFixedJoint.parentBody.transform;
            else if (this.xdeHingeJoint && this.xdeHingeJoint.parentBody && this.jointType == JointType.Hinge)
                return this.xdeHingeJoint.parentBody.transform;
            else if (this.xdePrismaticJoint && this.xdePrismaticJoint.parentBody && this.jointType == JointType.Prismatic)
                return this.xdePrismaticJoint.parentBody.transform;
            else if (this.xdeMappedJoint && this.xdeMappedJoint.parentBody && this.jointType == JointType.Mapped)
                return this.xdeMappedJoint.parentBody.transform;
            else if (this.xdeHelicalJoint && this.xdeHelicalJoint.parentBody && this.jointType == JointType.Helical)
                return this.xdeHelicalJoint.parentBody.transform;
            else if (this.xdeBallJoint && this.xdeBallJoint.parentBody && this.jointType == JointType.Ball)
                return this.xdeBallJoint.parentBody.transform;
            else if (this.jointType == JointType.NoJoint)
            {
                // With no joint, the parent is the hierarchy parent, but only if that parent
                // carries an assembly part or an XDE rigid body. Any other parent object counts as
                // no parent.
                if (this.transform.parent != null)
                {
                    XdeAsbPart part = this.transform.parent.GetComponent<XdeAsbPart>();
                    if (part != null)
                        return part.transform;
                    else
                    {
                        XdeRigidBody body = this.transform.parent.GetComponent<XdeRigidBody>();
                        if (body != null)
                            return body.transform;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Get the XDE asb part parent of this part (if it exists) according to the parent body returned by GetParentBody
        /// </summary>
        public virtual XdeAsbPart GetParentPart()
        {
            return this.GetParentBody()?.GetComponent<XdeAsbPart>();
        }

        /// <summary>
        /// Get parent of parent of parent ... (so until root of the XDE kinematic tree) XDE rigidbody of this part
        /// </summary>
        /// <returns>Root rigidbody of this part</returns>
        public XdeRigidBody GetRoot()
        {
            return GetRoot(part.RigidBody);
        }

        /// <summary>
        /// Get parent of parent of parent ... (so until root of the XDE kinematic tree) XDE rigidbody of this part
        /// </summary>
        /// <param name="body">Body of which to get the root</param>
        /// <returns>Root rigidbody of this part</returns>
        public static XdeRigidBody GetRoot(XdeRigidBody body)
        {
            // This climbs the joint parentBody links until a body has no joint or no parent. A
            // null body returns null.
            XdeRigidBody parent = body?.GetComponent<XdeJoint>()?.parentBody;
            while (parent != null)
            {
                body = parent;
                parent = body.GetComponent<XdeJoint>()?.parentBody;
            }
            return body;
        }

        /// <summary>
        /// Indicate if the part is welded depending of its type
        /// </summary>
        /// <returns>Boolean indicating the welding status of the part/joint</returns>
        public async Task<bool> IsWeldedAsync()
        {
            if (this.xdeWeldableJoint && this.jointType == JointType.Weldable)
                return await this.xdeWeldableJoint.WeldedAsync();
            else if (this.xdeFixedJoint && this.jointType == JointType.Fixed)
                return true;
            else if (this.xdeHingeJoint && this.jointType == JointType.Hinge)
                return this.xdeHingeJoint.Welded;
            else if (this.xdeMappedJoint && this.jointType == JointType.Mapped)
                return true;
            else if (this.xdePrismaticJoint && this.jointType == JointType.Prismatic)
                return this.xdePrismaticJoint.Welded;
            else if (this.xdeHelicalJoint && this.jointType == JointType.Helical)
                return this.xdeHelicalJoint.Welded;
            else if (this.jointType == JointType.NoJoint && GetParentBody() != null)
                return true;

            return false;
        }

        /// <summary>
        /// Indicate if the part is welded at start depending of its type
        /// </summary>
        /// <returns>Boolean indicating the welding status at the start time of the part/joint</returns>
        public bool IsWeldedAtStart()
        {
            if (this.xdeWeldableJoint && this.jointType == JointType.Weldable)
                return this.xdeWeldableJoint.weldAtStart;
            else if (this.xdeHingeJoint && this.jointType == JointType.Hinge)
                return this.xdeHingeJoint.weldedAtStart;
            else if (this.xdePrismaticJoint && this.jointType == JointType.Prismatic)
                return this.xdePrismaticJoint.weldedAtStart;
            else if (this.xdeHelicalJoint && this.jointType == JointType.Helical)
                return this.xdeHelicalJoint.weldedAtStart;

            return false;
        }

        /// <summary>
        /// Weld the part
        /// </summary>
        public async void Weld()
        {
            await this.WeldAsync();
        }

        /// <summary>
        /// Weld the part
        /// </summary>
        public async Task WeldAsync()
        {
            if (config != null && config.isPrimary)
            {
                if (this.jointType == JointType.Weldable)
                {
                    await scene.AcquireLock();

                    // If not already welded and if not creating a parent-child deadlock then weld the part and set so interactions
                    if (!await this.xdeWeldableJoint.WeldedAsync() && AddToChildrenPartsOfParent())
                    {
                        // Current modes must be saved before they are forced to NONE; otherwise
                        // the restore on unweld would bring back NONE instead of the original
                        // modes.
                        this.SaveInteractionsWithParentParts();
                        await this.SetInteractionWithParentPartAsync(CollisionMode.NONE);
                        await this.xdeWeldableJoint.WeldAsync();
                    }

                    await scene.ReleaseLock();
                }
                else if (this.jointType == JointType.Hinge)
                {
                    await this.xdeHingeJoint.WeldAsync(true);
                }
                else if (this.jointType == JointType.Prismatic)
                {
                    await this.xdePrismaticJoint.WeldAsync(true);
                }
                else if (this.jointType == JointType.Helical)
                {
                    await this.xdeHelicalJoint.WeldAsync(true);
                }
            }
        }

        /// <summary>
        /// Unweld the part
        /// </summary>
        public async void Unweld()
        {
            await this.UnweldAsync();
        }

        /// <summary>
        /// Unweld the part
        /// </summary>
        public async Task UnweldAsync()
        {
            if (config != null && config.isPrimary)
            {
                if (this.jointType == JointType.Weldable)
                {
                    await scene.AcquireLock();

                    // If already welded restore should parent and unweld part
                    if (await this.xdeWeldableJoint.WeldedAsync())
                    {
                        // Save collision status with parent and set part so it can not collide (needed to force uncollision)
                        await this.RestoreInteractionWithParentPartAsync();

                        // The child link is dropped before the physics unweld, so the part tree no
                        // longer treats this part as attached.
                        this.RemoveFromChildrenPartsOfParent();

                        await this.xdeWeldableJoint.UnweldAsync();
                    }

                    await scene.ReleaseLock();
                }
                else if (this.jointType == JointType.Hinge)
                {
                    await this.xdeHingeJoint.WeldAsync(false);
                }
                else if (this.jointType == JointType.Prismatic)
                {
                    await this.xdePrismaticJoint.WeldAsync(false);
                }
                else if (this.jointType == JointType.Helical)
                {
                    await this.xdeHelicalJoint.WeldAsync(false);
                }
                else if (this.jointType == JointType.NoJoint)
                {
                    this.transform.SetParent(initialParent);
                }
            }
        }

        /// <summary>
        /// Unweld and reweld, should use for weldable part (ie part fix by a joint to other parts)
        /// </summary>
        public async void Reweld(Transform parent)
        {
            await this.ReweldAsync(parent);
        }

        /// <summary>
        /// Unweld and reweld, should use for weldable part (ie part fix by a joint to other parts)
        /// </summary>
        public async Task ReweldAsync(Transform parent)
        {
            if (config != null && config.isPrimary)
            {
                if (this.jointType == JointType.Weldable)
                {
                    await scene.AcquireLock();

                    // The old parent's modes are restored and the child link is dropped before any
                    // new link is made, so the old parent tree does not stay uncollidable with
                    // this part.
                    await this.RestoreInteractionWithParentPartAsync();
                    this.RemoveFromChildrenPartsOfParent();

                    XdeAsbPart parentPart = parent?.GetComponent<XdeAsbPart>();

                    if (parentPart != null)
                    {
                        // A false result means the new parent is a descendant of this part.
                        // Nothing is welded in that case, and the part is left unlinked with its
                        // old modes restored.
                        if (this.AddToChildrenPartsOfParent(parentPart))
                        {
                            if (await this.xdeWeldableJoint.WeldedAsync())
                            {
                                this.SaveInteractionsWithParentParts(parentPart);
                                await this.SetInteractionWithParentPartAsync(CollisionMode.NONE, parent.GetComponent<XdeAsbPart>());
                                await this.xdeWeldableJoint.ReweldAsync(parent.GetComponent<XdeRigidBody>());
                            }
                            else
                            {
                                await SetParentBodyAsync(parent);
                                // The weld runs after reparenting, so WeldAsync links this part
                                // under the new parent and saves that parent's modes.
                                await WeldAsync(); // first reparent to be consistent
                            }
                        }
                    }
                    else
                    {
                        if (await this.xdeWeldableJoint.WeldedAsync())
                        {
                            // Restore uncollision with parent after reweld with new parent
                            if (parent != null)
                                await this.xdeWeldableJoint.ReweldAsync(parent.GetComponent<XdeRigidBody>());
                            else
                                await this.xdeWeldableJoint.ReweldAsync(null);
                        }
                        else
                        {
                            await SetParentBodyAsync(parent);
                            await WeldAsync(); // first reparent to be consistent
                        }

                        await this.SetInteractionWithParentPartAsync(CollisionMode.NONE);
                    }

                    await scene.ReleaseLock();
                }
                else if (this.jointType == JointType.NoJoint)
                {
                    if (parent == null)
                        this.transform.SetParent(initialParent);
                    else
                        this.transform.SetParent(parent);
                }
            }
        }

        /// <summary>
        /// Add this part to this parent part or findparent part and add it to childrens parts of this parent part
        /// </summary>
        /// <param name="part">Parent part of this (optional)</param>
        /// <returns>True if no deadlock, false otherwise</returns>
        public bool AddToChildrenPartsOfParent(XdeAsbPart part = null)
        {
            // When an explicit parent is given and already lists this part, control falls to the
            // else branch, which checks the parent from GetParentPart instead.
            if (part != null && !part.childrenParts.Contains(this))
            {
                // Check no parent-child part deadlock
                if (IsPartDescendants(part))
                    return false;

                part.childrenParts.Add(this);
                return true;
            }
            else
            {
                XdeAsbPart parent = this.GetParentPart();
                if (parent != null)
                {
                    // Check no parent-child part deadlock
                    if (IsPartDescendants(parent))
                        return false;

                    if (!parent.childrenParts.Contains(this))
                        parent.childrenParts.Add(this);
                    return true;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Check if this part is descendant of part
        /// </summary>
        /// <param name="part">Part to check if its one of descendant of this part</param>
        /// <returns>True if the given part is a descendant of this part, false otherwise</returns>
        public bool IsPartDescendants(XdeAsbPart part)
        {
            // This search is a depth-first walk down childrenParts and assumes the tree has no
            // cycles; the add methods refuse links that would create one.
            if (this.childrenParts.Count == 0)
                return false;

            if (this.childrenParts.Contains(part))
                return true;

            foreach (XdeAsbPart currentPart in this.childrenParts)
            {
                if (currentPart.IsPartDescendants(part))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Remove this part from children parts of its parent part (it's done automatically during Awake and OnDestroy functions)
        /// </summary>
        private void RemoveFromChildrenPartsOfParent()
        {
            XdeAsbPart parent = this.GetParentPart();
            if (parent != null)
            {
                parent.childrenParts.Remove(this);
            }
        }

        /// <summary>
        /// Find the root of the parent part tree of this part and set the collision mode between this part tree and that tree
        ///! You should have called SaveInteractionsWithParentParts and use RestoreInteractionWithParentPart after calling this function
        /// </summary>
        /// <param name="interaction">Collision mode to set</param>
        /// <param name="parent">Potential XDE Asb part parent of this part</param>
        private async Task SetInteractionWithParentPartAsync(CollisionMode interaction, XdeAsbPart parent = null)
        {
            if (this.RigidBody == null || this.scene == null)
                return;

            if (parent == null)
                parent = this.GetParentPart();

            // Get the root
            if (parent != null)
            {
                XdeAsbPart newRoot;
                // Move to parent until root
                do
                {
                    newRoot = parent;
                    parent = newRoot.GetParentPart();
                } while (parent != null && parent != this);

                // This part is passed as the part whose subtree is skipped, so its own groups are
                // never set against themselves.
                await SetInteractionWithRootPartAsync(interaction, newRoot, this);
            }
        }

        /// <summary>
        /// Set recursively, for this part and its children parts, the collision mode with the tree of the given root part
        ///! You should have called SaveInteractionsWithParentParts and use RestoreInteractionWithParentPart after calling this function
        /// </summary>
        /// <param name="interaction">Collision mode to set</param>
        /// <param name="root">Root part of the parent part tree</param>
        /// <param name="parentLink">Part whose tree is skipped</param>
        private async Task SetInteractionWithRootPartAsync(CollisionMode interaction, XdeAsbPart root, XdeAsbPart parentLink)
        {
            if (this.RigidBody == null || this.scene == null)
                return;

            if (root != null)
            {
                await scene.AcquireLock();

                await SetInteractionAsync(root, interaction, parentLink);

                XdeAsbPart[] childrenParts = this.childrenParts.ToArray();
                List<Task> tasks = new List<Task>();
                foreach (XdeAsbPart childPart in childrenParts)
                {
                    if (childPart != null)
                    {
                        tasks.Add(childPart.SetInteractionWithRootPartAsync(interaction, root, parentLink));
                    }
                }

                await Task.WhenAll(tasks);

                await scene.ReleaseLock();
            }
        }

        /// <summary>
        /// Find the root of the parent part tree of this part and restore the saved collision modes with that tree
        /// </summary>
        /// <param name="parent">Potential XDE Asb part parent of this part</param>
        private async Task RestoreInteractionWithParentPartAsync(XdeAsbPart parent = null)
        {
            if (this.RigidBody == null || this.scene == null || this.ruleSet == null)
                return;

            if (parent == null)
                parent = this.GetParentPart();

            // Get the root
            if (parent != null)
            {
                XdeAsbPart newRoot;
                // Move to parent until root
                do
                {
                    newRoot = parent;
                    parent = newRoot.GetParentPart();
                } while (parent != null && parent != this);

                await RestoreInteractionWithRootPartAsync(newRoot, this);
            }
        }

        /// <summary>
        /// Restore recursively, for this part and its children parts, the saved collision modes with the tree of the given root part
        /// </summary>
        /// <param name="root">Root part of the parent part tree</param>
        /// <param name="parentLink">Part whose tree is skipped</param>
        private async Task RestoreInteractionWithRootPartAsync(XdeAsbPart root, XdeAsbPart parentLink)
        {
            if (this.RigidBody == null || this.scene == null || this.ruleSet == null)
                return;

            if (root != null)
            {
                await scene.AcquireLock();

                await RestoreInteractionAsync(root, parentLink);

                XdeAsbPart[] childrenParts = this.childrenParts.ToArray();
                List<Task> tasks = new List<Task>();
                foreach (XdeAsbPart childPart in childrenParts)
                {
                    if (childPart != null)
                    {
                        tasks.Add(childPart.RestoreInteractionWithRootPartAsync(root, parentLink));
                    }
                }

                await Task.WhenAll(tasks);

                await scene.ReleaseLock();
            }
        }

        /// <summary>
        /// Save the initial collision modes with parent parts
        /// </summary>
        /// <param name="parentPart">Potential XDE Asb part parent of this part</param>
        private void SaveInteractionsWithParentParts(XdeAsbPart parentPart = null)
        {
            this.initialInteractionsWithParents = new Dictionary<XdeAsbPart, CGInfo[]>();

            if (parentPart == null)
            {
                parentPart = this.GetParentPart();
            }

            // Get the root
            if (parentPart != null)
            {
                XdeAsbPart parent = null;
                // Move to parent until root
                do
                {
                    parent = parentPart;
                    parentPart = parent.GetParentPart();
                } while (parentPart != null && parentPart != this);

                if (parent != null && parent.RigidBody != null)
                {
                    SaveInteractionsWithParentParts(parent, ref this.initialInteractionsWithParents, this);
                }
            }
        }

        /// <summary>
        /// Get collision modes of this part and part children parts with others parts
        /// </summary>
        /// <param name="rootPart">Root of the collision modes</param>
        /// <param name="interactions">Dictionary where are saved initial collision modes</param>
        /// <param name="noGo">XDE Asb part link to this part</param>
        private void SaveInteractionsWithParentParts(XdeAsbPart rootPart, ref Dictionary<XdeAsbPart, CGInfo[]> interactions, XdeAsbPart noGo)
        {
            // Do not put any interaction if the other part doesn't have any collision group or ...
            if (rootPart != null && rootPart.RigidBody != null && ruleSet != null && this.RigidBody != null)
            {
                // The array is sized for every pair of root group and own group, so a null group
                // leaves a null entry rather than shrinking the array; for 2 root groups and 3 own
                // groups it holds 6 entries, and entry 4 pairs root group 1 with own group 1.
                CGInfo[] cgInfos = new CGInfo[this.RigidBody.collisionGroups.Count * rootPart.RigidBody.collisionGroups.Count];
                int index = 0;
                foreach (XdeCollisionGroup group in rootPart.RigidBody.collisionGroups)
                {
                    foreach(XdeCollisionGroup cGroup in this.RigidBody.collisionGroups)
                    {
                        if (group != null && cGroup != null)
                        {
                            CollisionMode mode = ruleSet.GetMode(group, cGroup);
                            cgInfos[index] = new CGInfo(mode, group, cGroup);
                        }
                        else
                        {
                            cgInfos[index] = null;
                        }
                        index++;
                    }
                }

                if (interactions.ContainsKey(rootPart))
                    interactions[rootPart] = cgInfos;
                else
                    interactions.Add(rootPart, cgInfos);

                XdeAsbPart[] childrenParts = rootPart.childrenParts.ToArray();
                for (int i = 0; i < childrenParts.Length; i++)
                {
                    if (childrenParts[i] != null && childrenParts[i] != noGo)
                    {
                        SaveInteractionsWithParentParts(childrenParts[i], ref interactions, noGo);
                    }
                }

                // Each child part gets its own saved modes against the same root tree, so it can
                // restore them later when the whole subtree is unwelded together.
                foreach (XdeAsbPart childPart in this.childrenParts)
                {
                    if (childPart.initialInteractionsWithParents == null)
                        childPart.initialInteractionsWithParents = new Dictionary<XdeAsbPart, CGInfo[]>();
                    childPart.SaveInteractionsWithParentParts(rootPart, ref childPart.initialInteractionsWithParents, noGo);
                }
            }
        }

        /// <summary>
        /// Set collision mode between the current part and all children parts tree except noGo tree
        /// </summary>
        /// <param name="root">Root of the collision mode we want to set</param>
        /// <param name="interaction">Mode to set recursively between rigidbodies groups</param>
        /// <param name="noGo">Part which don't go to node</param>
        private async Task SetInteractionAsync(XdeAsbPart root, CollisionMode interaction, XdeAsbPart noGo = null)
        {
            if (root == null || root.RigidBody == null || this.RigidBody == null || ruleSet == null)
                return;

            // Apply uncollidable interaction
            if (IsInteractionSetupNeededWith(root))
            {
                foreach (XdeCollisionGroup groupA in root.RigidBody.collisionGroups)
                {
                    foreach (XdeCollisionGroup groupB in this.RigidBody.collisionGroups)
                    {
                        await ruleSet.SetInteractionModeAsync(groupA, groupB, interaction);
                    }
                }
            }

            XdeAsbPart[] childrenParts = root.childrenParts.ToArray();
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < childrenParts.Length; i++)
            {
                if (childrenParts[i] != null && childrenParts[i] != noGo)
                {
                    tasks.Add(SetInteractionAsync(childrenParts[i], interaction, noGo));
                }
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Restore collision modes with other children parts tree
        /// </summary>
        /// <param name="root">Part to restore and which children part tree need to be restored too except noGo tree</param>
        /// <param name="noGo">Part which don't go to restore</param>
        private async Task RestoreInteractionAsync(XdeAsbPart root, XdeAsbPart noGo = null)
        {
            if (root == null || root.RigidBody == null || this.RigidBody == null || ruleSet == null)
                return;

            if (IsInteractionSetupNeededWith(root))
            {
                if (initialInteractionsWithParents.ContainsKey(root))
                {
                    CGInfo[] interactions = initialInteractionsWithParents[root];
                    foreach (CGInfo interaction in interactions)
                    {
                        // Saved NONE modes are skipped, so a pair that was already uncollidable
                        // before welding stays uncollidable when it is restored.
                        if (interaction != null && interaction.groupA != null && interaction.groupB != null && interaction.mode != CollisionMode.NONE)
                        {
                            await ruleSet.SetInteractionModeAsync(interaction.groupA, interaction.groupB, interaction.mode);
                        }
                    }
                }
            }

            XdeAsbPart[] childrenParts = root.childrenParts.ToArray();
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < childrenParts.Length; i++)
            {
                if (childrenParts[i] != null && childrenParts[i] != noGo)
                {
                    tasks.Add(RestoreInteractionAsync(childrenParts[i], noGo));
                }
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Set part at initial transformation
        /// </summary>
        public async void SetAtInitialPosition()
        {
            await this.SetAtInitialPositionAsync();
        }

        /// <summary>
        /// Set part at initial transformation
        /// </summary>
        public async Task SetAtInitialPositionAsync()
        {
            grabbable = initialGrabbable;

            // While simulating, the part is reset through the physics joint. Outside simulation,
            // the joint's saved settings and the local transform are written back directly.
            if (jointType == JointType.Weldable || this.jointType == JointType.Free)
            {
                //Check if it is a distributed simulation
                if (config != null && config.isPrimary)
                {
                    // During simulation
                    if (scene != null && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await scene.AcquireLock();
                        
                        await this.SetVelocityAsync(this.initialVelocity);
                        await this.UnweldAsync();
                        // The part is unwelded before reparenting, because SetParentBodyAsync
                        // ignores welded parts.
                        if (initialXdeParent != null)
                            await SetParentBodyAsync(initialXdeParent.transform);
                        else
                            await SetParentBodyAsync(null);
                        if (xdeWeldableJoint && initialWeldedAtStart)
                            await this.WeldAsync();
                        // The displacement is set last because initialDisp is relative to the
                        // parent body restored just above.
                        await this.SetDisplacementAsync(initialDisp);

                        await scene.ReleaseLock();
                    }
                    else
                    {
                        //Reset/unlock collision status
                        await this.RestoreInteractionWithParentPartAsync();
                
                        this.RemoveFromChildrenPartsOfParent();
                
                        // Restore state setup while editing the scene
                        if (xdeWeldableJoint)
                        {
                            xdeWeldableJoint.parentBody = initialXdeParent;
                            xdeWeldableJoint.weldAtStart = initialWeldedAtStart;
                            xdeWeldableJoint.initialVelocity = initialVelocity;
                        }
                        else if (xdeFreeJoint)
                        {
                            xdeFreeJoint.parentBody = initialXdeParent;
                            xdeFreeJoint.velocity = initialVelocity;
                        }
                
                        //Restore part transform
                        this.initialLocalDisp.ToTransformLocal(this.transform);
                
                        // Set link state
                        if (this.AddToChildrenPartsOfParent())
                        {
                            this.SaveInteractionsWithParentParts();
                            await this.SetInteractionWithParentPartAsync(CollisionMode.NONE);
                        }
                    }
                }
            }
            else if (jointType == JointType.NoJoint)
            {
                if (initialParent != null)
                    await this.SetParentBodyAsync(initialParent.transform);
                else
                    await this.SetParentBodyAsync(null);

                this.initialLocalDisp.ToTransformLocal(this.transform);
            }
            else if (jointType == JointType.Hinge)
            {
                if (config != null && config.isPrimary)
                {
                    if (scene != null && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await scene.AcquireLock();

                        await this.xdeHingeJoint.WeldAsync(false);
                        await this.xdeHingeJoint.SetVelocityAsync(this.initialUnitVelocity);
                        await this.xdeHingeJoint.SetPositionAsync(this.initialInitialAngle);
                        await this.xdeHingeJoint.WeldAsync(initialWeldedAtStart);

                        await scene.ReleaseLock();
                    }
                    else
                    {
                        this.initialLocalDisp.ToTransformLocal(this.transform);
                        this.xdeHingeJoint.referenceAngle = this.initialReferenceAngle; 
                        this.xdeHingeJoint.initialAngle = this.initialInitialAngle;
                        this.xdeHingeJoint.weldedAtStart = this.initialWeldedAtStart;
                        this.xdeHingeJoint.initialVelocity = this.initialUnitVelocity;
                    }
                }
            }
            else if (jointType == JointType.Prismatic)
            {
                if (config != null && config.isPrimary)
                {
                    if (scene != null && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await scene.AcquireLock();

                        await this.xdePrismaticJoint.WeldAsync(false);
                        await this.xdePrismaticJoint.SetVelocityAsync(this.initialUnitVelocity);
                        await this.xdePrismaticJoint.SetPositionAsync(this.initialInitialAngle);
                        await this.xdePrismaticJoint.WeldAsync(initialWeldedAtStart);

                        await scene.ReleaseLock();
                    }
                    else
                    {
                        this.initialLocalDisp.ToTransformLocal(this.transform);
                        this.xdePrismaticJoint.referencePosition = this.initialReferenceAngle;
                        this.xdePrismaticJoint.initialPosition = this.initialInitialAngle;
                        this.xdePrismaticJoint.weldedAtStart = this.initialWeldedAtStart;
                        this.xdePrismaticJoint.initialVelocity = this.initialUnitVelocity;
                    }
                }
            }
            else if (jointType == JointType.Helical)
            {
                if (config != null && config.isPrimary)
                {
                    if (scene != null && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await scene.AcquireLock();

                        await this.xdeHelicalJoint.WeldAsync(false);
                        await this.xdeHelicalJoint.SetVelocityAsync(this.initialUnitVelocity);
                        await this.xdeHelicalJoint.SetPositionAsync(this.initialInitialAngle);
                        await this.xdeHelicalJoint.WeldAsync(initialWeldedAtStart);

                        await scene.ReleaseLock();
                    }
                    else
                    {
                        this.initialLocalDisp.ToTransformLocal(this.transform);
                        this.xdeHelicalJoint.referenceAngle = this.initialReferenceAngle;
                        this.xdeHelicalJoint.initialAngle = this.initialInitialAngle;
                        this.xdeHelicalJoint.weldedAtStart = this.initialWeldedAtStart;
                        this.xdeHelicalJoint.initialVelocity = this.initialUnitVelocity;
                    }
                }
            }
            else if (jointType == JointType.Fixed)
            {
                // Fixed and mapped parts are only reset while editing or when there is no scene
                // manager; during simulation they are left as they are.
                if (config != null && config.isPrimary && (sceneManager == null || sceneManager.SimulationState == SIMULATION_STATE.INACTIVE))
                    this.initialLocalDisp.ToTransformLocal(this.transform);
            }
            else if (jointType == JointType.Mapped)
            {
                if (config != null && config.isPrimary && (sceneManager == null || sceneManager.SimulationState == SIMULATION_STATE.INACTIVE))
                {
                    this.initialLocalDisp.ToTransformLocal(this.transform);
                    this.xdeMappedJoint.referencePosition = (float)this.initialReferenceAngle;
                }
            }
            else if (jointType == JointType.Ball)
            {
                if (config != null && config.isPrimary)
                {
                    if (scene != null && sceneManager != null && sceneManager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await scene.AcquireLock();

                        await this.xdeBallJoint.SetVelocitiesAsync(this.initialBallVelocity);
                        await this.xdeBallJoint.SetPositionAsync(UnityEngine.Quaternion.identity);

                        await scene.ReleaseLock();
                    }
                    else
                    {
                        this.initialLocalDisp.ToTransformLocal(this.transform);
                        this.xdeBallJoint.initialVelocity = this.initialBallVelocity;
                    }
                }
            }

            

            isPlaced = false;

            if (this.assignedKeypoint != null)
            {
                if (this.assignedKeypoint.assignedInterestPoint != null)
                    this.assignedKeypoint.assignedInterestPoint = null;
                if (this.assignedKeypoint.isUsed)
                    this.assignedKeypoint.isUsed = false;
                this.assignedKeypoint = null;
            }

            this.reachedKeypoint = null;

            manipulators.Clear();
            // Resetting to the initial position also clears the history saved for each step, so
            // earlier steps can no longer be restored.
            statesHistory.Clear();
        }

        /// <summary>
        /// Save initial interactions between collision groups of this part and the other collision groups of the scene
        /// </summary>
        private void SaveInitialInteractions()
        {
            if (this.RigidBody != null)
            {
                this.SaveInteractionsWithParentParts();
                initialInteractions.Clear();

                if (this.ruleSet == null)
                {
                    Debug.LogWarning("Ruleset not present in scene, add one and check if scene should be converted to use collision groups");
                    return;
                }

                var ruleSetGroups = this.ruleSet.UniqueGroups;

                foreach (var group in this.RigidBody.collisionGroups)
                {
                    var colors = new List<CollisionMode>(ruleSetGroups.Count);

                    foreach (var otherGroups in ruleSetGroups)
                    {
                        colors.Add(this.ruleSet.GetMode(group, otherGroups));
                    }

                    initialInteractions.Add(colors);
                }
            }
        }

        /// <summary>
        /// Restore initial interactions between collision groups, setting collision modes with parent to none
        /// </summary>
        public async void RestoreInitialInteractions()
        {
            await this.RestoreInitialInteractionsAsync(true);
        }

        /// <summary>
        /// Restore initial interactions between collision groups
        /// </summary>
        /// <param name="setInteractionsWithParentToNone">Specify if collision modes with parent should be set to none or not (collide) during restoration </param>
        public async void RestoreInitialInteractions(bool setInteractionsWithParentToNone)
        {
            await this.RestoreInitialInteractionsAsync(setInteractionsWithParentToNone);
        }

        /// <summary>
        /// Restore initial interactions between collision groups
        /// </summary>
        public async Task RestoreInitialInteractionsAsync()
        {
            await this.RestoreInitialInteractionsAsync(false);
        }

        /// <summary>
        /// Restore initial interactions between collision groups
        /// </summary>
        /// <param name="setInteractionsWithParentToNone">Specify if collision modes with parent should be set to none or not (collide) during restoration </param>
        public async Task RestoreInitialInteractionsAsync(bool setInteractionsWithParentToNone)
        {
            if (this.RigidBody != null && this.ruleSet != null)
            {
                var ruleSetGroups = this.ruleSet.UniqueGroups;

                // The saved mode lists are indexed to match the rigid body's collision group list
                // and the rule set's unique groups. That holds only if neither list has changed
                // since the modes were saved.
                for (var gi = 0; gi < initialInteractions.Count; gi++)
                {
                    var modes = initialInteractions[gi];
                    var group = RigidBody.collisionGroups[gi];

                    var myId = this.ruleSet.GroupId(group);

                    // A group unknown to the rule set (negative id) is left alone.
                    if (myId >= 0)
                    {
                        for (var i = 0; i < ruleSetGroups.Count; i++)
                        {
                            await this.ruleSet.SetInteractionModeAsync(myId, i, modes[i]);
                        }
                    }
                }

                if (setInteractionsWithParentToNone)
                {
                    await this.SetInteractionWithParentPartAsync(CollisionMode.NONE);
                }
            }
        }
        
        /// <summary>
        /// Indicates if null, or one of parts has a null collision group or one part do not have a  MeshCollider
        /// </summary>
        /// <param name="part">Part to check</param>
        /// <returns></returns>
        private bool IsInteractionSetupNeededWith(XdeAsbPart part)
        {
            // A group list holding just one null entry is treated as having no groups.
            if (this.RigidBody == null || part == null || part.RigidBody == null 
                || RigidBody.collisionGroups == null || (RigidBody.collisionGroups.Count == 1 && RigidBody.collisionGroups[0] == null)
                || part.RigidBody.collisionGroups == null || (part.RigidBody.collisionGroups.Count == 1 && part.RigidBody.collisionGroups[0] == null)
                || GetComponentInChildren<XdeMeshCollider>() == null || part.GetComponentInChildren<XdeMeshCollider>() == null)
                return false;
            return true;
        }

        /// <summary>
        /// Structure to save current/initial state of a part in its StatesHistory / When the part needs to be moved
        /// </summary>
		public struct XdeAsbPartState
        {
            public Displacement disp; //< Displacement
            public Displacement worldDisp; //< World displacement
            public Transform parentHierachy; //< Hierarchic parent
            public XdeRigidBody parentXde; //< XDE parent
            public double jointPosition; //< Position of XDE joint
            public bool welded; //< Indicates if the part is or not welded to its XDE parent
        }
    }
}
