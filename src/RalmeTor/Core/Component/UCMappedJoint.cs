/*
 * Connects an XdeMappedJoint behaviour to a MappedJoint client component held in m_icc, whose
 * motion is driven by a reduced UnitJoint. Configure (play mode) and ConfigureInNoPlayMode (after
 * CreateInNoPlayModeAsync) both go through ConfigureInternal. ConfigureInternal expresses center
 * and axis in the parent body's frame and multiplies offset and reference position by JointScale.
 * ConfigureBehaviour, GetPosition and SetScaleAsync divide by that same factor, so values on the
 * behaviour side stay in the joint's own units. The async calls check m_icc first and return early
 * or return a plain value when it is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types.core;


namespace RalmeTor.Core.Component
{
    public class UCMappedJoint : UnityComponent<MappedJoint, XdeMappedJoint>, IJointComponent, IUnityEditorComponent
    {
        /// <summary>
        /// Exposes m_icc through its Joint base type for code that works with any joint component.
        /// </summary>
        public Joint Joint {  get { return m_icc; } }

        [Obsolete("Use ClientComponent instead")]
        public MappedJoint Client_component { get { return ClientComponent; } }

        /// <summary>
        /// The factor between behaviour units and server units. It is Deg2Rad (about 0.01745) when
        /// mappedType is the default value, and 1 for any other type. For example, with the default
        /// type an offset of 90 is sent as about 1.5708; with any other type it is sent as 90.
        /// </summary>
        public float JointScale
        {
            get
            {
                //Specific case where the mapped_joint does not follow the standard deg2rad rule, which is for the internal joints
                return m_behaviour.mappedType != default(mapped_joint_type) ? 1 : Mathf.Deg2Rad;
            }
        }

        /// <summary>
        /// Shared by the play-mode and edit-mode paths; playMode is only passed on to
        /// JointComponent.ConfigureJoint. The base joint is configured before the reduced check, so
        /// a non-reduced controlling joint throws after that step but before any mapped field is
        /// written.
        /// </summary>
        private void ConfigureInternal(UnitJoint controlling_joint, bool playMode)
        {
            JointComponent.ConfigureJoint(this, playMode);

            if (!controlling_joint.p_reduced)
                throw new Exception("Mapped Joint : controlling joint <" + controlling_joint.p_name + "> is not reduced");

            m_icc.controlling_joint = controlling_joint;

            // Without a configurationTransform, center and axis are taken as already relative to
            // the parent body. Only center is multiplied component-wise by the body's lossyScale:
            // center (1,0,0) with scale (2,2,2) becomes (2,0,0). Axis is copied unchanged.
            if (m_behaviour.configurationTransform == null)
            {
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_behaviour.center);
                }
                else
                {
                    m_icc.p_center = m_behaviour.center;
                }

                m_icc.p_axis = m_behaviour.axis;
            }
            else
            {
                Vector3 ws_axis = m_behaviour.configurationTransform.TransformDirection(m_behaviour.axis); // Trasformo axis da local-space a world-space
                Vector3 ws_center = m_behaviour.configurationTransform.TransformPoint(m_behaviour.center); // Trasformo center da local-space a world-space

                // InverseTransformPoint removes the body's scale, so it is multiplied back in to
                // match the branch above. The axis is only rotated by the inverse body rotation,
                // so it keeps its direction without picking up any scale. With no parent body,
                // both values stay in world space.
                if (m_behaviour.parentBody != null)
                {
                    m_icc.p_center = m_behaviour.parentBody.transform.InverseTransformPoint(ws_center);  // Trasformo center da world-space a body-space (relativo a body)
                    m_icc.p_center = Vector3.Scale(m_behaviour.parentBody.transform.lossyScale, m_icc.p_center);

                    m_icc.p_axis = Quaternion.Inverse(m_behaviour.parentBody.transform.rotation) * ws_axis; // Trasformo axis da world-space a body-space (relativo a body)
                }
                else
                {
                    m_icc.p_axis = ws_axis;
                    m_icc.p_center = ws_center;
                }
            }

            // Offset and reference position go through JointScale, while scale is copied as is,
            // because it relates the two joints rather than being a position.
            m_icc.p_mapped_type = m_behaviour.mappedType;
            m_icc.p_offset = JointScale * m_behaviour.offset;
            m_icc.p_reference_position = JointScale * m_behaviour.referencePosition;
            m_icc.p_scale = m_behaviour.scale;
        }

        /// <summary>
        /// Play-mode path. The result of the "as" cast is used without a null check, so the
        /// controlling joint's component must implement IUnitJointComponent.
        /// </summary>
        public override void Configure()
        {
            IUnitJointComponent uc = m_behaviour.controllingJoint.JointComponent as IUnitJointComponent;
            ConfigureInternal(uc.UnitJoint, true);
        }

        /// <summary>
        /// Reverse of ConfigureInternal: copies server values back into the behaviour, dividing
        /// offset and reference position by the same JointScale factor.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            MappedJoint client_component = component as MappedJoint;

            // Base joint fields are restored first, then the mapped fields. With the default
            // mapped type, a p_offset of 1.5708 comes back as an offset of about 90.
            JointComponent.ConfigureBehaviour(behaviour as XdeMappedJoint, client_component, map);

            (behaviour as XdeMappedJoint).axis = client_component.p_axis;
            (behaviour as XdeMappedJoint).center = client_component.p_center;
            (behaviour as XdeMappedJoint).offset = (float)client_component.p_offset / JointScale;
            (behaviour as XdeMappedJoint).referencePosition = (float)client_component.p_reference_position / JointScale;
            (behaviour as XdeMappedJoint).scale = (float)client_component.p_scale;
        }

        /// <summary>
        /// Returns 0 when there is no client component. For the default mapped type, a server value
        /// of 0.5 rad is returned as about 28.65.
        /// </summary>
        public async Task<double> GetPosition()
        {
            if (m_icc == null)
                return (0);

            // The server position already holds the offset; it is only divided by JointScale.
            return (await m_icc.call_get_positionAsync() / JointScale);
        }

        /// <summary>
        /// childBodyPos is a world pose. When the parent body is enabled in the hierarchy, it is
        /// turned into a pose relative to that body (parent.inverse * childBodyPos) before sending;
        /// otherwise the world pose is sent unchanged.
        /// </summary>
        public async Task SetChildBodyPosition(Displacementd childBodyPos)
        {
            if (m_icc == null)
                return;

            Displacementd relative = childBodyPos;

            if (XdeBehaviour.EnabledInHierarchy(m_behaviour.parentBody))
            {
                Displacementd parent = Displacementd.FromTransformWorld(m_behaviour.parentBody.transform);
                relative = parent.inverse * childBodyPos;
            }

            await m_icc.call_setChildBodyPositionAsync(relative);
        }

        /// <summary>
        /// Creates the client component synchronously and returns a completed task. It must run
        /// before ConfigureInNoPlayMode, which writes into m_icc.
        /// </summary>
        public virtual Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = client.CreateComponent(MappedJoint.Type) as MappedJoint;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Edit-mode path. The controlling joint is resolved through GetClientComponentForResolve
        /// instead of its JointComponent, and playMode is passed as false.
        /// </summary>
        public virtual void ConfigureInNoPlayMode()
        {
            IClientComponent uc = m_behaviour.controllingJoint.GetClientComponentForResolve();
            ConfigureInternal(uc as UnitJoint, false);
        }

        /// <summary>
        /// The value returned by the server is divided by JointScale, like GetPosition.
        /// </summary>
        public async Task<double> SetScaleAsync(double scale)
        {
            if (m_icc != null)
                return (await m_icc.call_setScaleAsync(scale) / JointScale);
            else return m_behaviour.offset;
        }

        /// <summary>
        /// Same conversion as ConfigureInternal: the offset is multiplied by JointScale before it
        /// is sent. Nothing is sent when there is no client component.
        /// </summary>
        public async Task SetOffsetAsync(double offset)
        {
            if (m_icc != null)
                await m_icc.call_setOffsetAsync(JointScale * offset);
        }




    }


}
