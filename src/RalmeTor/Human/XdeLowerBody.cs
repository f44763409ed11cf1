/*
 * Unity component for a lower-body humanoid model that forwards its skeleton and humanoid
 * accessors to an injected UCLowerBody. It keeps a separate UCLowerBody, built on demand, for the
 * resolve path. UpdateMorphologyAsync pushes the linked morphological parameters, asks the client
 * to rebuild the morphology, then refetches colliders.
 */
using System;
using UnityEngine;
using Zenject;
using xde;
using xde_types.human;
using RalmeTor.Human.Component;
using System.Threading.Tasks;

using xde.client.core;
using RalmeTor.Core.Component;

namespace RalmeTor.Human
{
    [AddComponentMenu ("XDE/Human/Xde LowerBody")]
    public class XdeLowerBody : Core.XdeHumanoid, Core.IXdeEditorBehaviour
    {
        [Inject] private UCLowerBody m_component;
        private UCLowerBody m_component_for_resolve = null;


        public XdeMorphologicalParameters parameters;

        public UCLowerBody ComponentForResolve { get { return m_component_for_resolve; } }

        #region Internal_Functions

        public Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            // Each call builds a new component and replaces the previous one;
            // GetSuperComponentForResolve does the same. GetClientComponentForResolve reads
            // whichever ran last, so one of them must run first or that read dereferences null.
            m_component_for_resolve = new UCLowerBody();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            return m_component_for_resolve.ClientComponent;
        }

        #endregion

        [Inject]
        private void Register ()
        {
            // Zenject calls this after injecting m_component; a behaviour disabled in the
            // hierarchy is never registered.
            if (Core.XdeBehaviour.EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);
        }

        public override xde.client.core.Skeleton Skeleton { get { return m_component.skeleton_component; } }
        public override xde.client.core.Humanoid Humanoid { get { return m_component.humanoid_component; } }

        public override Core.Component.IUnityComponent UnityComponent { get { return m_component; } }

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new UCLowerBody();
            m_component_for_resolve.RegisterBehaviour(this);

            return m_component_for_resolve;
        }

        public override Core.IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // The single dependency may be null when no parameters component was found or
            // assigned.
            return new Core.IXdeEditorBehaviour[] { parameters };
        }

        public void Reset()
        {
            // Unity's Reset hook: picks up a parameters component on the same object and sets the
            // mesh defaults.
            parameters = GetComponent<XdeMorphologicalParameters>();
            meshMaterial = new Material(Shader.Find("Diffuse"));
            meshRes = 20;
        }

        public override async Task UpdateMorphologyAsync()
        {
            // Without a connected client component nothing is sent and the task completes at once.
            if (m_component != null && m_component.ClientComponent != null)
            {
                // Parameters are sent first, so the morphology update is requested after them.
                // Colliders are fetched only once that update has finished.
                if (parameters != null && parameters.Component != null)
                    await parameters.Component.UpdateParamsAsync();
                await m_component.ClientComponent.call_updateMorphologyAsync();
                await FetchCollidersNetworkAsync();
            }
        }
    }
}
