/*
 * Mirrors a Unity rigid-body behaviour onto a remote rigid-body component and back. Configure, or
 * ConfigureInNoPlayMode after CreateInNoPlayModeAsync, copies name, world pose, mass, centre of
 * gravity, inertia, material and persistence settings onto m_icc. ConfigureBehaviour copies the
 * same values from a client component onto a behaviour. Each Read pulls the remote pose into a
 * position triplet, which Interpolate passes to the injected interpolation and the shared state
 * map. Reference counts kept across a body hierarchy under the physics lock move bodies into and
 * out of a manipulated state or a quasi-static state.
 */
using System;
using System.Threading.Tasks;
using XdeNetwork;
using xde.client;
using xde.client.core;
using xde.unity.utils;
using xde_types;
using System.Collections.Generic;
using Zenject;
using xde.unity.math;

namespace RalmeTor.Core.Component {
    public class UCRigidBody : UnityComponent<RigidBody, XdeRigidBody>,
        IBodyComponent, IUnityEditorComponent
    {
        /// <summary>
        /// Shared by every instance and looked up on the first Configure that finds it unset.
        /// </summary>
        private static XdeScene scene;
        [Inject]
        private XdeInterpolation m_interpolation = null;
        /// <summary>
        /// When false and the body has no custom moments of inertia, Configure falls back to dummy
        /// moments. The value is also sent as p_has_composite.
        /// </summary>
        public bool hasComposite = false;
        PositionTriplet m_positionTriplet;
        /// <summary>
        /// Weight and auto-welding settings saved when a body enters the manipulated state, and
        /// restored when the last manipulator leaves.
        /// </summary>
        struct State
        {
            public bool weight;
            public bool automaticWelding;
        }
        State initialState;
        /// <summary>
        /// Counts of manipulators acting on this body. State changes happen only on the 0 to 1 and
        /// 1 to 0 transitions, so nested adds and removes stay balanced.
        /// </summary>
        int linkedManipulators = 0;
        int quasiStaticManipulators = 0;
        /// <summary>
        /// Cache flags: once true, the matching getter returns the stored value without a remote
        /// call unless forced. They stay false in no-play mode, so every call fetches again.
        /// </summary>
        bool centerOfGravityEstimated = false;
        bool principalMomentsOfInertiaEstimated = false;
        bool principalInertiaAxesEstimated = false;
        Displacement disp = xde_displacementf.default_value();
        UnityEngine.Vector3 centerOfGravity = UnityEngine.Vector3.zero;
        UnityEngine.Vector3 principalMomentsOfInertia = UnityEngine.Vector3.zero;
        Matrix3 principalInertiaAxes = Matrix3.identity();
        /// <summary>
        /// Cleared by Create and set by CreateInNoPlayModeAsync. It decides whether fetched inertia
        /// values may be cached.
        /// </summary>
        bool noplaymode = true;
        NormalizedDisplacement normalized_disp;
        /// <summary>
        /// Holds the mass and moments returned by the remote side when the quasi-static state
        /// starts; they are written back when it ends.
        /// </summary>
        vector_double initialMassAndPMOI = new vector_double(); 
        public XdeRigidBody RigidBody => m_behaviour;

        public override void RegisterBehaviour(XdeRigidBody body)
        {
            base.RegisterBehaviour(body);
        }
        /// <summary>
        /// Parent of the first reduced joint found on this body, or null when the body has no
        /// reduced joint or no behaviour.
        /// </summary>
        private XdeRigidBody ParentBody {
            get {
                if (RigidBody == null)
                    return null;
                XdeJoint[] joints = RigidBody.GetComponents<XdeJoint>();
                foreach (var item in joints)
                {
                    if (item.IsReduced)
                        return item.parentBody;
                }
                return null;
            }
        }

        public void RegisterInterpolation()
        {
            m_manager.RegisterBody(m_icc, m_behaviour);
            // Both triplet slots are seeded with the current world pose, so interpolation starts
            // from where the body stands.
            m_positionTriplet.P0 = Displacement.FromTransformWorld(m_behaviour.transform);
            m_positionTriplet.P1 = m_positionTriplet.P0;

        }
        public override void Create()
        {
            // Counters are reset on each creation so counts from an earlier session do not carry
            // over.
            linkedManipulators = 0;
            quasiStaticManipulators = 0;
            noplaymode = false;
            base.Create();

            var parent = ParentBody;
        }
        public override void Configure()
        {
            // A body may have at most one reduced joint. A second one throws, naming the body.
            var joints = RigidBody.GetComponents<XdeJoint>();
            XdeJoint lJoint = null;
            foreach (var item in joints)
            {
                if (item.IsReduced)
                {
                    if (lJoint == null)
                        lJoint = item;
                    else
                        throw new Exception("Rigid body '" + m_behaviour.name + "' has multiple reduced joints");
                }
            }


            // The instance ID is appended so bodies with the same GameObject name still get
            // distinct remote names.
            m_icc.p_name = m_behaviour.name + "_rigidbody_" + m_behaviour.GetInstanceID();
            var rigidbody = RigidBody;
 
            
            var pbody = ParentBody;
            m_icc.p_absolute_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            m_icc.p_mass = rigidbody.mass;
            m_icc.p_WeigthEnabled = rigidbody.weightEnabledOnStart;
            m_icc.p_overwriteCOG = rigidbody.overwriteCOG;
            m_icc.p_CenterOfGravity = rigidbody.centerOfGravity;

            // With neither custom moments nor a composite, the behaviour itself is changed to
            // custom moments of 1e-6/6, about 1.67e-7, on every axis. Because the flag stays set
            // afterward, the warning shows once per body.
            if (rigidbody.customMomentsOfInertia == false && hasComposite == false)
            {
                UnityEngine.Debug.LogWarning("XdeRigidBody " + rigidbody.name + " has no mesh collider, but the moments of inertia were not specified. Using dummy moments of inertia", rigidbody);
                rigidbody.customMomentsOfInertia = true;
                rigidbody.momentsOfInertia = UnityEngine.Vector3.one * 0.000001f / 6.0f;
            }
            m_icc.p_overwriteMomentsOfInertia = rigidbody.customMomentsOfInertia;
            m_icc.p_useFullInertiaMatrix = rigidbody.defineFullInertiaMatrix;
            // Custom moments are sent together with either the full inertia matrix or the
            // principal axes, depending on defineFullInertiaMatrix.
            if (rigidbody.customMomentsOfInertia)
            {
                m_icc.p_PrincipalMomentsOfInertia = rigidbody.momentsOfInertia;
                if (rigidbody.defineFullInertiaMatrix)
                {
                    m_icc.p_fullInertiaMatrix = rigidbody.inertiaMatrix.getAsXsmMatrix();
                }
                else
                {
                    m_icc.p_InertiaAxes = rigidbody.inertiaAxes.getAsXsmMatrix();
                }
            }
            m_icc.p_has_composite = hasComposite;
            m_icc.p_composite_offset = rigidbody.compositeOffset;

            // A contact material asset's Id takes precedence over the plain material value.
            if (rigidbody.contactMaterial != null)
                m_icc.p_material = rigidbody.contactMaterial.Id;
            else
                m_icc.p_material = rigidbody.material;

            if (scene == null)
                scene = UnityEngine.GameObject.FindObjectOfType<XdeScene>();


            // Persistence is enabled only when no same-named body with persistence exists. The
            // check also turns persistence off on every clashing body.
            m_icc.p_use_mesh_collider_persistence = rigidbody.useMeshColliderPersistence && CheckPersistenceFilenameUnity();
            m_icc.p_deprecated_persistence = rigidbody.deprecatedPersistence;
            m_icc.p_persistence_filename = rigidbody.PersistenceFilename;
        }
        /// <summary>
        /// Copies values the other way, from the client component onto the behaviour. It expects
        /// component to be a RigidBody and behaviour an XdeRigidBody. Inertia axes or the full
        /// matrix are rebuilt only when moments are overwritten, and the pose is written to the
        /// transform in world space.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            RigidBody t_client_rigidbody = component as RigidBody;
            XdeRigidBody t_my_rigidbody = behaviour as XdeRigidBody;

            t_my_rigidbody.mass = t_client_rigidbody.p_mass;
            t_my_rigidbody.weightEnabledOnStart = t_client_rigidbody.p_WeigthEnabled;
            t_my_rigidbody.centerOfGravity = t_client_rigidbody.p_CenterOfGravity;
            t_my_rigidbody.momentsOfInertia = t_client_rigidbody.p_PrincipalMomentsOfInertia;
            t_my_rigidbody.compositeOffset = t_client_rigidbody.p_composite_offset;
            t_my_rigidbody.overwriteCOG = t_client_rigidbody.p_overwriteCOG;
            t_my_rigidbody.customMomentsOfInertia = t_client_rigidbody.p_overwriteMomentsOfInertia;
            t_my_rigidbody.defineFullInertiaMatrix = t_client_rigidbody.p_useFullInertiaMatrix;
            if (t_client_rigidbody.p_overwriteMomentsOfInertia)
            {
                if (!t_client_rigidbody.p_useFullInertiaMatrix)
                {
                    t_my_rigidbody.inertiaAxes = new Matrix3();
                    t_my_rigidbody.inertiaAxes.fillFromXsmMatrix(t_client_rigidbody.p_InertiaAxes);
                }
                else
                {
                    t_my_rigidbody.inertiaMatrix = new Matrix3s();
                    t_my_rigidbody.inertiaMatrix.fillFromXsmMatrix(t_client_rigidbody.p_fullInertiaMatrix);
                }
            }

            Displacementd t_server_pos = t_client_rigidbody.p_absolute_position;
            t_server_pos.ToTransformWorld(behaviour.transform);
        }
        public override void Destroy()
        {
            base.Destroy();

            // Clearing the caches makes the next session fetch the centre of gravity and inertia
            // again.
            centerOfGravityEstimated = false;
            centerOfGravity = UnityEngine.Vector3.zero;
            principalMomentsOfInertiaEstimated = false;
            principalMomentsOfInertia = UnityEngine.Vector3.zero;
            principalInertiaAxes = Matrix3.identity();
            principalInertiaAxesEstimated = false;
            m_behaviour.MarkPersistenceAsDeprecated(false);
        }
        /// <summary>
        /// Keeps the previous displacement when m_icc is null, and still feeds it to the triplet.
        /// </summary>
        public override void Read()
        {
            if (m_icc != null)
            {
                m_icc.read_position(ref normalized_disp);
                disp = normalized_disp.displacement;
                // A compressed position is normalised to the body's bounding box and is scaled
                // back as value times size plus min on each axis. For example, 0.5 with min -2 and
                // size 4 gives 0.
                if (normalized_disp.compression_level > 0)
                {
                    var minb = m_manager.Client.BoundingBoxMin(m_icc.getId());
                    var bsizeb = m_manager.Client.BoundingBoxSize(m_icc.getId());
                    disp.position.x = disp.position.x * bsizeb.x + minb.x;
                    disp.position.y = disp.position.y * bsizeb.y + minb.y;
                    disp.position.z = disp.position.z * bsizeb.z + minb.z;
                }
            }
            m_positionTriplet.SetNewDisplacement(disp);
        }

