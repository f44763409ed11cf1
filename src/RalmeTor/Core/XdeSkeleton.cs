using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using XdeNetwork;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core
{
    /// <summary>
    /// Base for articulated skeletons; every server call below is skipped unless Skeleton exists
    /// and the simulation is active.
    /// </summary>
    [AddComponentMenu("")]
    public abstract class XdeSkeleton : XdeSuperBehaviour
    {
        [Inject]
        XsmSceneManager m_manager;

        public bool showMesh = true;
        public bool weightEnabled = false;
        public XdeContactMaterial contactMaterial;
        public Material meshMaterial;
        [Tooltip("An optional skeleton parent. The skeleton root will be fixed to this body at start.")]
        public XdeRigidBody skeletonParent;

        [System.Obsolete]
        [XdeContactMaterial]
        public string skeletonMaterial = "";

        /// <summary>
        /// Shows or hides the meshes of all the links.
        /// </summary>
        /// <param name="show">Whether to show or hide the meshes.</param>
        public void ShowMesh(bool show)
        {
            // Only direct children are visited; meshes on deeper descendants keep their state.
            foreach (Transform child in transform)
            {
                MeshRenderer r = child.GetComponent<MeshRenderer>();
                if (r)
                    r.enabled = show;
            }
            showMesh = show;
        }
        
        /// <summary>
        /// Updates the mesh material from XdeSkeleton.
        /// </summary>
        public void UpdateMeshMaterial()
        {
            foreach (Transform child in transform)
            {
                MeshRenderer r = child.GetComponent<MeshRenderer>();
                if (r)
                    r.material = meshMaterial;
            }
        }

        /// <summary>
        /// The XdeSkeleton reference of this skeleton at client side.
        /// </summary>
        public abstract xde.client.core.Skeleton Skeleton { get; }

        /// <summary>
        /// Move the skeleton to its reset posture.
        /// </summary>
        public async void GoToResetPosture()
        {
            await GoToResetPostureAsync();
        }

        /// <summary>
        /// Move the skeleton to its reset posture.
        /// </summary>
        public async Task GoToResetPostureAsync()
        {
            // Outside an active simulation this returns without doing anything, so the call is
            // silently dropped.
            if (Skeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                await Skeleton.call_resetPoseAsync();
        }

        /// <summary>
        /// Updates the position of the skeleton from the Unity _transform.
        /// </summary>
        public async void UpdateSkeletonPosition()
        {
            await UpdateSkeletonPositionAsync();
        }

        /// <summary>
        /// Updates the position of the skeleton from the Unity _transform.
        /// </summary>
        public async Task UpdateSkeletonPositionAsync()
        {
            // Sends the current world pose of this transform as the new skeleton position.
            if (Skeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                await Skeleton.call_setSkeletonPositionAsync(Displacementd.FromTransformWorld(transform));
        }

        /// <summary>
        /// Update the skeleton reset position from the Unity transform.
        /// </summary>
        public async void UpdateResetPosition()
        {
            await UpdateResetPositionAsync();
        }

        /// <summary>
        /// Update the skeleton reset position from the Unity transform.
        /// </summary>
        public async Task UpdateResetPositionAsync()
        {
            if (Skeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                await Skeleton.call_setResetPositionAsync(Displacementd.FromTransformWorld(transform));
        }

        /// <summary>
        /// Updates the skeleton morphology from XDE.
        /// </summary>
        public virtual async void UpdateMorphology()
        {
            await UpdateMorphologyAsync();
        }

        /// <summary>
        /// Updates the skeleton morphology from XDE.
        /// </summary>
        public virtual async Task UpdateMorphologyAsync()
        {
            // Overrides should provide the real update; the base only warns while active and
            // otherwise does nothing.
            if (m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                Debug.LogWarning("UpdateMorphology is not implemented for this XdeSkeleton type");
                await Task.FromResult(0);
            }
        }

        /// <summary>
        /// Relinks the skeleton root to the parent body at the root current position (i.e. don't move the robot).
        /// </summary>
        /// <param name="parentBody">The parent body reference. Leave it to null for world reference. </param>
        public async void RelinkRoot(XdeRigidBody parentBody)
        {
            await RelinkRootAsync(parentBody);
        }

        /// <summary>
        /// Relinks the skeleton root to the parent body at the root current position (i.e. don't move the robot).
        /// </summary>
        /// <param name="parentBody">The parent body reference. Leave it to null for world reference. </param>
        public async Task RelinkRootAsync(XdeRigidBody parentBody)
        {
            if (Skeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                // A missing parent, or one without a client body, relinks the root to the world
                // using id -1.
                if (parentBody != null && parentBody.BodyClientComponent != null)
                    await Skeleton.call_relinkRootAtCurrentPositionAsync(parentBody.BodyClientComponent.getId());
                else
                    await Skeleton.call_relinkRootAtCurrentPositionAsync(-1);
            }
        }

        /// <summary>
        /// Relinks the skeleton root to the parent body at a given root position in the parent frame.
        /// </summary>
        /// <param name="parentBody">The parent body reference. Leave it to null for world reference. </param>
        /// <param name="rootInParent">The relative displacement between the parent and root frames. </param>
        public async void RelinkRoot(XdeRigidBody parentBody, Displacement rootInParent)
        {
            await RelinkRootAsync(parentBody, rootInParent);
        }

        /// <summary>
        /// Relinks the skeleton root to the parent body at a given root position in the parent frame.
        /// </summary>
        /// <param name="parentBody">The parent body reference. Leave it to null for world reference. </param>
        /// <param name="rootInParent">The relative displacement between the parent and root frames. </param>
        public async Task RelinkRootAsync(XdeRigidBody parentBody, Displacement rootInParent)
        {
            if (Skeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                // The offset is normalized before sending, so a non-unit rotation is corrected
                // rather than rejected.
                if (parentBody != null && parentBody.BodyClientComponent != null)
                    await Skeleton.call_relinkRootAsync(parentBody.BodyClientComponent.getId(),
                        Displacementd.CastAndNormalize(rootInParent));
                else
                    await Skeleton.call_relinkRootAsync(-1 /*world node id*/,
                        Displacementd.CastAndNormalize(rootInParent));
            }
        }

        /// <summary>
        /// Unlinks the skeleton root from the parent body.
        /// </summary>
        public async void UnlinkRoot()
        {
            await UnlinkRootAsync();
        }

        /// <summary>
        /// Unlinks the skeleton root from the parent body.
        /// </summary>
        public async Task UnlinkRootAsync()
        {
            if (Skeleton != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                await Skeleton.call_unlinkRootAsync();
        }

        /// <summary>
        /// Fetches the new collision meshes from the server side. XdeMeshCollider instances should be children of the same XdeSkeleton game object.
        /// </summary>
        [XdeRPC]
        public async void FetchColliders()
        {
            await FetchCollidersAsync();
        }

        /// <summary>
        /// Asynchronously fetches the new collision meshes from the server side. XdeMeshCollider instances should be children of the same XdeSkeleton game object.
        /// </summary>
        public async Task FetchCollidersAsync()
        {
            // Colliders load concurrently and the method completes only when all have loaded; a
            // failing load faults the whole await.
            List<Task> tasks = new List<Task>();
            foreach (XdeBehaviour xb in subBehaviours)
            {
                XdeMeshCollider xmc = xb as XdeMeshCollider;
                // Only XdeMeshCollider sub-behaviours with both components present are reloaded;
                // others are skipped.
                if (xmc != null && xmc.UnityComponent != null && xmc.Component != null)
                {
                    tasks.Add((xmc.UnityComponent as UCMeshCollider).LoadSurfaceMesh(xmc, xmc.Component, meshRes));
                }
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Asynchronously fetches the new collision meshes from the server side and sends an order to all other clients to do the same. XdeMeshCollider instances should be children of the same XdeSkeleton game object.
        /// </summary>
        public async Task FetchCollidersNetworkAsync()
        {
            // Loads locally first, then asks the other clients; without an XdeIdentity only this
            // client updates.
            await FetchCollidersAsync();
            XdeIdentity ident = GetComponent<XdeIdentity>();
            if (ident != null)
                ident.CallRPC(FetchColliders, XdeRPCMode.Others);
            else
                Debug.LogWarning("You should add a XdeIdentity to call this method on the network.");
        }
    }
}
