/*
 * A Unity component for a full-body human skeleton with kinematic hand joints, backed by an
 * injected UCFullBody. Unlike the calibration-file skeletons, Register needs only hierarchy
 * enablement. Body shape comes from a sibling XdeMorphologicalParameters that Reset picks up,
 * which GetDependenciesForResolve reports as this component's single dependency. The resolve
 * factories create and store a new UCFullBody registered with this behaviour.
 * UpdateMorphologyAsync first pushes the parameters, then asks the client to update morphology
 * with the hands flag, then refetches colliders.
 */
using System.Threading.Tasks;
using UnityEngine;
using System;
using Zenject;
using RalmeTor.Core.Component;
using RalmeTor.Human.Component;
using RalmeTor.Core;
using xde.client;

namespace RalmeTor.Human
{
    /// <summary>
    /// A Full-Body human skeleton with FEM mesh and kinematic hands joints
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde FullBody")]
    public class XdeFullBody : XdeHumanoid, IXdeEditorBehaviour
    {
        /// <summary>
        /// Injected by Zenject; Skeleton, Humanoid and UnityComponent read from it, so injection
        /// must precede their use.
        /// </summary>
        [Inject] UCFullBody m_component = null;
        /// <summary>
        /// Replaced by a fresh UCFullBody on each resolve factory call.
        /// </summary>
        UCFullBody m_component_for_resolve;




        public bool useInternalHands = true;
        /// <summary>
        /// Must be set before UpdateMorphologyAsync, which awaits its component's
        /// UpdateParamsAsync.
        /// </summary>
        public XdeMorphologicalParameters parameters;

        public UCFullBody ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCFullBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
        public IClientComponent GetClientComponentForResolve()
        {
            // Reads the instance from the last resolve call; null if neither factory has run.
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            // No file check here, so any enabled instance registers.
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }
        public override xde.client.core.Skeleton Skeleton
        {
            get { return m_component.skeleton_component; }
        }
        public override xde.client.core.Humanoid Humanoid
        {
            get { return m_component.humanoid_component; }
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new UCFullBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // Lists the parameters component as a dependency, so when it is unset the array holds
            // one null entry.
            return new IXdeEditorBehaviour[] { parameters };
        }


        public void Reset()
        {
            // Looks only on this GameObject; with no such component the field becomes null.
            parameters = GetComponent<XdeMorphologicalParameters>();
            meshMaterial = new Material(Shader.Find("Diffuse"));
            meshRes = 20;
        }


        public override async Task UpdateMorphologyAsync()
        {
            if (m_component != null && m_component.ClientComponent != null)
            {
                // Parameters are pushed first so the following morphology update, which takes only
                // the hands flag, can use them.
                await parameters.Component.UpdateParamsAsync();
                await m_component.ClientComponent.call_updateMorphologyAsync(useInternalHands);

                // Runs only after both earlier calls have returned.
                await FetchCollidersNetworkAsync();
            }
        }
    }
}