        /// <summary>
        /// When published and the triplet has data, the interpolated pose is stored for this frame.
        /// Otherwise the map keeps the previous value for this frame.
        /// </summary>
        public void Interpolate(bool published)
        {
            if (published)
            {
                if (m_positionTriplet.IsInitialized)
                {
                    XdeRigidBodyStateMap.UpdateValue(m_interpolation.UpdatePosition(m_positionTriplet), m_behaviour, UnityEngine.Time.frameCount);
                }
            }
            else
            {
                XdeRigidBodyStateMap.KeepValue(m_behaviour, UnityEngine.Time.frameCount);
            }
        }

        public async Task<string> GetRBName()
        {
            if (m_icc != null)
                return await m_icc.call_getNameAsync();
            // Returns an empty string before the remote component exists.
            return "";
        }
        public async Task GenerateCompositePersistenceFile()
        {
            if (m_icc != null)
            {
                // Only the remote centre-of-gravity request is issued; the returned value is
                // discarded.
                await m_icc.call_getCOGAsync();
            }
        }
        public async Task<double> GetMass()
        {
            if (m_icc != null)
                return await m_icc.call_getMassAsync();

            // Before creation, the mass set on the behaviour is returned.
            return m_behaviour.mass;
        }
        public async Task SetMass(double mass)
        {
            if (m_icc != null)
                await m_icc.call_setMassAsync(mass);
        }
        public async Task<UnityEngine.Vector3> GetCOG(bool forceRecomputation)
        {
            // Fetches when nothing is cached or recomputation is forced. Without m_icc, it returns
            // the last stored value, zero at first.
            if (m_icc != null && (!centerOfGravityEstimated || forceRecomputation))
            {
                Vector3d cog = await m_icc.call_getCOGAsync();
                centerOfGravity = cog;
                centerOfGravityEstimated = !noplaymode;
            }
            return centerOfGravity;
        }
        public async Task<UnityEngine.Vector3> GetPrincipalMomentsOfInertia(bool forceRecomputation)
        {
            if (m_icc != null && (!principalMomentsOfInertiaEstimated || forceRecomputation))
            {
                Vector3d pmoi = await m_icc.call_getPrincipalMomentsOfInertiaAsync();
                principalMomentsOfInertia = pmoi;
                principalMomentsOfInertiaEstimated = !noplaymode;
            }
            return principalMomentsOfInertia;
        }
        public async Task SetPrincipalMomentsOfInertia(UnityEngine.Vector3 pmoi)
        {
            if (m_icc != null)
                await m_icc.call_setPrincipalMomentsOfInertiaAsync(pmoi);
        }
        public async Task<Matrix3> GetPrincipalInertiaAxes(bool forceRecomputation)
        {
            if (m_icc != null && (!principalInertiaAxesEstimated || forceRecomputation))
            {
                // Reset to identity before filling, so the matrix starts from a known state.
                principalInertiaAxes = Matrix3.identity();
                principalInertiaAxes.fillFromXsmMatrix(await m_icc.call_getPrincipalInertiaAxesAsync());
                principalInertiaAxesEstimated = !noplaymode;
            }
            return principalInertiaAxes;
        }

