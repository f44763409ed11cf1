/*
 * Scene component for a single-axis rotational joint that keeps its settings in serialized fields
 * and forwards runtime changes to an injected UCHingeJoint. Most setters first write the local
 * field and then, when both the component and its client component exist, await the matching
 * component call. Without them the value is only kept locally, so edits made before a client
 * component exists still land in the fields. Saved simulation state comes back through ApplyState
 * or ApplySerializedState, which convert radians to degrees. A separate UCHingeJoint is built on
 * demand by GetComponentForResolve and is read through GetClientComponentForResolve.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;

using xde.client.core;

using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Joints/Xde Hinge Joint")]
    public class XdeHingeJoint : XdeUnitJoint, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        UCHingeJoint m_component;

        [Tooltip("Hinge center and axis are specified in this transform's space.")]
        public Transform configurationTransform;
        public Vector3 axis = Vector3.right;
        public Vector3 center = Vector3.zero;

        [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis = false;

        /// <summary>
        /// Angles in this class are in degrees: ApplyState fills referenceAngle and initialAngle
        /// from a position in radians, and Scale gives the degree-to-radian factor.
        /// </summary>
        public double referenceAngle = 0.0f;
        public double initialAngle = 0.0f;
        [Tooltip("[degree/s]")]
        public double initialVelocity = 0.0f;
        /// <summary>
        /// Setting any of the four use* flags makes HasReducedFeatures return true.
        /// </summary>
        [HideInInspector]
        public bool useMin = false;
        [HideInInspector]
        public float minValue = -180.0f;
        [HideInInspector]
        public bool useMax = false;
        [HideInInspector]
        public float maxValue = 180f;
        [HideInInspector]
        public bool useDamping = false;
        [HideInInspector]
        public float damping;
        [HideInInspector]
        public bool useFriction = false;
        [HideInInspector]
        public float friction;

        /// <summary>
        /// weldedAtStart is the serialized setting and welded is the live state. Register copies
        /// weldedAtStart into welded, and WeldAsync changes welded later.
        /// </summary>
        public bool weldedAtStart;
        bool welded;

        /// <summary>
        /// Zenject calls this after injection. The component is registered, and base Register
        /// stores it as the joint component, only when this behaviour is enabled in the hierarchy.
        /// welded is seeded in either case.
        /// </summary>
        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                Register(m_component);
            }
            welded = weldedAtStart;
        }

        public UCHingeJoint Component
        {
            get { return m_component; }
        }

        /// <summary>
        /// Returning false makes XdeJoint.IsReduced fall through to ReductionStatus or
        /// reductionMode instead of always reporting reduced.
        /// </summary>
        public override bool IsAlwaysReduced()
        {
            return false;
        }

        public override bool HasReducedFeatures()
        {
            return (useMin || useMax || useDamping || useFriction);
        }

        /// <summary>
        /// Runs the XdeJoint Reset, which sets the reduction mode, gains and child body, and then
        /// points configurationTransform at this object's own transform.
        /// </summary>
        private new void Reset()
        {
            base.Reset();
            configurationTransform = this.gameObject.transform;
        }

        new private void OnDisable()
        {
            base.OnDisable();
        }

        public override bool Welded
        {
            get
            {
                if (!HasComponent)
                {
                    return weldedAtStart;
                }
                return welded;
            }
        }

        /// <summary>
        /// Without a client component only the start setting changes, and the Welded getter then
        /// reports it. Otherwise the live flag is set before the awaited weld or unweld call, so it
        /// already holds the new value while that call is pending.
        /// </summary>
        public override async Task WeldAsync(bool value)
        {
            if(!HasComponent)
            {
                weldedAtStart = value;
                return;
            }

            welded = value;
            if(value)
            {
                await m_component.Weld();
            }
            else
            {
                await m_component.Unweld();
            }
        }

        /// <summary>
        /// Checks only m_component, not its client component, and keeps no local copy of the
        /// position; SetVelocityAsync below works the same way.
        /// </summary>
        public override async Task SetPositionAsync(double value)
        {
            if(m_component == null)
            {
                return;
            }
            await m_component.SetPosition(value);
        }

        public override async Task SetVelocityAsync(double value)
        {
            if(m_component == null)
            {
                return;
            }
            await m_component.SetVelocity(value);
        }

        /// <summary>
        /// friction is narrowed to float and stored even when no component exists.
        /// </summary>
        public override async Task SetDryFrictionLimitAsync(double value)
        {
            friction = (float)value;
            if (HasComponent)
            {
                await m_component.ClientComponent.call_setDryFrictionLimitAsync(value);
            }
        }

        /// <summary>
        /// With no component, ok is true and the request is accepted locally. When the call returns
        /// false, useMin is set to the opposite of value: requesting true and getting false leaves
        /// useMin false. SetUseMaxAsync behaves the same way.
        /// </summary>
        public override async Task<bool> SetUseMinAsync(bool value)
        {
            bool ok = HasComponent ? await m_component.SetUseMin(value) : true;
            useMin = ok ? value : !value;
            return ok;
        }

        /// <summary>
        /// A refused call leaves minValue unchanged, and SetMaxValueAsync does the same for
        /// maxValue.
        /// </summary>
        public override async Task<bool> SetMinValueAsync(float value)
        {
            bool ok = HasComponent ? await m_component.SetMinValue(value) : true;
            if(ok)
            {
                minValue = value;
            }
            return ok;
        }

        public override async Task<bool> SetUseMaxAsync(bool value)
        {
            bool ok = HasComponent ? await m_component.SetUseMax(value) : true;
            useMax = ok ? value : !value;
            return ok;
        }

        public override async Task<bool> SetMaxValueAsync(float value)
        {
            bool ok = HasComponent ? await m_component.SetMaxValue(value) : true;
            if (ok)
            {
                maxValue = value;
            }
            return ok;
        }

        private bool HasComponent
        {
            get { return Component != null && Component.ClientComponent != null; }
        }

        UCHingeJoint m_component_for_resolve;
        public UCHingeJoint ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        /// <summary>
        /// Each call replaces m_component_for_resolve with a new UCHingeJoint registered to this
        /// behaviour. GetClientComponentForResolve reads that instance, so this method must run
        /// first or the field is null.
        /// </summary>
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCHingeJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        /// <summary>
        /// Converts degrees to radians: 1 degree gives about 0.01745 rad.
        /// XdeJointDryFrictionControl divides by this value to turn a saved velocity back into
        /// degrees/s.
        /// </summary>
        public override float Scale { get { return Mathf.PI / 180; } }

        /// <summary>
        /// Only an object whose exact type is unit_joint_state is accepted; anything else returns
        /// false. The position sets both referenceAngle and initialAngle, so π rad gives 180 for
        /// both. Velocity becomes 0 when apply_velocity is false.
        /// </summary>
        public bool ApplyState(object o, bool apply_velocity)
        {
            if(o.GetType() == typeof(xde_types.core.unit_joint_state))
            {
                xde_types.core.unit_joint_state s = (xde_types.core.unit_joint_state)o;
                
                weldedAtStart = s.welded;
                referenceAngle = Mathf.Rad2Deg * s.position;
                initialAngle = Mathf.Rad2Deg * s.position;
                initialVelocity = apply_velocity ? (Mathf.Rad2Deg * s.velocity) : 0.0;
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// The boolean from ApplyState is discarded, and the return value is whatever deserialize
        /// returned for this offset.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            xde_types.core.unit_joint_state js = new xde_types.core.unit_joint_state();

            int output = xde_types.core.xde_unit_joint_state.deserialize(src,ref js, offset);

            this.ApplyState(js, apply_velocity);

            return output;
        }
    }
}
