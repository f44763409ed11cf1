/*
 * Unity-side description of a simulated rigid body. Inspector fields hold mass, weight, centre of
 * gravity, inertia and mesh-collider persistence settings, and injection registers the body with
 * its UCRigidBody component and the contact material set. While a simulation client exists
 * (HasComponent), queries and commands go through that component and its client. Otherwise,
 * dynamic parameters and persistence files are produced by running a local server around a
 * resolve-only UCRigidBody built by GetComponentForResolve. Static helpers walk the joint graph to
 * collect sub-bodies and build sanitized, hierarchy-based persistence file names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Core.Component;
using Zenject;
using System.Linq;
using xde.unity.utils;

namespace RalmeTor.Core
{
    [DisallowMultipleComponent]
    [SelectionBase]
    [AddComponentMenu("XDE/Bodies/Xde Rigid Body")]
    public class XdeRigidBody : XdeBody, IXdeStateLoader, IXdeEditorBehaviour
    {
        [Inject]
        private UCRigidBody m_component;

        [Inject]
        private ContactMaterialSet m_contactmatset;

        [Inject]
        private XsmSceneManager m_sceneManager;

        // XDE INIT FILE DATA fields

        // Mass
        [Bounds(0.0, true, "", tooltip = "Mass of the body (kg)")]
        public double mass = 1.0;

        /// <summary>
        /// Seeds the runtime weightEnabled flag in Register and is the value WeightEnabled reports
        /// outside play mode; ApplyState and EnableWeightAsync may overwrite it.
        /// </summary>
        [HideInInspector]
        [FormerlySerializedAs("hasWeight")]
        public bool weightEnabledOnStart = true; // do apply weight on start

        //Center of Mass
        // cog shape
        public bool overwriteCOG;

        /// <summary>
        /// Body-local offset; it is user-set when overwriteCOG is true and otherwise refreshed from
        /// the component or a local-server computation.
        /// </summary>
        public Vector3 centerOfGravity;

        public Vector3 momentsOfInertia = Vector3.one;

        // moment of inertia
        public bool customMomentsOfInertia;

        // user has the choice to use default inertia given by mesh shapes, with their local coordinates
        // or the user can set them manually
        // all values are local

        // alternatively, the user can define the full vector of coefficients of the inertia matrix
        public bool defineFullInertiaMatrix;

        /// <summary>
        /// Refreshed together with momentsOfInertia when customMomentsOfInertia is false; otherwise
        /// kept as entered.
        /// </summary>
        public Matrix3 inertiaAxes = Matrix3.identity();
        public Matrix3s inertiaMatrix = new Matrix3s();

        [Bounds(0.0, true, "")]
        public double compositeOffset = 0.001;

        // mesh colliders
        public bool useMeshColliderPersistence;

        /// <summary>
        /// Set true while a new persistence is being generated, and cleared once local generation
        /// finishes or a server removal reports success.
        /// </summary>
        [ReadOnly]
        public bool deprecatedPersistence;

        [Inject]
        private void Register()
        {
            // Copied before the enabled check, so even unregistered bodies start with the
            // configured weight flag.
            weightEnabled = weightEnabledOnStart;
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
                m_contactmatset.RegisterBody(this);
            }
        }

        public override IBodyComponent BodyInterface
        {
            get { return m_component; }
        }

        public override xde.client.core.Body BodyClientComponent
        {
            get { return m_component.ClientComponent; }
        }

        public xde.client.core.RigidBody Component
        {
            get { return m_component.ClientComponent; }
        }

        public UCRigidBody Body
        {
            get { return m_component; }
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public bool ApplyState(object o, bool applyVelocity)
        {
            if (o.GetType() == typeof(xde_types.core.rigidbody_state))
            {
                xde_types.core.rigidbody_state state = (xde_types.core.rigidbody_state)o;
                // Only the position goes through the state map, plus the weight flag below;
                // applyVelocity is ignored for rigid bodies.
                XdeRigidBodyStateMap.UpdateValue(state.position, this,
                        (int)XdeRigidBodyStateMap.XdeRigidBodyState.BodyState);
                weightEnabledOnStart = state.weight_enabled;
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool applyVelocity)
        {
            xde_types.core.rigidbody_state state = new xde_types.core.rigidbody_state();
            int size = xde_types.core.xde_rigidbody_state.deserialize(src, ref state, offset);
            ApplyState(state, applyVelocity);
            return size;
        }

        #region INIT_COMPONENT, hierarchy of bodies
        // GetSubRigidBodies method return all RigidBodies that are children of the current one through hinges or axial joint
        public static async Task GetAllSubRigidBodiesAsync(XdeRigidBody body, List<XdeRigidBody> result)
        {
            // Verify if the body is null
            if (body == null)
                return;

            // Retrieve all children rigidbodies, build a dictionary of <parent, [children]>
            XdeJoint[] joints = GameObject.FindObjectsOfType<XdeJoint>();
            // Rebuilt from every active joint in the scene on each call, so it reflects the
            // current enabling state at the cost of a full scene search.
            Dictionary<XdeRigidBody, List<XdeRigidBody>> parentToChildren = new Dictionary<XdeRigidBody, List<XdeRigidBody>>();
            foreach (XdeJoint joint in joints)
            {
                if (!joint.isActiveAndEnabled)
                    continue;

                XdeRigidBody parent = joint.parentBody;
                XdeRigidBody child = joint.ChildBody;

                // Joints whose parent or child is disabled are left out, which cuts the traversal
                // at that joint.
                if (EnabledInHierarchy(parent) && EnabledInHierarchy(child))
                {
                    if (!parentToChildren.ContainsKey(parent))
                        parentToChildren[parent] = new List<XdeRigidBody>();
                    parentToChildren[parent].Add(child);
                }
            }

            // list all bodies - recursively
            result.Add(body);
            // The root body is added without the duplicate check or the weld check that its
            // descendants go through.
            if (parentToChildren.ContainsKey(body))
            {
                foreach (XdeRigidBody childBody in parentToChildren[body])
                    await AddSubRigidBodiesRecursivelyAsync(childBody, result, parentToChildren);
            }
        }

        private static async Task AddSubRigidBodiesRecursivelyAsync(XdeRigidBody rb, List<XdeRigidBody> result,
                Dictionary<XdeRigidBody, List<XdeRigidBody>> parentToChildren)
        {
            // add all the body connected through a chain of hinges
            XdeWeldableJoint weldableJoint = rb.GetComponent<XdeWeldableJoint>();
            // A body carrying a weldable joint that is not welded stops the walk, so neither it
            // nor anything below it is collected. Example: for the chain A to B (welded) to C (not
            // welded) to D, only A and B are collected.
            if (weldableJoint != null && !(await weldableJoint.WeldedAsync()))
                return;
            if (!result.Contains(rb))
                result.Add(rb);
            else
                // this body has been already listed (loop in the joint graph ?), avoid a loop and return immediately
                return;

            if (parentToChildren.ContainsKey(rb))
            {
                foreach (XdeRigidBody childBody in parentToChildren[rb])
                    await AddSubRigidBodiesRecursivelyAsync(childBody, result, parentToChildren);
            }
        }
        #endregion

        #region CLIENT INTERFACE
        public async void SetPosition(xde.unity.math.Displacement value)
        {
            await SetPositionAsync(value);
        }

        /// <summary>
        /// Set the position of body.
        /// The body must be attached to a free or fixed joint.
        /// The method assume the body is the child one specified in the joint.
        /// </summary>
        public async Task SetPositionAsync(xde.unity.math.Displacement value)
        {
            // Without a running simulation client, the call does nothing; every check below
            // applies only when a client exists.
            if (HasComponent)
            {
                XdeJoint joint = GetComponent<XdeJoint>();
                // The checks run in order: a reduced-coordinates joint must be present, it must be
                // a free or fixed joint, and its parent must be null. Each failure throws
                // InvalidOperationException before anything is sent.
                if (joint == null || !joint.IsReduced)
                    throw new InvalidOperationException(
                            "This method can only be called on rigidbodies with a present minimal coordinates joint on their game object");
                else if (joint as XdeFreeJoint == null && joint as XdeFixedJoint == null)
                    throw new InvalidOperationException(
                            "This method can only be called on rigidbodies attached to a fixed or a free joint");

                if (joint.parentBody != null)
                    throw new InvalidOperationException("RigidBody::SetPositionAsync requires the parent body to be null");
                if (m_component != null && m_component.ClientComponent != null)
                    await m_component.ClientComponent.call_setPositionAsync(xde.unity.math.Displacementd.CastAndNormalize(value));
            }
        }

        /// <summary>
        /// Runtime weight flag reported in play mode; EnableWeightAsync updates it even when no
        /// server call is made.
        /// </summary>
        private bool weightEnabled = true;

        public bool WeightEnabled
        {
            get
            {
                if (!Application.isPlaying)
                    return weightEnabledOnStart;
                return weightEnabled;
            }
        }

        public async void EnableWeight(bool value)
        {
            await EnableWeightAsync(value);
        }

        public async Task EnableWeightAsync(bool value)
        {
            // Outside play mode, or while the scene manager reports the server is not OK, only the
            // start-up flag changes. Otherwise the server is called only in an ACTIVE simulation
            // with a client, but the runtime flag is updated in either case.
            if (!Application.isPlaying || (m_sceneManager != null && !m_sceneManager.ServerOK))
                weightEnabledOnStart = value;
            else
            {
                if (m_sceneManager != null && m_sceneManager.SimulationState == SIMULATION_STATE.ACTIVE &&
                        m_component != null && m_component.ClientComponent != null)
                {
                    await m_component.ClientComponent.call_enableWeigthAsync(value);
                }
                weightEnabled = value;
            }
        }

        public string PersistenceFilename
        {
            get
            {
                // Example: an object named Caméra under a root named Root yields Root+Caméra+ from
                // the path builder, then Root+Camera+.xcd after the suffix and diacritic mapping.
                return RemoveDiacritics(GetGameObjectPath(gameObject, '+', "", ".xcd"));
            }
        }

        public void MarkPersistenceAsDeprecated(bool value)
        {
            deprecatedPersistence = value;
        }

        public async Task<bool> RemoveCompositePersistenceFileAsync(string folder, bool fastClean)
        {
            XdeScene scene = FindObjectOfType<XdeScene>();
            // The server call asks to clear this body's single persistence entry in the scene's
            // persistence subfolder, passing the inverse of fastClean as its last argument.
            System.Func<xde.client.XdeClient, Task<xde_types.vector_bool>> f = async (xde.client.XdeClient client) =>
            {
                var boolVect = new xde_types.vector_string()
                {
                    data = new XSMList<string>()
                };
                boolVect.data.Add(PersistenceFilename);
                return await client.CLEAR_BODIES_PERSISTENCESAsync(scene.PersistenceSceneSubFolder, boolVect, !fastClean);
            };
            System.Action<xde_types.vector_bool> callback = (xde_types.vector_bool result) =>
            {
                // The deprecated mark is cleared only when the first entry of the server result is
                // true.
                if (result != null && result.data != null && result.data.Count > 0 && result.data[0])
                    MarkPersistenceAsDeprecated(false);
            };
            xde_types.vector_bool serverResult = await XdeScene.RunServerAction(f, callback);
            // Returns true only for a non-empty result whose first entry is true; a null result or
            // null data gives false.
            return (serverResult != null && serverResult.data != null && serverResult.data.Count > 0 && serverResult.data[0]);
        }

        public static string GetGameObjectPath(GameObject obj, char sep = '+', string prefix = "", string suffix = "", int maxLength = 150)
        {
            var path = new List<GameObject>();
            path.Add(obj);
            // Climbs to the root, so path[0] is the object itself and the last entry is the root.
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path.Add(obj);
            }
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(prefix))
                builder.Append(prefix).Append(sep);
            StringBuilder builder2 = new StringBuilder();
            // Names are appended from the root down, each followed by sep.
            for (int i = path.Count - 1; i >= 0; --i)
                builder2.Append(path[i].name).Append(sep);
            // Past maxLength, the full path is replaced by sep, the word shorten, the path length,
            // sep and the object's own name. Example: a 200-character path ending in Arm, with the
            // default separator and no prefix, gives +shorten200+Arm before the suffix.
            if (builder2.Length > maxLength)
                builder.Append(sep).Append("shorten").Append(builder2.Length).Append(sep).Append(path[0].name);
            else
                builder.Append(builder2.ToString());
            builder.Append(suffix);
            return builder.ToString();
        }

        public async void AddLinkedManipulator()
        {
            await AddLinkedManipulatorAsync();
        }

        public async Task AddLinkedManipulatorAsync()
        {
            await m_component.AddLinkedManipulator();
        }

        public async void RemoveLinkedManipulator()
        {
            await RemoveLinkedManipulatorAsync();
        }

        public async Task RemoveLinkedManipulatorAsync()
        {
            await m_component.RemoveLinkedManipulator();
        }

        public delegate void AttachedHandler(XdeManipulator manipulator);
        public delegate void DetachedHandler(XdeManipulator manipulator);

        public event AttachedHandler AttachedEvent;

        public event DetachedHandler DetachedEvent;

        public void CallAttachedEvent(XdeManipulator manipulator)
        {
            // The null check lets the event be raised safely when no one has subscribed.
            if (AttachedEvent != null)
                AttachedEvent(manipulator);
        }

        public void CallDetachedEvent(XdeManipulator manipulator)
        {
            if (DetachedEvent != null)
                DetachedEvent(manipulator);
        }

        public async Task<Vector3> GetCOGAsync()
        {
            // A user-set COG is returned as stored. Otherwise it is read from the running
            // component or, with no client, recomputed through a local server, which also
            // refreshes the inertia fields when they are not custom.
            if (!overwriteCOG)
            {
                if (HasComponent)
                    centerOfGravity = await m_component.GetCOG(false);
                else //solveur
                    await RunInLocalServerAsync(ComputeDynamicParametersAsync, null);
            }
            return centerOfGravity;
        }

        public async void RefreshCog()
        {
            await GetCOGAsync();
        }

        public async Task<Vector3> GetPrincipalMomentsOfInertiaAsync()
        {
            if (!customMomentsOfInertia)
            {
                // Same pattern as GetCOGAsync: a custom value is kept, the running component is
                // queried, or a local-server computation refills the fields.
                if (HasComponent)
                    momentsOfInertia = await m_component.GetPrincipalMomentsOfInertia(false);
                else//solveur
                    await RunInLocalServerAsync(ComputeDynamicParametersAsync, null);
            }
            return momentsOfInertia;
        }

        public async Task<Matrix3> GetPrincipalInertiaAxesAsync()
        {
            if (!customMomentsOfInertia)
            {
                if (HasComponent)
                    inertiaAxes = await m_component.GetPrincipalInertiaAxes(false);
                else//solveur
                    await RunInLocalServerAsync(ComputeDynamicParametersAsync, null);
            }
            return inertiaAxes;
        }

        public async void RefreshPrincipalMomentsOfInertia()
        {
            await GetPrincipalMomentsOfInertiaAsync();
        }

        public async void RefeshPrincipalInertiaAxe()
        {
            await GetPrincipalInertiaAxesAsync();
        }
        #endregion

        // result cache
        public bool HasComponent
        {
            // True only when both the Unity component and its client component exist. The getters
            // and compute methods use it to choose between the running simulation and a
            // local-server run.
            get { return UnityComponent != null && Component != null; }
        }

        private UCRigidBody m_component_for_resolve;
        public UCRigidBody ComponentForResolve
        {
            get { return m_component_for_resolve; }
        }

        public IUnityEditorComponent GetComponentForResolve()
        {
            m_component_for_resolve = new UCRigidBody();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }

        public xde.client.IClientComponent GetClientComponentForResolve()
        {
            if (m_component_for_resolve == null)
                return null;
            return m_component_for_resolve.ClientComponent;
        }

        public override IXdeEditorBehaviour[] GetDependenciesForResolve()
        {
            var dependencies_behav = new List<XdeBehaviour>();
            // The joint on this object is listed first; entries that do not implement
            // IXdeEditorBehaviour are filtered out below.
            dependencies_behav.Add(GetComponent<XdeJoint>());
            foreach (var c in GetComponentsInChildren<XdeMeshCollider>())
                if (c.GetComponentInParent<XdeRigidBody>() == this)
                    dependencies_behav.Add(c);

            var dependencies = new List<IXdeEditorBehaviour>();
            foreach (var d in dependencies_behav)
                if (d is IXdeEditorBehaviour)
                    dependencies.Add(d as IXdeEditorBehaviour);
            return dependencies.ToArray();
        }

        public async void ComputeDynamicParameters()
        {
            await ComputeDynamicParametersAsync();
        }

        public async Task<bool> ComputeDynamicParametersAsync()
        {
            if (!HasComponent)
            {
                // Mesh-collider persistence is switched off for the temporary local-server run and
                // restored once it returns.
                bool bcpPersistence = useMeshColliderPersistence;
                useMeshColliderPersistence = false;
                await RunInLocalServerAsync(async () => { await ComputeDynamicParametersInternalAsync(); }, null);
                useMeshColliderPersistence = bcpPersistence;
            }
            // if component exists, this means the solver is running and a correct client has been instanciated
            else
                await ComputeDynamicParametersInternalAsync();
            // Returns true on every path that completes.
            return true;
        }

        private async Task ComputeDynamicParametersInternalAsync()
        {
            // Without a client, reads go to m_component_for_resolve, so GetComponentForResolve
            // must already have built it. Custom COG and custom inertia are each left untouched
            // independently.
            if (!overwriteCOG)
                if (HasComponent)
                    centerOfGravity = await m_component.GetCOG(true);
                else //solveur
                    centerOfGravity = await m_component_for_resolve.GetCOG(true);
            if (!customMomentsOfInertia)
                if (HasComponent)
                {
                    inertiaAxes = await m_component.GetPrincipalInertiaAxes(true);
                    momentsOfInertia = await m_component.GetPrincipalMomentsOfInertia(true);
                }
                else //solveur
                {
                    inertiaAxes = await m_component_for_resolve.GetPrincipalInertiaAxes(true);
                    momentsOfInertia = await m_component_for_resolve.GetPrincipalMomentsOfInertia(true);
                }
        }

        public async void GenerateCompositePersistenceFile()
        {
            await GenerateCompositePersistenceFileAsync();
        }

        public async Task<bool> GenerateCompositePersistenceFileAsync()
        {
            // Returns false when persistence is disabled; with a running client it returns true
            // without generating anything.
            if (!useMeshColliderPersistence) return false;

            if (!HasComponent)
            {
                deprecatedPersistence = true; // allow the generation of a new persistence
                //use temporary client/server to generate the various sub-rigid body persistence files
                await RunInLocalServerAsync(async () => { await GenerateCompositePersistenceFileInternalAsync(); }, null);
                // The deprecated mark is cleared after local generation finishes.
                MarkPersistenceAsDeprecated(false);
            }
            return true;
        }

        private async Task GenerateCompositePersistenceFileInternalAsync()
        {
            await m_component_for_resolve.GenerateCompositePersistenceFile();
        }

        public void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "XdeRigidBody Icon.png", true);
        }

        public void OnDrawGizmosSelected()
        {
            // The COG icon is drawn only when the COG is user-set or a component exists.
            // centerOfGravity is body-local, so it is rotated and offset by the transform.
            if (!overwriteCOG && m_component == null)
                return;
            Gizmos.DrawIcon(transform.position + transform.rotation * centerOfGravity, "XdeCOG.png", true);
        }

        public static string RemoveDiacritics(string strMessage)
        {
            // Maps a fixed set of accented letters to plain ones, then replaces / : * ? " < > |
            // and backslash with #. Example: Bras/Épaule becomes Bras#Epaule.
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, "[éèëêð]", "e");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, "[ÉÈËÊ]", "E");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, "[àáâãäå]", "a");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, "[ÀÁÂÃÄÅ]", "A");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, "[òóôõöø]", "o");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, "[ç]", "c");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, @"[/:*?""<>|]", "#");
            strMessage = System.Text.RegularExpressions.Regex.Replace(strMessage, @"\\", "#");
            return strMessage;
        }
    }
}