        private bool CheckPersistenceFilenameUnity()
        {
            // Starts at 1 for this body. Each other same-named body that uses persistence adds 1
            // and has persistence turned off, along with this body.
            int nbWarnings = 1;
            //check if we have homonimous
            if (m_behaviour.transform.parent != null)
            {
                int baseSiblingIndex = m_behaviour.transform.GetSiblingIndex();
                if (m_behaviour.transform.parent.childCount > 1)
                {
                    for (int i = 0; i < m_behaviour.transform.parent.childCount; ++i)
                    {
                        if (baseSiblingIndex != i)
                        {
                            var t_child = m_behaviour.transform.parent.GetChild(i);
                            if (t_child.name == m_behaviour.name)
                            {
                                var t_child_rb = t_child.GetComponent<XdeRigidBody>();
                                if (t_child_rb != null && t_child_rb.useMeshColliderPersistence)
                                {
                                    nbWarnings++;
                                    RigidBody.useMeshColliderPersistence = false;
                                    t_child_rb.useMeshColliderPersistence = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var t_activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                var t_parentObjects = t_activeScene.GetRootGameObjects();

                foreach (var t_parentObj in t_parentObjects)
                {
                    if (t_parentObj != m_behaviour.gameObject && t_parentObj.name == m_behaviour.name)
                    {
                        var t_child_rb = t_parentObj.GetComponent<XdeRigidBody>();
                        if (t_child_rb != null && t_child_rb.useMeshColliderPersistence)
                        {
                            nbWarnings++;
                            RigidBody.useMeshColliderPersistence = false;
                            t_child_rb.useMeshColliderPersistence = false;
                        }
                    }
                }
            }

            if (nbWarnings > 1)
            {
                UnityEngine.Debug.LogWarning(
                    nbWarnings.ToString() + " XdeRigidBodies have the same absolute name, which is forbidden if you want to use persistence"
                    + "\nName: " + XdeRigidBody.GetGameObjectPath(m_behaviour.gameObject)
                    );
            }
            // True only when no clash was found. For example, two sibling bodies both named Wheel
            // with persistence give a count of 2, a warning, and false.
            return nbWarnings == 1;
        }

        public Task CreateInNoPlayModeAsync(XdeClient client)
        {
            // Marks no-play mode so inertia getters never cache values.
            noplaymode = true;
            m_icc = (RigidBody)client.CreateComponent(xde.client.core.RigidBody.Type);
            return Task.FromResult(0);
        }

        public void ConfigureInNoPlayMode()
        {
            // At least one joint of any kind is required.
            if (m_behaviour.GetComponent<XdeJoint>() == null)
                throw new Exception("Rigid body '" + m_behaviour.name + "' requires a joint");
            m_icc.p_name = m_behaviour.name + "_rigidbody_" + m_behaviour.GetInstanceID();
            var rigidbody = RigidBody;
            var pbody = ParentBody;
            m_icc.p_absolute_position = Displacementd.FromTransformWorld(m_behaviour.transform);
            m_icc.p_mass = rigidbody.mass;
            m_icc.p_WeigthEnabled = rigidbody.weightEnabledOnStart;
            m_icc.p_overwriteCOG = rigidbody.overwriteCOG;
            m_icc.p_CenterOfGravity = rigidbody.centerOfGravity;

            // Unlike Configure, this path sets the custom flag but writes no dummy moment values.
            // It also sends the plain material and skips the duplicate-name persistence check.
            if (rigidbody.customMomentsOfInertia == false && hasComposite == false)
            {
                UnityEngine.Debug.LogWarning("XdeRigidBody " + rigidbody.name + " has no mesh collider, but the moments of inertia were not specified. Using dummy moments of inertia");
                rigidbody.customMomentsOfInertia = true;
            }
            m_icc.p_overwriteMomentsOfInertia = rigidbody.customMomentsOfInertia;
            m_icc.p_useFullInertiaMatrix = rigidbody.defineFullInertiaMatrix;
            if (rigidbody.customMomentsOfInertia)
            {
                m_icc.p_PrincipalMomentsOfInertia = rigidbody.momentsOfInertia;
                if (rigidbody.defineFullInertiaMatrix)
                {
                    m_icc.p_fullInertiaMatrix = rigidbody.inertiaMatrix.getAsXsmMatrix();
                }
                else
                {
                    m_icc.p_InertiaAxes = rigidbody.inertiaAxes.getAsXsmMatrix();
                }
            }
            m_icc.p_has_composite = hasComposite;
            m_icc.p_composite_offset = rigidbody.compositeOffset;
            m_icc.p_material = rigidbody.material;
            m_icc.p_use_mesh_collider_persistence = rigidbody.useMeshColliderPersistence;
            m_icc.p_deprecated_persistence = rigidbody.deprecatedPersistence;
            m_icc.p_persistence_filename = rigidbody.PersistenceFilename;

        }

        /// <summary>
        /// Only the first manipulator saves the state and switches the body to the manipulated
        /// state.
        /// </summary>
        public async Task IncreaseLinkedManipulatorIndex()
        {
            linkedManipulators++;
            if (linkedManipulators == 1)
            {
                await SetToManipulatedState(this.RigidBody);
            }
        }
        /// <summary>
        /// The saved state is restored when the count returns to zero.
        /// </summary>
        public async Task DecreaseLinkedManipulatorIndex()
        {
            linkedManipulators--;
            if (linkedManipulators == 0)
            {
                await RestoreState(this.RigidBody);
            }
        }

        /// <summary>
        /// Every body under the topmost parent, this one included, gets its count raised while
        /// physics is locked.
        /// </summary>
        public async Task AddLinkedManipulator()
        {
            await m_manager.LockPhysic();
            var t_topParent = await GetTopmostParentAsync(this.RigidBody);
            List<XdeRigidBody> relatedHierarchy = new List<XdeRigidBody>();

            await XdeRigidBody.GetAllSubRigidBodiesAsync(t_topParent, relatedHierarchy);
            foreach (var t_rb in relatedHierarchy)
            {
                await t_rb.Body.IncreaseLinkedManipulatorIndex();
            }
            await m_manager.UnlockPhysic();
        }
        public async Task RemoveLinkedManipulator()
        {
            await m_manager.LockPhysic();
            
            List<XdeRigidBody> relatedHierarchy = new List<XdeRigidBody>();
            // The topmost parent is found again at removal, so it reflects the welds as they are
            // at that moment.
            var t_topParent = await GetTopmostParentAsync(this.RigidBody);
            await XdeRigidBody.GetAllSubRigidBodiesAsync(t_topParent, relatedHierarchy);
            foreach (var t_rb in relatedHierarchy)
            {
                await t_rb.Body.DecreaseLinkedManipulatorIndex();
            }
            await m_manager.UnlockPhysic();
        }

        public async Task RestoreState(XdeRigidBody rb)
        {
            await rb.EnableWeightAsync(initialState.weight);
            // Auto-welding is re-enabled only if it was on; in that case the weldable joint
            // existed when the state was saved.
            if (initialState.automaticWelding)
                rb.GetComponent<XdeWeldableJoint>().automaticWelding = initialState.automaticWelding;

        }

        public async Task SetToManipulatedState(XdeRigidBody rb)
        {
            XdeWeldableJoint t_weldJoint = rb.GetComponent<XdeWeldableJoint>();
            // Settings are saved before anything is turned off. If auto-welding was on, it is
            // turned off and the body is unwelded.
            initialState.automaticWelding = t_weldJoint != null && t_weldJoint.automaticWelding;

            initialState.weight = rb.WeightEnabled;
            await rb.EnableWeightAsync(false);
            if (t_weldJoint != null)
            {
                bool t_autoWeld = t_weldJoint.automaticWelding;
                t_weldJoint.automaticWelding = false;
                if (t_autoWeld)
                    await t_weldJoint.UnweldAsync();
            }

        }
        /// <summary>
        /// Climbs through parent bodies while the joint and parent are enabled in the hierarchy and
        /// the joint is not an unwelded weldable joint. For example, C welded to B, B on a plain
        /// joint to A, and A with no joint gives A when starting from C.
        /// </summary>
        public async Task<XdeRigidBody> GetTopmostParentAsync(XdeRigidBody rb)
        {
            XdeRigidBody topMost = rb;
            while (true)
            {
                XdeJoint lJoint = topMost.GetComponent<XdeJoint>();
                if (!XdeBehaviour.EnabledInHierarchy(lJoint)) //check if the RB has no joint or if it has a disabled joint
                    return topMost;
                XdeRigidBody lRB = lJoint.parentBody;
                if (!XdeBehaviour.EnabledInHierarchy(lRB)) // check if RB has no parent or if the parent is disabled
                    return topMost;
                bool t_isValidWeld = false;
                if (lJoint as XdeWeldableJoint != null)
                    t_isValidWeld = !await (lJoint as XdeWeldableJoint).WeldedAsync();
                if (t_isValidWeld)//if joint is not welded, return
                    return topMost;
                topMost = lRB;
            }
        }
        async Task IncreaseQuasiStaticManipulatorIndex()
        {
            quasiStaticManipulators++;
            if (quasiStaticManipulators == 1)
            {
                await ActivateQuasiStaticState();
            }
        }
        async Task DecreaseQuasiStaticManipulatorIndex()
        {
            // Guards against going below zero; extra removals leave the count at zero and change
            // nothing.
            if (quasiStaticManipulators <= 0)
            {
                quasiStaticManipulators = 0;
                return;
            }
            quasiStaticManipulators--;
            if (quasiStaticManipulators == 0)
            {
                await CancelQuasiStaticState();
            }
        }

        public async Task AddQuasiStaticManipulator()
        {
            await m_manager.LockPhysic();
            var t_topParent = await GetTopmostParentAsync(this.RigidBody);
            List<XdeRigidBody> relatedHierarchy = new List<XdeRigidBody>();

            await XdeRigidBody.GetAllSubRigidBodiesAsync(t_topParent, relatedHierarchy);
            foreach (var t_rb in relatedHierarchy)
            {
                await t_rb.Body.IncreaseQuasiStaticManipulatorIndex();

            }
            await m_manager.UnlockPhysic();
        }
        public async Task RemoveQuasiStaticManipulator()
        {
            await m_manager.LockPhysic();
            List<XdeRigidBody> relatedHierarchy = new List<XdeRigidBody>();
            var t_topParent = await GetTopmostParentAsync(this.RigidBody);
            await XdeRigidBody.GetAllSubRigidBodiesAsync(t_topParent, relatedHierarchy);
            foreach (var t_rb in relatedHierarchy)
            {
                await t_rb.Body.DecreaseQuasiStaticManipulatorIndex();
            }
            await m_manager.UnlockPhysic();
        }

        /// <summary>
        /// Puts back the mass and moments saved when the quasi-static state started.
        /// </summary>
        async Task CancelQuasiStaticState()
        {
            if (m_icc != null)
            {
                await m_icc.call_replaceMassAndPrincipalMomentsOfInertiaAsync(initialMassAndPMOI);
            }
        }
        async Task ActivateQuasiStaticState()
        {
            if (m_icc != null)
            {
                vector_double zero = new vector_double();
                // Four zeros replace the mass and the principal moments. The remote call returns
                // the previous values, which are kept for CancelQuasiStaticState.
                zero.data = new XSMList<double>();
                for (int i = 0; i < 4; ++i)
                {
                    zero.data.Add(0);
                }
                initialMassAndPMOI = await m_icc.call_replaceMassAndPrincipalMomentsOfInertiaAsync(zero);
            }
        }



    }
}
