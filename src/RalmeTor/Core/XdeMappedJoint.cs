/*
 * Joint whose value is derived from a controlling unit joint by the linear map controlling * scale
 * * ConversionCoeff + offset. MinValue, MaxValue and InitialValue apply this map to the
 * controlling joint's limits and initial value. A negative scale swaps which limit becomes the
 * minimum. Scale and offset changes go to the server through the injected UCMappedJoint, and a
 * scale change takes its offset back from the server. ApplyState stores the server's reported
 * position in referencePosition. A separate resolve component is built on demand by
 * GetComponentForResolve.
 */
using System;
using UnityEngine;
using Zenject;
using System.Threading.Tasks;
using xde_types.core;
using xde.client;

namespace RalmeTor.Core
{

    /// <summary>
    /// A mapped joint is a joint coupled to unit joint. <para/>
    /// It adds the ability to perform kinematic constraints. <para/>
    /// Conversion from/to client <-> server is performed automatically - see @ref ustopo <para/>
    /// </summary>
    [AddComponentMenu("XDE/Joints/Xde Mapped Joint")]
    public class XdeMappedJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
    {

        /// <summary>
        /// Injected component. When it is null, the scale and offset setters change only the local
        /// fields.
        /// </summary>
        [Inject]
        Component.UCMappedJoint m_component;

        public xde_types.core.mapped_joint_type mappedType = xde_types.core.mapped_joint_type.HINGE;
        public Vector3 axis = Vector3.right;
        public XdeUnitJoint controllingJoint = null;
        [InspectorButtonAttribute("AddPickAxisButton", "IsPickAxisButtonEnabled")]
        public bool pickAxis = false;
        /// <summary>
        /// Multiplier on the controlling joint's value. A negative value reverses the direction and
        /// swaps the limits in MinValue and MaxValue.
        /// </summary>
        public float scale = 1.0f;
        [Tooltip("Joint center and axis are specified in this transform's space.")]
        public Transform configurationTransform = null;
        public Vector3 center;
        /// <summary>
        /// Added after scaling. SetScaleAsync overwrites it with the value the component returns.
        /// </summary>
        public float offset;
        /// <summary>
        /// Last position received through ApplyState, in degrees when mappedType is HINGE.
        /// </summary>
        public float referencePosition;

        /// <summary>
        /// register mappedjoint to clientcomponent
        /// </summary>
        [Inject]
        private void Register()
        {
            // Only objects enabled in the hierarchy are registered with the component and the base
            // joint.
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
        }

        public Component.UCMappedJoint Component
        {
            get { return m_component; }
        }

        private void Reset()
        {
            base.Reset();
            // After the base reset, joint center and axis default to this object's own transform.
            configurationTransform = gameObject.transform;
        }

        /// <summary>
        /// Example: a prismatic controller with minValue -0.1 and maxValue 0.2, scale -2 and a
        /// HINGE mapped type. Because scale is negative, maxValue 0.2 is picked. The coefficient is
        /// Rad2Deg (about 57.2958), giving about -22.92 + offset. A controller of any other type
        /// leaves controllingMin at 0, so the result is just offset.
        /// </summary>
        public float MinValue
        {
            get
            {
                if (controllingJoint == null)
                    return 0;

                float controllingMin = 0;
                if (controllingJoint as XdePrismaticJoint != null)
                {
                    var prism = controllingJoint as XdePrismaticJoint;
                    controllingMin = (scale >= 0 ? prism.minValue : prism.maxValue);
                }
                else if (controllingJoint as XdeHingeJoint != null)
                {
                    var rev = controllingJoint as XdeHingeJoint;
                    controllingMin = (scale >= 0 ? rev.minValue : rev.maxValue);
                }
                else if (controllingJoint as XdeHelicalJoint != null)
                {
                    var rev = controllingJoint as XdeHelicalJoint;
                    controllingMin = (scale >= 0 ? rev.minValue : rev.maxValue);
                }
                return controllingMin * scale * ConversionCoeff + offset;
            }
        }

        /// <summary>
        /// Mirrors MinValue. With the example above it picks -0.1 and gives about 11.46 + offset,
        /// so it stays above MinValue even with a negative scale.
        /// </summary>
        public float MaxValue
        {
            get
            {
                if (controllingJoint == null)
                    return 0;

                float controllingMax = 0;
                if (controllingJoint as XdePrismaticJoint != null)
                {
                    var prism = controllingJoint as XdePrismaticJoint;
                    controllingMax = (scale >= 0 ? prism.maxValue : prism.minValue);
                }
                else if (controllingJoint as XdeHingeJoint != null)
                {
                    var rev = controllingJoint as XdeHingeJoint;
                    controllingMax = (scale >= 0 ? rev.maxValue : rev.minValue);
                }
                else if (controllingJoint as XdeHelicalJoint != null)
                {
                    var rev = controllingJoint as XdeHelicalJoint;
                    controllingMax = (scale >= 0 ? rev.maxValue : rev.minValue);
                }
                return controllingMax * scale * ConversionCoeff + offset;
            }
        }

