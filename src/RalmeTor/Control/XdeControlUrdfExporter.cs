/*
 * Exports a control model to fileName. When an injected component with a live client component
 * exists, the export goes through it. Otherwise a separate component is built by
 * GetComponentForResolve, and ExportModelForResolveAsync runs inside RunInLocalServerAsync,
 * leaving its result in resForResolve. GetDependenciesForResolve collects the behaviours the model
 * is made of: each body, its joint, the body and joint controlling a mapped joint, the colliders
 * owned by each body, the model itself, and for a generated model the parent super behaviours with
 * their dependencies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Control.Component;
using RalmeTor.Core;
using XdeNetwork;
using System.Linq;

namespace RalmeTor.Control
{
    [AddComponentMenu("XDE/Control/Control Urdf Exporter")]
    public class XdeControlUrdfExporter : XdeSuperBehaviour, IXdeEditorBehaviour
    {
        [Inject] private UCControlUrdfExporter m_component;
        /// <summary>
        /// Created by GetComponentForResolve and kept apart from the injected component.
        /// </summary>
        private UCControlUrdfExporter m_component_for_resolve; 

        [HideInInspector]
        public string fileName = "";
        public XdeControlModel model;

        /// <summary>
        /// Carries the export result out of ExportModelForResolveAsync, whose delegate returns no
        /// value.
        /// </summary>
        private bool resForResolve;

        public override Core.Component.IUnityComponent UnityComponent {
            get { return m_component; }
        }

        public UCControlUrdfExporter Component {
            get { return m_component; }
        }

        private bool HasComponent() {
            return m_component != null && m_component.ClientComponent != null;
        }

        public UCControlUrdfExporter ComponentForResolve {
            get { return m_component_for_resolve; }
        }


        #region IXdeEditorBehaviour methods
        public Core.Component.IUnityEditorComponent GetComponentForResolve()
        {
            // A new component is built on each call, replacing any earlier one.
            m_component_for_resolve = new UCControlUrdfExporter();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            // Reads from the instance made by GetComponentForResolve, so that method must run
            // first.
            return (m_component_for_resolve as Core.Component.IUnityComponent).ICComponent;
        }

        public override Core.Component.IUnitySuperComponent GetSuperComponentForResolve()
        {
            return null;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            // Refreshes Bodies so that the loop below sees the model's current bodies.
            model.UpdateBodies();

            // A set, so that a body or joint reached both directly and through a mapped joint is
            // added only once.
            HashSet<XdeBehaviour> xdeBehaviours = new HashSet<XdeBehaviour>();
            // Export all Bodies, Joints and MeshColliders
            for (int i = 0; i < model.Bodies.Count; i++)
            {
                xdeBehaviours.Add(model.Bodies[i]);
                XdeJoint joint = model.Bodies[i].GetComponent<XdeJoint>();
                // May be null when the body has no XdeJoint; null entries are logged and dropped
                // below.
                xdeBehaviours.Add(joint);
                if (joint as XdeMappedJoint != null)
                {
                    // Add Body and controlling joint
                    xdeBehaviours.Add((joint as XdeMappedJoint).controllingJoint.GetComponent<XdeRigidBody>());
                    xdeBehaviours.Add((joint as XdeMappedJoint).controllingJoint.GetComponent<XdeJoint>());
                }
                foreach (var c in model.Bodies[i].GetComponentsInChildren<XdeMeshCollider>())
                {
                    // Keeps only colliders whose nearest XdeRigidBody is this body, so each
                    // collider goes with its own body.
                    if (c.GetComponentInParent<XdeRigidBody>() == model.Bodies[i])
                    {
                        xdeBehaviours.Add(c);
                    }
                }
            }

            var aggregate = new List<IXdeEditorBehaviour>();
            foreach (XdeBehaviour xb in xdeBehaviours)
            {
                // Behaviours that do not implement IXdeEditorBehaviour are logged and left out.
                if (xb is IXdeEditorBehaviour)
                {
                    aggregate.Add(xb as IXdeEditorBehaviour);
                }
                else 
                {
                    if (xb == null)
                        Debug.LogWarning(string.Format("xb is null "));
                    else
                        Debug.LogWarning(string.Format("{0}: {1} is no IXdeEditorBehaviour", xb.name, xb.GetType()), xb);
                }
            }
            // The model is added after its bodies, joints and colliders.
            aggregate.Add(model);

            // For a generated model, add the parent super behaviours and their dependencies explicitly
            if (model.rootBody.generated)
            {
                XdeSuperBehaviour[] superBehaviours = model.rootBody.GetComponentsInParent<XdeSuperBehaviour>();
                for (int i = 0; i < superBehaviours.Length; i++)
                {
                    if (superBehaviours[i] as IXdeEditorBehaviour != null)
                    {
                        aggregate.Add(superBehaviours[i] as IXdeEditorBehaviour);
                        var dependencies = superBehaviours[i].GetDependenciesForResolve();
                        foreach (var d in dependencies)
                        {
                            // List lookup avoids adding a dependency that is already present.
                            if (!aggregate.Contains(d))
                            {
                                aggregate.Add(d);
                            }
                        }
                    }
                }
            }
            return aggregate.ToArray();
        }
        #endregion

        #region Register
        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }
        #endregion

        #region public API
        public async void ExportModel() { await ExportModelAsync(); }
        public async Task<bool> ExportModelAsync()
        {
            // Needs both the injected component and its client component; otherwise the
            // local-server path is used.
            if(HasComponent()) {
                return await m_component.ExportModel(model, fileName);
            }
            else {
                // The delegate stores its result in resForResolve, which is read once the run
                // completes.
                await RunInLocalServerAsync(ExportModelForResolveAsync);
                return resForResolve;
            }
        }

        private async Task ExportModelForResolveAsync()
        {
            resForResolve = await m_component_for_resolve.ExportModelForResolve(model, fileName);
        }
        #endregion

    }
}
