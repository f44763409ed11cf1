/*
 * Unity behaviour for a parametric hand skeleton. It uses an injected UCParametricHand, registered
 * after injection when the object is enabled, for play mode. A separate component created on
 * demand serves editor-side resolve. Its XdeHandParameters is the only dependency it reports, and
 * UpdateMorphologyAsync pushes changed parameters before rebuilding the hand's morphology and
 * colliders.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Hand.Component;

namespace RalmeTor.Hand
{
    [AddComponentMenu("XDE/Hand/Xde Parametric Hand")]
    public class XdeParametricHand : XdeSkeleton, IXdeEditorBehaviour
    {
        [Inject]
        UCParametricHand m_component;

        /// <summary>
        /// Null until GetComponentForResolve or GetSuperComponentForResolve runs, so
        /// GetClientComponentForResolve throws a null dereference if called earlier.
        /// </summary>
        UCParametricHand m_component_for_resolve;
        public UCParametricHand ComponentForResolve { get { return m_component_for_resolve; } }

        public XdeHandParameters parameters;

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call replaces the earlier resolve component with a fresh one bound to this
            // behaviour.
            m_component_for_resolve = new UCParametricHand();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        new void Register()
        {
            // Disabled objects never register, so their component is not created by the manager.
            if ( EnabledInHierarchy(this) )
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public override xde.client.core.Skeleton Skeleton { get { return m_component.skeleton_component; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new UCParametricHand();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // Reports parameters as the only dependency, so it is resolved first and
            // ConfigureInNoPlayMode can read its resolve component.
            return new IXdeEditorBehaviour[1] { parameters };
        }

        public void Reset()
        {
            // Picks up a sibling XdeHandParameters, a new diffuse material and a mesh resolution
            // of 20 as defaults.
            parameters = GetComponent<XdeHandParameters>();
            meshMaterial = new Material(Shader.Find("Diffuse"));
            meshRes = 20;
        }

        public override async Task UpdateMorphologyAsync()
        {
            // Skipped until the client component exists.
            if (m_component != null && m_component.ClientComponent != null)
            {
                // Parameters are updated first so the morphology rebuild uses them, and colliders
                // are fetched last to reflect the new shape.
                await parameters.Component.UpdateParamsAsync();
                await m_component.ClientComponent.call_updateMorphologyAsync();
                await FetchCollidersNetworkAsync();
            }
        }


    }
}
