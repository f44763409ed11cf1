using UnityEngine;
using System.Threading.Tasks;

using xde;
using xde.client;
using xde.client.core;
using xde_types;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using Zenject;
using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{
	/// <summary>
	/// Hand Mitten.
	/// Can be combined with an XdeHandParameters ans an XdeSkeletonTracker.
	/// </summary>
	[AddComponentMenu ("XDE/Hand/Xde Mitten Hand")]
	public class XdeMittenHand : XdeSkeleton, IXdeEditorBehaviour
	{
		[Inject]
		private UCMittenHand m_component;
		/// <summary>
		/// Set only by the resolve methods; stays null until one of them runs.
		/// </summary>
		UCMittenHand m_component_for_resolve = null;

        /// <summary>
        /// The Hand Parameters to submit to XSM.
        /// </summary>
        public XdeHandParameters parameters;

		public new UCMittenHand ComponentForResolve { get { return m_component_for_resolve; } }
		public IUnityEditorComponent GetComponentForResolve()
		{
			// Each call replaces the resolve component with a new one registered on this
			// behaviour.
			m_component_for_resolve = new UCMittenHand ();
			m_component_for_resolve.RegisterBehaviour (this);
			return m_component_for_resolve;
		}
		public IClientComponent GetClientComponentForResolve()
		{
			// Throws if called before GetComponentForResolve or GetSuperComponentForResolve has
			// set the resolve component.
			return m_component_for_resolve.ClientComponent;
		}

        [Inject]
        void Register ()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

		public override Skeleton Skeleton { get { return m_component.skeleton_component; } }

		public override IUnityComponent UnityComponent { get { return m_component; } }
		public override IUnitySuperComponent GetSuperComponentForResolve()
		{
			m_component_for_resolve = new UCMittenHand ();
			m_component_for_resolve.RegisterBehaviour (this);
			return m_component_for_resolve;
		}

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // The mitten depends on its parameters, which must be resolved first; parameters may
            // be null if none was assigned.
            return new IXdeEditorBehaviour[] { parameters };
        }

		public void Reset()
		{
			parameters = GetComponent<XdeHandParameters>();
			// Reset runs in the editor when the component is added or reset, giving a default
			// material and mesh resolution.
			meshMaterial = new Material(Shader.Find("Diffuse"));
            this.meshRes = 20;
		}

		/// <summary>
		/// Update the behaviour in the physical engine.
		/// Any change about parameters, geometries should call this method,
		/// but locations and flags are directly updated.
		/// </summary>
		public async override Task UpdateMorphologyAsync()
		{
			// Skips silently when the component is not connected to a client.
			if (m_component != null && m_component.ClientComponent != null)
			{		

				// Parameters are pushed before the morphology update so the rebuilt morphology
				// uses them; colliders are fetched last because they depend on the new geometry.
				if (this.parameters != null && this.parameters.Component != null)
					await this.parameters.Component.UpdateParamsAsync ();
                // download in Xsm all the morphology, there is also a mesh filter behind this function
				await m_component.ClientComponent.call_updateMorphologyAsync ();
				await this.FetchCollidersNetworkAsync ();
				// All the colliders have been updated
				// We still force the update of the collider list to make sure that xSpaces  / BP-Association list is correctly synchronized with the Sim
			}
		}
	}
}
