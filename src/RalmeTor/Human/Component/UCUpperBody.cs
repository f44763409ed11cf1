/*
 * Creates and configures a remote upper-body component for a Unity behaviour. The component is
 * exposed as both a skeleton and a humanoid, and the behaviour gathers its sub-components. In play
 * mode, Create and Configure are used. Outside play mode, CreateInNoPlayModeAsync is followed by
 * ConfigureInNoPlayMode, which read the ForResolve versions of the parameters and of the parent.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalmeTor.Human.Component
{
	public class UCUpperBody : Core.Component.UnityComponent<xde.client.human.UpperBody, XdeUpperBody>,
		Core.Component.IUnitySuperComponent, Core.Component.IUnityEditorComponent
	{
		/// <summary>
		/// Both properties return the same m_icc, seen through two of its interfaces.
		/// </summary>
		public xde.client.core.Skeleton skeleton_component { get { return m_icc; } }
		public xde.client.core.Humanoid humanoid_component { get { return m_icc; } }

		public Task CreateInNoPlayModeAsync(xde.client.XdeClient client)
		{
			// Runs synchronously and returns a task that has already completed.
			m_icc = (xde.client.human.UpperBody)client.CreateComponent(xde.client.human.UpperBody.Type);
			m_behaviour.FillSubComponentsForResolve(this);
			return Task.FromResult(0);
		}

		public override void Create()
		{
			base.Create();
			m_behaviour.FillSubComponents(this);
		}

		public override void Configure()
		{
			m_icc.p_name = GetSuperName();
			m_icc.morphological_parameters = m_behaviour.parameters.Component.ClientComponent;
			m_icc.p_startInNPose = m_behaviour.startInNPose;
			m_icc.p_useInternalHands = m_behaviour.useInternalHands;
			m_icc.p_weightEnabled = m_behaviour.weightEnabled;
			m_icc.p_skeleton_position = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.transform);
			// A contact material's Id takes precedence over the skeletonMaterial value.
			if (m_behaviour.contactMaterial != null) {
				m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
			} else {
				m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
			}
			// A missing parent leaves skeleton_parent null.
			m_icc.skeleton_parent = m_behaviour.skeletonParent?.Component;
		}

		public void ConfigureInNoPlayMode()
		{
			m_icc.p_name = GetSuperName();
			m_icc.morphological_parameters = m_behaviour.parameters.ComponentForResolve.ClientComponent;
			m_icc.p_startInNPose = m_behaviour.startInNPose;
			m_icc.p_useInternalHands = m_behaviour.useInternalHands;
			m_icc.p_weightEnabled = m_behaviour.weightEnabled;
			m_icc.p_skeleton_position = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.transform);
			if (m_behaviour.contactMaterial != null) {
				m_icc.p_skeleton_material = m_behaviour.contactMaterial.Id;
			} else {
				m_icc.p_skeleton_material = m_behaviour.skeletonMaterial;
			}
			m_icc.skeleton_parent = m_behaviour.skeletonParent?.ComponentForResolve?.ClientComponent;
		}

		public List<xde.client.IClientComponent> GetSubComponents()
		{
			return m_icc.getSubComponents();
		}

		public List<string> GetSubEntities()
		{
			return m_icc.getSubComponentsEntities();
		}

		public string GetSuperName()
		{
			// The instance ID makes the name distinct for each behaviour. For example, ID -1234
			// gives "UpperBody-1234".
			return "UpperBody" + m_behaviour.GetInstanceID();
		}
	}
}
