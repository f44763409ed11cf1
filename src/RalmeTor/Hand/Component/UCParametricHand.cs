/*
 * Drives a client ParametricHand skeleton that acts as a super component owning sub-components. In
 * play mode, Create builds it through the base class and fills its sub-components, and Configure
 * links the other components through their Component. Without play mode, CreateInNoPlayModeAsync
 * and ConfigureInNoPlayMode do the same through the ComponentForResolve objects. Both paths set
 * the same name, weight flag, world pose, material and parent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Hand.Device;
using dbg = System.Diagnostics.Debug;

namespace RalmeTor.Hand.Component
{
    public class UCParametricHand : Core.Component.UnityComponent<xde.client.hand.ParametricHand,XdeParametricHand>,
                                    IUnitySuperComponent
    {
        public xde.client.core.Skeleton skeleton_component { get { return m_icc; } }

        public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
        {
            m_icc = (xde.client.hand.ParametricHand)client.CreateComponent(xde.client.hand.ParametricHand.Type);
            // Sub-components are attached immediately so editor-side resolve can enumerate them.
            m_behaviour.FillSubComponentsForResolve(this);
            return Task.FromResult<int>(0);
        }

        public override void Create()
        {
            base.Create();

            // Runs after base.Create because it fills the component that call creates.
            m_behaviour.FillSubComponents(this);
        }

        public override void Configure()
        {
            m_icc.p_name = GetSuperName();
            // parameters is dereferenced directly here, so a parametric hand needs an
            // XdeHandParameters set; only skeletonParent is optional.
            m_icc.hand_parameters = m_behaviour.parameters.Component.ClientComponent;

            m_icc.p_weightEnabled = m_behaviour.weightEnabled;

            m_icc.p_skeleton_position = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.transform);

            // A contact material's id wins over the raw skeletonMaterial value.
            if (m_behaviour.contactMaterial != null)
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            else
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;

            m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
        }

        public void ConfigureInNoPlayMode()
        {
            m_icc.p_name = GetSuperName();
            // The parameters' resolve component must already exist, which requires it to have been
            // created for resolve before this runs.
            m_icc.hand_parameters = m_behaviour.parameters.ComponentForResolve.ClientComponent;

            m_icc.p_weightEnabled = m_behaviour.weightEnabled;

            m_icc.p_skeleton_position = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.transform);

            if (m_behaviour.contactMaterial != null)
                m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
            else
                m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;

            // Either a missing parent or a parent without a resolve component yields null.
            m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
        }

        public List<xde.client.IClientComponent> GetSubComponents() { return m_icc.getSubComponents(); }
        public List<String> GetSubEntities() { return m_icc.getSubComponentsEntities(); }

        /// <summary>
        /// For instance id 42 this gives "ParametricHand42".
        /// </summary>
        public String GetSuperName() { return "ParametricHand" + m_behaviour.GetInstanceID().ToString(); }
    }
}
