/*
 * A Unity component for an articulated whole-body human skeleton that hands its work to an
 * injected UCArtHumanSkeleton. When Zenject injects it, Register registers this behaviour with
 * that component only if the object is enabled in the hierarchy and the calibration file at hmFile
 * exists. Skeleton, Humanoid and UnityComponent all read from the injected component. The resolve
 * methods instead build a separate UCArtHumanSkeleton and store it, so ComponentForResolve and
 * GetClientComponentForResolve only see something after one of them has run. UpdateMorphologyAsync
 * sends the file, mass and hands flag to the client and then refetches colliders.
 */
using System.Threading.Tasks;
using System.IO;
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
    /// An articulated human skeleton with FEM mesh
    /// </summary>
    [AddComponentMenu("XDE/Human/Xde ArtHuman Skeleton")]
    public class XdeArtHumanSkeleton : XdeHumanoid, IXdeEditorBehaviour
    {
        /// <summary>
        /// Filled by injection; Skeleton, Humanoid and UnityComponent return its members, so it
        /// must be injected before they are read.
        /// </summary>
        [Inject] UCArtHumanSkeleton m_component = null;
        /// <summary>
        /// Written only by the two resolve factories; each call replaces it with a fresh instance.
        /// </summary>
        UCArtHumanSkeleton m_component_for_resolve;



        /// <summary>
        /// Checked with File.Exists before registration and sent to the client on morphology
        /// updates; a relative path resolves against the process working directory.
        /// </summary>
        public string hmFile = "";
        /// <summary>
        /// Forwarded unchanged to call_updateMorphologyAsync; 70.0 is only the inspector default.
        /// </summary>
        public double bodyMass = 70.0;
        public bool useInternalHands = true;

        public UCArtHumanSkeleton ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }
        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCArtHumanSkeleton();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
        public IClientComponent GetClientComponentForResolve()
        {
            // Returns the client component of the last resolve-created instance; before either
            // factory runs the field is null.
            return m_component_for_resolve.ClientComponent;
        }

        [Inject]
        void Register()
        {
            // Both conditions must hold; with a missing file the injected component never receives
            // this behaviour.
            if (XdeBehaviour.EnabledInHierarchy(this) && CheckArtHumanCalibrationFile())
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

        /// <summary>
        /// Duplicates GetComponentForResolve, so calling both leaves only the second instance
        /// stored.
        /// </summary>
        public override IUnitySuperComponent GetSuperComponentForResolve()
        {
            m_component_for_resolve = new UCArtHumanSkeleton();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            return new IXdeEditorBehaviour[] { };
        }


        /// <summary>
        /// Unity editor reset hook: sets the inherited mesh material to a Diffuse shader and
        /// meshRes to 20.
        /// </summary>
        public void Reset()
        {
            meshMaterial = new Material(Shader.Find("Diffuse"));
            meshRes = 20;
        }

        public bool CheckArtHumanCalibrationFile()
        {
            return File.Exists(hmFile);
        }


        public override async Task UpdateMorphologyAsync()
        {
            // Does nothing if injection has not happened or the client component is not yet
            // available.
            if (m_component != null && m_component.ClientComponent != null)
            {
                await m_component.ClientComponent.call_updateMorphologyAsync(hmFile, bodyMass, useInternalHands);

                // Awaited after the morphology call completes, so the fetch starts only once that
                // call has returned.
                await FetchCollidersNetworkAsync();
            }
        }
    }
}
