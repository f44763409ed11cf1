/*
 * Base component for XDE joints. It holds the parent and child bodies, the constraint stiffness
 * and damping, and the reduction settings read by graph analysis. Subclasses hand in their joint
 * component through Register, after which Joint, JointComponent and UnityComponent expose it. In
 * the editor outside play mode, enabling or disabling a joint marks XdeGraphAnalysis dirty and
 * bumps its configuration. The pick-axis Inspector button works through a static event that other
 * code subscribes to.
 */
using UnityEngine;
using System;

using xde.client.core;
using xde.unity.math;
using UnityEngine.Serialization;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("")]
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    public class XdeJoint : XdeBehaviour
    {
        private IJointComponent m_joint;

        [HideInInspector]
        public XdeRigidBody childBody;
        [FormerlySerializedAs("connectedBody")]
        public XdeRigidBody parentBody;

        /// <summary>
        /// -1 means no value has been assigned. OnEnable resets graphConfigurationVersion to -1.
        /// </summary>
        [System.NonSerialized]
        public int cycleId = -1;

        [System.NonSerialized]
        public int graphConfigurationVersion = -1;

#pragma warning disable 67
        /// <summary>
        /// Static, so a single subscriber list is shared by every joint. Both pick-axis methods
        /// below do nothing useful while the list is empty.
        /// </summary>
        public static event RegisterAxis OnRegisterPickAxisCallback;
#pragma warning restore 67

        /// <summary>
        /// These initializers apply when the object is created. Reset, which Unity runs when the
        /// component is added or reset, sets all four values to 1e16 instead.
        /// </summary>
        [HideInInspector]
        [Tooltip("transitive stiffness of the constraint violation")]
        public double transStiffness = 1e14;

        [HideInInspector]
        [Tooltip("rotational stiffness of the constraint violation")]
        public double rotStiffness = 1e12;

        [HideInInspector]
        [Tooltip("transitive damping of the constraint violation")]
        public double transDamping = 2e7;

        [HideInInspector]
        [Tooltip("rotational damping of the constraint violation")]
        public double rotDamping = 2e6;

        [HideInInspector]
        public ReductionMode reductionMode;

        public virtual bool IsAlwaysReduced()
        {
            return true;
        }

        public virtual bool HasReducedFeatures()
        {
            return false;
        }

        /// <summary>
        /// Decision order is: a subclass that is always reduced wins, then a decided
        /// ReductionStatus, then reductionMode. For example, a hinge with status UNDECIDED and mode
        /// AUTO gives false, because only REDUCED counts.
        /// </summary>
        public bool IsReduced
        {
            get
            {
                if(IsAlwaysReduced())
                {
                    return true;
                }

                if(ReductionStatus != ReductionStatus.UNDECIDED)
                {
                    return ReductionStatus == ReductionStatus.REDUCED;
                }

                return reductionMode == ReductionMode.REDUCED;
            }
        }

        /// <summary>
        /// True unless reductionMode is NOT_REDUCED, so AUTO counts as reducible. Always-reduced
        /// joints are reducible regardless of the mode.
        /// </summary>
        public bool CanBeReduced
        {
            get { return IsAlwaysReduced() || !(reductionMode == ReductionMode.NOT_REDUCED); }
        }

        [System.NonSerialized]
        public bool reductionIssue;

        [System.NonSerialized]
        public bool cyclePresent;

        [System.NonSerialized]
        public bool geometryIssue;

        /// <summary>
        /// Dereferences m_joint, so reading this before Register has run throws a
        /// NullReferenceException.
        /// </summary>
        public Joint Joint
        {
            get { return m_joint.Joint; }
        }

        /// <summary>
        /// Subclasses that support resolving override this method. The base version logs an error
        /// naming the concrete type and returns null.
        /// </summary>
        public virtual xde.client.IClientComponent GetClientComponentForResolve()
        {
            Debug.LogError("This method should not be called " + this.GetType().ToString());
            return null;
        }

        public IJointComponent JointComponent
        {
            get { return m_joint; }
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_joint; }
        }

        /// <summary>
        /// Lazily fills childBody from the same GameObject. RelPosition reads the field directly,
        /// so it sees null until this getter or Reset has run.
        /// </summary>
        public XdeRigidBody ChildBody
        {
            get
            {
                if(childBody == null)
                {
                    childBody = GetComponent<XdeRigidBody>();
                }
                return childBody;
            }
        }

        public ReductionStatus ReductionStatus { get; set; }

        /// <summary>
        /// graphConfigurationVersion is reset on every enable. The graph analysis is marked dirty
        /// only in edit mode.
        /// </summary>
        void OnEnable()
        {
            graphConfigurationVersion = -1;
            if (Application.isEditor && !Application.isPlaying)
            {
                XdeGraphAnalysis.SetDirty();
                XdeGraphAnalysis.BumpConfiguration();
            }
        }

        protected void OnDisable()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                XdeGraphAnalysis.SetDirty();
                XdeGraphAnalysis.BumpConfiguration();
            }
        }

        /// <summary>
        /// Sets all four gains to 1e16, overriding the field initializers, and AUTO lets IsReduced
        /// defer to ReductionStatus once it is decided.
        /// </summary>
        public void Reset()
        {
            reductionMode = ReductionMode.AUTO;
            transStiffness = 1E16d;
            rotStiffness = 1E16d;
            transDamping = 1E+16d;
            rotDamping = 1E+16d;
            childBody = GetComponent<XdeRigidBody>();
        }

        public virtual void Register(IJointComponent joint)
        {
            m_joint = joint;
        }

        /// <summary>
        /// Returns identity, the world frame, whenever EnabledInHierarchy rejects parentBody;
        /// otherwise it returns the parent's world pose.
        /// </summary>
        public Displacement ParentPosition
        {
            get
            {
                if (!XdeBehaviour.EnabledInHierarchy(parentBody))
                {
                    return Displacement.identity;
                }
                else
                {
                    return Displacement.FromTransformWorld(parentBody.transform);
                }
            }
        }

        /// <summary>
        /// Child pose expressed in the parent frame, computed as parent inverse times child. With
        /// no enabled parent this is the child's world pose, and with no child body it is identity.
        /// </summary>
        public Displacementd RelPosition
        {
            get
            {
                if (childBody == null)
                {
                    return Displacementd.identity;
                }

                Displacementd p = Displacementd.FromTransformWorld(childBody.transform);
                if (XdeBehaviour.EnabledInHierarchy(parentBody))
                {
                    p = Displacementd.FromTransformWorld(parentBody.transform).inverse * p;
                }

                return p;
            }
        }

        /// <summary>
        /// With subscribers, the button is enabled in edit mode. In play mode it is enabled only
        /// when an XdeScene exists and its simulation is INACTIVE.
        /// </summary>
        protected bool IsPickAxisButtonEnabled()
        {
            if (OnRegisterPickAxisCallback != null)
            {
                if (!Application.isPlaying) //wait for the play mode to get the manager
                {
                    return true;
                }

                XdeScene m = UnityEngine.Object.FindObjectOfType<XdeScene>();
                return (m != null && m.SimulationState == SIMULATION_STATE.INACTIVE);
            }

            return false;
        }

        protected void AddPickAxisButton()
        {
            if (OnRegisterPickAxisCallback != null)
            {
                OnRegisterPickAxisCallback(this);
            }
        }

        public delegate void RegisterAxis(XdeJoint j);
    }
}