        /// <summary>
        /// Uses initialPosition for prismatic controllers and initialAngle for hinge and helical
        /// ones, with no limit swap, since only one value is mapped.
        /// </summary>
        public float InitialValue
        {
            get
            {
                if (controllingJoint == null)
                    return 0;

                double controllingValue = 0;
                if (controllingJoint as XdePrismaticJoint != null)
                {
                    var prism = controllingJoint as XdePrismaticJoint;
                    controllingValue = prism.initialPosition;
                }
                else if (controllingJoint as XdeHingeJoint != null)
                {
                    var rev = controllingJoint as XdeHingeJoint;
                    controllingValue = rev.initialAngle;
                }
                else if (controllingJoint as XdeHelicalJoint != null)
                {
                    var rev = controllingJoint as XdeHelicalJoint;
                    controllingValue = rev.initialAngle;
                }
                return (float)controllingValue * scale * ConversionCoeff + offset;
            }
        }

        /// <summary>
        /// Get the conversion coefficient of the unit controlling joint 
        /// to the transform of the mapped joint. 
        /// e.g. for a controlling hinge joint which controls a translated mapped joint, it will return pi/180
        /// </summary>
        public float ConversionCoeff
        {
            // The coefficient is 1 unless the mapped type and the controller type differ in kind.
            // For example, a hinge controller at 90 feeding a PRISMATIC mapped joint is multiplied
            // by Deg2Rad, giving about 1.5708 before scale and offset.
            get
            {
                float coeff = 1;
                if (mappedType == mapped_joint_type.HINGE && controllingJoint as XdePrismaticJoint != null)
                    coeff = Mathf.Rad2Deg;
                else if (mappedType == mapped_joint_type.PRISMATIC && controllingJoint as XdeHingeJoint != null)
                    coeff = Mathf.Deg2Rad;
                else if (mappedType == mapped_joint_type.PRISMATIC && controllingJoint as XdeHelicalJoint != null)
                    coeff = Mathf.Deg2Rad;
                return coeff;
            }
        }

        /// <summary>
        /// Sets the scale of the mapped joint (information is sent to server)
        /// </summary>
        /// <param name="newScale"></param>
        public async void SetScale(float newScale)
        {
            // Fire-and-forget wrapper, so callers cannot wait for the server reply. Use
            // SetScaleAsync to await it.
            await SetScaleAsync(newScale);
        }

        /// <summary>
        /// Sets the scale of the mapped joint (information is sent to server)
        /// </summary>
        /// <param name="newScale"></param>
        public async Task SetScaleAsync(float newScale)
        {
            // The scale is stored before the call, so it stays set locally even if there is no
            // component. The offset is replaced by the component's returned value, cast to float.
            this.scale = newScale;
            if (m_component != null)
                offset = (float)await m_component.SetScaleAsync(this.scale);
        }

        /// <summary>
        /// Sets the offset of the mapped joint (information is sent to server)
        /// </summary>
        /// <param name="newOffset"></param>
        public async void SetOffset(float newOffset)
        {
            await SetOffsetAsync(newOffset);
        }

        /// <summary>
        /// Sets the offset of the mapped joint (information is sent to server)
        /// </summary>
        /// <param name="newOffset"></param>
        public async Task SetOffsetAsync(float newOffset)
        {
            // The offset is stored locally first and then pushed to the component, if one is
            // injected.
            offset = newOffset;
            if (m_component != null)
                await m_component.SetOffsetAsync(offset);
        }

        #region ComponentForResolve

        public Component.UCMappedJoint ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        /// <summary>
        /// Reads from the component created by GetComponentForResolve, so that method must have run
        /// first.
        /// </summary>
        public override xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        public Component.IUnityEditorComponent GetComponentForResolve()
        {
            // Each call builds a fresh UCMappedJoint, separate from the injected m_component, and
            // replaces any earlier resolve component.
            m_component_for_resolve = new Component.UCMappedJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        private Component.UCMappedJoint m_component_for_resolve = null;

        #endregion
        #region XDE_STATE

        public bool ApplyState(object o, bool apply_velocity)
        {
            // Only a boxed double is accepted. Any other type returns false and leaves
            // referencePosition unchanged.
            if (o.GetType() == typeof(double))
            {
                // A HINGE value is converted from radians, so 1.5708 becomes about 90. A PRISMATIC
                // value is stored as is.
                var angleToDeg = (mappedType == mapped_joint_type.HINGE) ? Mathf.Rad2Deg : 1.0f;

                var angle = (double)o;

                this.referencePosition = (float)angle * angleToDeg;

                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            double angle = 0;

            // Here offset is the byte position parameter, not the joint's offset field. The
            // returned position points past the double so the caller can continue reading from
            // there.
            var o = xde_types.xde_double.deserialize(src, ref angle, offset);

            // The value passed is always a double, so ApplyState succeeds and its result is not
            // needed.
            this.ApplyState(angle, apply_velocity);

            return o;

        }

        #endregion

    }

}
