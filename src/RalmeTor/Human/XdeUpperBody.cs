/*
 * Scene component for an upper-body humanoid. At runtime it registers with the injected
 * UCUpperBody and exposes that component's skeleton and humanoid client components. For editor
 * resolution, each request builds a separate UCUpperBody, and its morphological parameters are
 * listed as a dependency. UpdateMorphologyAsync pushes the parameters, recomputes the morphology
 * and refetches the colliders, in that order.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Xde UpperBody")]
    public class XdeUpperBody : XdeHumanoid, IXdeEditorBehaviour
    {
        /**************** FIELDS ***************/
        [Inject]
        Component.UCUpperBody m_component;

        /// <summary>
        /// Holds the component built most recently by either resolve method; null until one of them
        /// has been called.
        /// </summary>
        Component.UCUpperBody m_component_for_resolve;
        public Component.UCUpperBody ComponentForResolve
        {
            get
            {
                return m_component_for_resolve;
            }
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            // Each call builds a fresh component that replaces the previous one, so
            // GetClientComponentForResolve reads whichever was built last.
            m_component_for_resolve = new Component.UCUpperBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public global::xde.client.IClientComponent GetClientComponentForResolve()
        {
            // Throws if neither resolve method has run yet.
            return m_component_for_resolve.ClientComponent;
        }

        public bool useInternalHands = true;
        public XdeMorphologicalParameters parameters;

        /**************** INJECTION ***************/
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        /**************** ACCESSORS ***************/
        public override global::xde.client.core.Skeleton Skeleton
        {
            get
            {
                // Comes from the injected component, not from the resolve copy.
                return m_component.skeleton_component;
            }
        }

        public override global::xde.client.core.Humanoid Humanoid
        {
            get
            {
                return m_component.humanoid_component;
            }
        }

        public override IUnityComponent UnityComponent
        {
            get
            {
                return m_component;
            }
        }

        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new Component.UCUpperBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            return new IXdeEditorBehaviour[] { parameters };
        }

        /**************** PUBLIC METHODS ***************/
        public void Reset()
        {
            // Takes the parameters from the same GameObject, or null if none is attached;
            // UpdateMorphologyAsync and the resolve dependencies both rely on this field.
            parameters = GetComponent<XdeMorphologicalParameters>();

            meshMaterial = new Material(Shader.Find("Diffuse"));
            meshRes = 20;
        }

        /**************** ACCESS METHODS ***************/
        public override async Task UpdateMorphologyAsync()
        {
            // Skipped until the injected component has created its client component.
            if (m_component != null && m_component.ClientComponent != null)
            {
                // Each step awaits the previous one, so the morphology is recomputed only after
                // the parameters are updated, and the colliders are fetched only after that; a
                // null parameters field throws here.
                await parameters.Component.UpdateParamsAsync();
                await m_component.ClientComponent.call_updateMorphologyAsync(useInternalHands);
                await FetchCollidersNetworkAsync();
            }
        }
    }
}
