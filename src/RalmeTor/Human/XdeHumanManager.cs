/*
 * Keeps a serialized list of human users and manages each user's instantiated body across the
 * network. Most public operations run a private [XdeRPC] method locally and then, in play mode,
 * send the same call to the other peers through the XdeIdentity component. Body morphology is
 * regenerated by a different path for each simulation state, and in the inactive state clients are
 * reached through a synchronized RPC topic keyed by this object's network ID. Attach, detach and
 * calibration need running physics, while structural changes need stopped physics. Attach and
 * detach also hold the scene lock while they step through trackers, couplings and the calibration
 * tool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading.Tasks;
using RalmeTor.Core;
using XdeNetwork;

namespace RalmeTor.Human
{
    [AddComponentMenu("XDE/Human/Human Manager")]
    [RequireComponent(typeof(XdeRPCApi))]
    [RequireComponent(typeof(XdeIdentity))]
    public class XdeHumanManager : MonoBehaviour
    {
        /// <summary>
        /// Per-user settings and state, indexed by user id; every user-scoped method first checks
        /// the id against this list's bounds before using it.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        public List<XdeHumanUser> users = new List<XdeHumanUser>();

        private XdeScene xdeScene;
        private XdeRPCApi rpcApi;
        private XdeIdentity xdeIdentity;

        /// <summary>
        /// State for a delayed calibration: Update adds frame time to calibrateTimer and calibrates
        /// calibrateUserId once the timer reaches calibrateTimerTop, then clears the flag.
        /// </summary>
        private bool calibrateInDt = false;
        private float calibrateTimer = 0F;
        private float calibrateTimerTop = 1F /*s*/;
        private int calibrateUserId = 0;

        /// <summary>
        /// Starts as the bare prefix and becomes prefix + "." + networkID in Start or RebindAsync,
        /// so each manager binds its own topic, for example "human.rpc_update_morpho_topic.7" when
        /// networkID is 7.
        /// </summary>
        private string update_morpho_topic_rpc = update_morpho_topic_prefix;
        private const string update_morpho_topic_prefix = "human.rpc_update_morpho_topic";
        public string UpdateMorphoRpcTopic { get => update_morpho_topic_rpc; }

        void Awake()
        {
            // May be null when the scene has no XdeScene; only the instantiate and destroy paths
            // check for that, and the other paths use it directly.
            xdeScene = GameObject.FindObjectOfType<XdeScene>();
            rpcApi = GetComponent<XdeRPCApi>();
            xdeIdentity = GetComponent<XdeIdentity>();
        }

        async void Start()
        {
            // Built here rather than in Awake so the network ID is read at Start; binding must
            // follow, since the handler is registered under this exact string.
            update_morpho_topic_rpc = update_morpho_topic_prefix + "." + xdeIdentity.networkID;

            // Synchronized RPCs
            await BindAsync();
        }

        async void OnDestroy()
        {
            // Synchronized RPCs
            await UnbindAsync();
        }

        /// <summary>
        /// Registers the handler that clients run when the host broadcasts a morphology update; it
        /// always generates without cleanup and in full (non-runtime) mode, and passes on the
        /// clientMode flag it receives.
        /// </summary>
        async Task BindAsync()
        {
            // Synchronized RPCs
            await rpcApi.BindSynchronizedRPCAsync(
                update_morpho_topic_rpc, 
                async (int userId, float height, float mass, bool clientMode) => await UpdateBodyMorphologyAsync(userId, height, mass, clientMode, cleanAfterGeneration: false, runtime: false)
            );
        }

        async Task UnbindAsync()
        {
            // Synchronized RPCs
            await rpcApi.UnbindSynchronizedRPCAsync(update_morpho_topic_rpc);
        }

        /// <summary>
        /// Unbinds the old topic before rebuilding the name, because once the string changes the
        /// old binding could no longer be named; call this after the network ID changes.
        /// </summary>
        public async Task RebindAsync()
        {
            // Synchronized RPCs
            await rpcApi.UnbindSynchronizedRPCAsync(update_morpho_topic_rpc);
            update_morpho_topic_rpc = update_morpho_topic_prefix + "." + xdeIdentity.networkID;
            await rpcApi.BindSynchronizedRPCAsync(
                update_morpho_topic_rpc,
                async (int userId, float height, float mass, bool clientMode) => await UpdateBodyMorphologyAsync(userId, height, mass, clientMode, cleanAfterGeneration: false, runtime: false)
            );
        }

        void OnEnable()
        {
            // Depends on Awake having set xdeScene, since Unity runs Awake before OnEnable.
            xdeScene.SimulationStateChangedEvent += OnSimulationStateChanged;
        }

        void OnDisable()
        {
            xdeScene.SimulationStateChangedEvent -= OnSimulationStateChanged;
        }

        /// <summary>
        /// Once the simulation goes inactive, every user's couplings are switched off in user
        /// order, each awaited before the next.
        /// </summary>
        private async void OnSimulationStateChanged(SIMULATION_STATE state)
        {
            if (state == SIMULATION_STATE.INACTIVE)
            {
                // Force disabling couplings to avoid calibration problems
                for (int userId=0; userId<users.Count; ++userId)
                    await EnableUserCouplingsAsync(userId, false);
            }
        }

        void Update()
        {
            // Calibration timer
            if (calibrateInDt)
            {
                // Accumulates real frame time; for example, at 60 frames per second with a 5 s
                // threshold the calibration fires after about 300 frames.
                calibrateTimer += Time.deltaTime;

                // Calibrate in X seconds :-)
                if (calibrateTimer >= calibrateTimerTop)
                {
                    calibrateInDt = false;
                    calibrateTimer = 0F;
                    CalibrateUser(calibrateUserId);
                }
            }
        }

        /// <summary>
        /// Same pattern as the methods below: apply the change locally at once, then in play mode
        /// replay it on the other peers only, so this peer never runs it twice.
        /// </summary>
        public void AddUser()
        {
            RPCAddUser();
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCAddUser, XdeRPCMode.Others, null);
        }

        public void CreateUser(int userId)
        {
            // The local call passes clientMode false and the remote call passes true.
            RPCCreateUser(userId, false);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCCreateUser, XdeRPCMode.Others, null, userId, true);
        }

        public void DeleteUser(int userId)
        {
            RPCDeleteUser(userId);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCDeleteUser, XdeRPCMode.Others, null, userId);
        }

        public void RemoveUser()
        {
            RPCRemoveUser();
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCRemoveUser, XdeRPCMode.Others, null);
        }

        public void ColorUser(int userId, Color color)
        {
            RPCColorUser(userId, color.r, color.g, color.b, color.a);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCColorUser, XdeRPCMode.Others, null, userId, color.r, color.g, color.b, color.a);
        }

        public void CreateJointControllers(int userId)
        {
            RPCCreateJointControllers(userId);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCCreateJointControllers, XdeRPCMode.Others, null, userId);
        }

        public void DeleteJointControllers(int userId)
        {
            RPCDeleteJointControllers(userId);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCDeleteJointControllers, XdeRPCMode.Others, null, userId);
        }

        public void ConfigureUser(int userId)
        {
            RPCConfigureUser(userId);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(RPCConfigureUser, XdeRPCMode.Others, null, userId);
        }

        /// <summary>
        /// The local side activates the identities and fills identityData; that byte array is then
        /// sent so the other peers activate matching remote identities.
        /// </summary>
        public void ActivateIdentities(int userId)
        {
            byte[] identityData = null;
            ActivateLocalIdentities(userId, ref identityData);
            if (Application.isPlaying)
                xdeIdentity.CallRPC(ActivateRemoteIdentities, XdeRPCMode.Others, null, userId, identityData);
        }

        [XdeRPC]
        private void RPCAddUser()
        {
            // New users start with height 1.7 and mass 60.0 and have no instance until
            // RPCCreateUser runs.
            users.Add(new XdeHumanUser());
            users[users.Count-1].height = 1.7;
            users[users.Count-1].mass = 60.0;
        }

        [XdeRPC]
        private void RPCCreateUser(int userId, bool clientMode)
        {
            // Any existing instance is removed first, so creating the same id twice replaces the
            // body rather than duplicating it.
            RPCDeleteUser(userId);

            // Creation needs a prefab for this id and stopped physics (or edit mode).
            if (!CheckUserPrefab(userId, "creating") || !CheckPhysicsStop("creating"))
                return;

            // Instantiate user in 3DS
            // Note: Do NOT call body morphology generation here -> this method cannot wait for completion since it is warped by an RPC call that must complete in time :(
            if (xdeScene)
                users[userId].instance = xdeScene.InstantiateGameObject(users[userId].prefab);
            else
                users[userId].instance = Instantiate(users[userId].prefab);

            // Update data
            UpdateBodyTracker(userId);
        }

        [XdeRPC]
        private void RPCDeleteUser(int userId)
        {
            DeleteUserLocal(userId);
        }

        /// <summary>
        /// Returns false only when physics is still running; when there is no instance it returns
        /// true without destroying anything, so callers treat the user as removable.
        /// </summary>
        private bool DeleteUserLocal(int userId)
        {
            // Destroy user instance
            if (!CheckPhysicsStop("deleting"))
                return false;
            if (!CheckUserInstance(userId, "deleting"))
                return true;
            // The scene path is used when a scene exists, and DestroyImmediate otherwise, which
            // also works in edit mode.
            if (xdeScene)
                xdeScene.DestroyGameObject(users[userId].instance, false);
            else
                DestroyImmediate(users[userId].instance);
            return true;
        }

        [XdeRPC]
        private void RPCRemoveUser()
        {
            // Always removes the last user, so the other users keep their ids.
            int userId = users.Count-1;
            if (DeleteUserLocal(userId)) // Returns true if local instance was actually destroyed
                users.RemoveAt(userId);
        }

        [XdeRPC]
        private void RPCColorUser(int userId, float r, float g, float b, float a)
        {
            if (!CheckUserInstance(userId, "coloring"))
                return;

            // A new Diffuse material is built on each call and given to every sub-skeleton, which
            // then refreshes its mesh.
            Material color = new Material(Shader.Find("Diffuse"));
            color.SetColor("_Color", new Color(r, g, b, a));

            XdeSkeleton[] subSkeletons = users[userId].instance.GetComponentsInChildren<XdeSkeleton>();
            for (int s=0; s<subSkeletons.Length; ++s)
            {
                subSkeletons[s].meshMaterial = color;
                subSkeletons[s].UpdateMeshMaterial();
            }
        }

        // JOINT CONTROLLERS
        [XdeRPC]
        public void RPCCreateJointControllers(int userId)
        {
            // Needs an existing instance and stopped physics; existing controllers are cleared
            // first so that repeated calls do not stack them.
            if (!CheckUserInstance(userId, "adding joint controllers") || !CheckPhysicsStop("adding joint controllers"))
                return;
            
            // Remove existing controllers if any
            RPCDeleteJointControllers(userId);

            XdeHumanoid human = users[userId].instance.GetComponentInChildren<XdeHumanoid>();
            // Returns quietly when the instance has no XdeHumanoid, after the old controllers have
            // already been removed.
            if (human == null)
                return;

            Dictionary<string, Transform> humanBones = GetHumanBones(human);

            // Each controller is added only when its bone exists; the arm and forearm controllers
            // set a desiredPosition entry with the left side mirroring the sign of the right, and
            // turn off one control index.
            if (humanBones.ContainsKey("right_arm"))
            {
                XdeSerialHingePDController armPD = humanBones["right_arm"].gameObject.AddComponent<XdeSerialHingePDController>();
                armPD.desiredPosition[0] = 1.5;
                armPD.SetControlEnabled(2, false); // desiredPosition only as (x,y)
            }

            if (humanBones.ContainsKey("right_forearm"))
            {
                XdeSerialHingePDController forearmPD = humanBones["right_forearm"].gameObject.AddComponent<XdeSerialHingePDController>();
                forearmPD.desiredPosition[0] = 0.5;
                forearmPD.SetControlEnabled(1, false); // desiredPosition only as (x,y)
            }

            if (humanBones.ContainsKey("left_arm"))
            {
                XdeSerialHingePDController armPD = humanBones["left_arm"].gameObject.AddComponent<XdeSerialHingePDController>();
                armPD.desiredPosition[0] = -1.5;
                armPD.SetControlEnabled(2, false); // desiredPosition only as (x,y)
            }

            if (humanBones.ContainsKey("left_forearm"))
            {
                XdeSerialHingePDController forearmPD = humanBones["left_forearm"].gameObject.AddComponent<XdeSerialHingePDController>();
                forearmPD.desiredPosition[0] = -0.5;
                forearmPD.SetControlEnabled(1, false); // desiredPosition only as (x,y)
            }

            // The leg controllers set one desiredPosition entry with the same value on both sides
            // and keep every control index enabled.
            if (humanBones.ContainsKey("right_thigh"))
            {
                XdeSerialHingePDController legPD = humanBones["right_thigh"].gameObject.AddComponent<XdeSerialHingePDController>();
                legPD.desiredPosition[1] =-0.2;
            }

            if (humanBones.ContainsKey("right_leg"))
            {
                XdeSerialHingePDController leg2PD = humanBones["right_leg"].gameObject.AddComponent<XdeSerialHingePDController>();
                leg2PD.desiredPosition[0] = 0.2;
            }

            if (humanBones.ContainsKey("left_thigh"))
            {
                XdeSerialHingePDController legPD = humanBones["left_thigh"].gameObject.AddComponent<XdeSerialHingePDController>();
                legPD.desiredPosition[1] =-0.2;
            }

            if (humanBones.ContainsKey("left_leg"))
            {
                XdeSerialHingePDController leg2PD = humanBones["left_leg"].gameObject.AddComponent<XdeSerialHingePDController>();
                leg2PD.desiredPosition[0] = 0.2;
            }
        }

        [XdeRPC]
        public void RPCDeleteJointControllers(int userId)
        {
            // Collects both controller types across the whole instance hierarchy and removes them
            // at once with DestroyImmediate.
            if (!CheckUserInstance(userId, "deleting joint controllers") || !CheckPhysicsStop("deleting joint controllers"))
                return;

            List<UnityEngine.Component> controllers = new List<UnityEngine.Component>();
            controllers.AddRange(users[userId].instance.GetComponentsInChildren<XdeUnitJointPDController>());
            controllers.AddRange(users[userId].instance.GetComponentsInChildren<XdeSerialHingePDController>());

            for (int c=0; c<controllers.Count; ++c)
                DestroyImmediate(controllers[c]);
        }

        /// <summary>
        /// Builds a name-to-transform map of the bones that are present; a missing bone is simply
        /// absent, so callers must check ContainsKey, and a null humanoid gives an empty map.
        /// </summary>
        private Dictionary<string, Transform> GetHumanBones(XdeHumanoid human)
        {
            Dictionary<string, Transform> humanBones = new Dictionary<string, Transform>();
            if (human == null)
                return humanBones;

            AddHumanBone(human, "waist", ref humanBones);
            AddHumanBone(human, "lumbar_spine_5", ref humanBones);
            AddHumanBone(human, "thoracic_spine_4", ref humanBones);
            AddHumanBone(human, "neck", ref humanBones);
            AddHumanBone(human, "head", ref humanBones);
            AddHumanBone(human, "right_clavicular", ref humanBones);
            AddHumanBone(human, "right_arm", ref humanBones);
            AddHumanBone(human, "right_forearm", ref humanBones);
            AddHumanBone(human, "right_hand", ref humanBones);
            AddHumanBone(human, "left_clavicular", ref humanBones);
            AddHumanBone(human, "left_arm", ref humanBones);
            AddHumanBone(human, "left_forearm", ref humanBones);
            AddHumanBone(human, "left_hand", ref humanBones);
            AddHumanBone(human, "right_thigh", ref humanBones);
            AddHumanBone(human, "right_leg", ref humanBones);
            AddHumanBone(human, "right_ankle", ref humanBones);
            AddHumanBone(human, "right_toes", ref humanBones);
            AddHumanBone(human, "left_thigh", ref humanBones);
            AddHumanBone(human, "left_leg", ref humanBones);
            AddHumanBone(human, "left_ankle", ref humanBones);
            AddHumanBone(human, "left_toes", ref humanBones);
            return humanBones;
        }

        private void AddHumanBone(XdeHumanoid human, string boneName, ref Dictionary<string, Transform> humanBones)
        {
            // With a plain name, Transform.Find looks only at direct children, so each bone must
            // sit directly under the humanoid.
            Transform bone = human.transform.Find(boneName);
            if (bone != null)
                humanBones.Add(boneName, bone);
        }

        [XdeRPC]
        public void RPCConfigureUser(int userId)
        {
            // Copies the user's contact material, collision group and client id onto the whole
            // instance, and needs stopped physics.
            if (!CheckUserInstance(userId, "configure") || !CheckPhysicsStop("configure"))
                return;

            // Set contact material, collision group, mesh material
            foreach (XdeSkeleton subSkeleton in users[userId].instance.GetComponentsInChildren<XdeSkeleton>())
            {
                subSkeleton.contactMaterial = users[userId].contactMaterial;
                foreach (XdeRigidBody body in subSkeleton.GetComponentsInChildren<XdeRigidBody>())
                {
                    // The list is cleared first, so each rigid body ends up in exactly one group,
                    // the user's.
                    body.collisionGroups.Clear();
                    body.collisionGroups.Add(users[userId].collisionGroup);
                    body.contactMaterial = users[userId].contactMaterial;
                }
            }

            // Update client Ids
            foreach (XdeIdentity identity in users[userId].instance.GetComponentsInChildren<XdeIdentity>())
                identity.clientId = users[userId].clientId;

            // Update client Ids            
            foreach (XdeNetworkCuller culler in users[userId].instance.GetComponentsInChildren<XdeNetworkCuller>())
                culler.filter = users[userId].clientId;
        }

        // IDENTITIES
        // Called in RPC API client mode -> serializes values from API function
        public void ActivateLocalIdentities(int userId, ref byte[] identityData)
        {
            // When the check fails, identityData stays as the caller passed it (null from
            // ActivateIdentities).
            if (!CheckUserInstance(userId, "identities") || !CheckPhysicsStop("identities"))
                return;

            // Collects the ids of the identities that were activated locally; they are the values
            // sent to the other peers.
            XSMList<int> allIds = XdeIdentity.ActivateLocalIdentities(users[userId].instance);

            // Serialize
            xde_types.vector_int vector = new xde_types.vector_int();
            vector.data = allIds;
            // The buffer is sized from the vector first and then filled from offset 0.
            int size = xde_types.xde_vector_int.size(ref vector);
            identityData = new byte[size];
            xde_types.xde_vector_int.serialize(identityData, vector, 0);
        }

        [XdeRPC]
        public void ActivateRemoteIdentities(int userId, byte[] identityData)
        {
            // On the receiving side, deserializes the ids from offset 0 and activates remote
            // identities with the same ids on this peer's copy of the instance.
            if (!CheckUserInstance(userId, "identities") || !CheckPhysicsStop("identities"))
                return;

            // Deserialize
            xde_types.vector_int vector = new xde_types.vector_int();
            xde_types.xde_vector_int.deserialize(identityData, ref vector, 0);

            XdeIdentity.ActivateRemoteIdentities(users[userId].instance, vector.data);
        }

#region [OPERATIONS]

        // Update morpho + tracker + couplings
        public async Task UpdateUserAsync(int userId)
        {
            // Update morphology and skinning
            await UpdateBodyMorphologyAsync(userId);

            // Update tracker device
            UpdateBodyTracker(userId);
        }

        // Attach human tracker + hand trackers + couplings
        public async void AttachUser(int userId)
        {
            // Fire-and-forget wrapper for callers that cannot await; the success result is
            // discarded.
            await AttachUserAsync(userId);
        }

        // Attach human tracker + hand trackers + couplings
        public async Task<bool> AttachUserAsync(int userId)
        {
            // Returns true only when the body tracker attaches; with no body tracker, or a failed
            // attach, nothing else is attached and the result is false.
            bool success = false;
            if (!CheckUserInstance(userId, "attaching") || !CheckPhysicsStart("attaching"))
                return success;

            XdeHumanTracker bodyTracker = users[userId].instance.GetComponentInChildren<XdeHumanTracker>();
            if (bodyTracker != null)
            {
                // The scene lock covers the whole sequence: body tracker first, then hand
                // trackers, couplings and the calibration tool.
                await xdeScene.AcquireLock();
                if (await bodyTracker.AttachAsync())
                {
                    await AttachHandTrackersAsync(userId, true);
                    await EnableUserCouplingsAsync(userId, true);

                    Core.Device.TelvinixCalibrationTool calibrationTool = GetUserTelvinixCalibrationTool(userId);
                    if (calibrationTool != null)
                        await calibrationTool.AttachAsync();

                    success = true;
                }
                // Released on both the success and the failure branch of the attach.
                await xdeScene.ReleaseLock();
            }

            return success;
        }

        // Detach human tracker + hand trackers + couplings
        public async void DetachUser(int userId)
        {
            // Fire-and-forget wrapper around DetachUserAsync.
            await DetachUserAsync(userId);
        }

        // Detach human tracker + hand trackers + couplings
        public async Task DetachUserAsync(int userId)
        {
            // Detaches in the reverse of the attach order: calibration tool, couplings, hand
            // trackers, then body tracker, all under the scene lock.
            if (!CheckUserInstance(userId, "detaching") || !CheckPhysicsStart("detaching"))
                return;

            await xdeScene.AcquireLock();
            Core.Device.TelvinixCalibrationTool calibrationTool = GetUserTelvinixCalibrationTool(userId);
            if (calibrationTool != null)
                await calibrationTool.DetachAsync();
            await EnableUserCouplingsAsync(userId, false);
            await AttachHandTrackersAsync(userId, false);
            XdeHumanTracker bodyTracker = users[userId].instance.GetComponentInChildren<XdeHumanTracker>();
            if (bodyTracker != null)
                await bodyTracker.DetachAsync();
            await xdeScene.ReleaseLock();
        }

        private async Task AttachHandTrackersAsync(int userId, bool attach)
        {
            if (!CheckUserInstance(userId, "attaching/detaching hand trackers"))
                return;
            
            // Only trackers that are enabled in the hierarchy are touched, and each one is awaited
            // before the next.
            XdeSkeletonTracker[] trackers = users[userId].instance.GetComponentsInChildren<XdeSkeletonTracker>();
            for (int t=0; t<trackers.Length; ++t)
            {
                if (XdeBehaviour.EnabledInHierarchy(trackers[t]) && trackers[t] is not XdeHumanTracker) // Human body tracker must be disabled to be operated with calibration tool separately from hand trackers
                    await (attach ? trackers[t].AttachAsync() : trackers[t].DetachAsync());
            }
        }

        /// <summary>
        /// Switches four kinds of coupling in a fixed order, skipping components that are disabled
        /// in the hierarchy; for position-based manipulators, enabling means attach and disabling
        /// means detach.
        /// </summary>
        private async Task EnableUserCouplingsAsync(int userId, bool enable)
        {
            if (!CheckUserInstance(userId, "modifying couplings"))
                return;

            XdeSerialHingePDController[] bodyCouplings = users[userId].instance.GetComponentsInChildren<XdeSerialHingePDController>();
            for (int d=0; d<bodyCouplings.Length; ++d)
            {
                if (XdeBehaviour.EnabledInHierarchy(bodyCouplings[d]))
                    await bodyCouplings[d].SetWholeControlEnabledAsync(enable);
            }

            XdeInternalPDcoupling[] handBodyCouplings = users[userId].instance.GetComponentsInChildren<XdeInternalPDcoupling>();
            for (int b = 0; b < handBodyCouplings.Length; ++b)
            {
                if (XdeBehaviour.EnabledInHierarchy(handBodyCouplings[b]))
                    await handBodyCouplings[b].EnableCouplingAsync(enable);
            }

            XdeCartesianPDcoupling[] cpdCouplings = users[userId].instance.GetComponentsInChildren<XdeCartesianPDcoupling>();
            for (int c = 0; c < cpdCouplings.Length; ++c)
            {
                if (XdeBehaviour.EnabledInHierarchy(cpdCouplings[c]))
                    await cpdCouplings[c].EnableCouplingAsync(enable);
            }

            XdePositionBasedManipulator[] pbmCouplings = users[userId].instance.GetComponentsInChildren<XdePositionBasedManipulator>();
            for (int m = 0; m < pbmCouplings.Length; ++m)
            {
                if (XdeBehaviour.EnabledInHierarchy(pbmCouplings[m]))
                {
                    if (enable)
                        await pbmCouplings[m].AttachAsync();
                    else
                        await pbmCouplings[m].DetachAsync();
                }
            }
        }

        // One-time calibration of rotation offsets and heading offset
        // Note: Ensure user is not swaying more than a couple of degrees
        public void CalibrateUser(int userId)
        {
            // Needs running physics; calibrates the body tracker's rotation offsets and the
            // calibration tool when each is present.
            if (!CheckUserInstance(userId, "calibrating") || !CheckPhysicsStart("calibrating"))
                return;

            XdeHumanTracker bodyTracker = users[userId].instance.GetComponentInChildren<XdeHumanTracker>();
            if (bodyTracker != null)
                bodyTracker.CalibrateRotationOffsets();

            Core.Device.TelvinixCalibrationTool calibrationTool = GetUserTelvinixCalibrationTool(userId);
            if (calibrationTool != null)
                calibrationTool.Calibrate();
        }

        // Calibration starting in X seconds
        public void CalibrateUserInDt(int userId)
        {
            // Starts or restarts the countdown with a 5 s threshold; a second call before it fires
            // resets the timer and replaces the user id.
            calibrateInDt = true;
            calibrateTimer = 0F;
            calibrateTimerTop = 5F;
            calibrateUserId = userId;
        }

        // Quick height update for teaching pendant
        // Gets called by UI
        // Update morpho, skins, and tracker target
        public async void SetUser0Height(float height)
        {
            await SetUser0HeightAsync(height);
        }

        // Quick height update for teaching pendant
        // Gets called by UI
        // Update morpho, skins, and tracker target
        public async Task SetUser0HeightAsync(float height)
        {
            // Does nothing when there are no users; otherwise it stores the new height and
            // regenerates user 0 through the state-dependent morphology path, then updates its
            // tracker.
            if (users.Count < 1)
                return;

            users[0].height = height;
            await UpdateUserAsync(0);
        }

        private Core.Device.TelvinixCalibrationTool GetUserTelvinixCalibrationTool(int userId)
        {
            // Looks up the tool on the user instance without checking it; callers check the
            // instance first.
            return users[userId].instance.GetComponentInChildren<Core.Device.TelvinixCalibrationTool>();
        }

        // Modify sim morphology according to mass and taille
        // Morph generation is linear, skin generation is based on nodes positions
        // Warning: Calling calibration methods after this will reset offsets which were set inside Unity, but will keep manually applied offsets
        private async Task UpdateBodyMorphologyAsync(int userId, float height, float mass, bool clientMode, bool cleanAfterGeneration = true, bool runtime = false)
        {
            // Writes stature and mass into the morphological parameters when they exist, then
            // regenerates the humanoid: client subcomponents when clientMode is set, full
            // subcomponents otherwise, or a runtime morphology update when runtime is true.
            if (!CheckUserInstance(userId, "updating"))
                return;

            // Direct update from inspector (or runtime?)
            XdeMorphologicalParameters parameters = users[userId].instance.GetComponentInChildren<XdeMorphologicalParameters>();
            if (parameters != null)
            {
                parameters.stature = height;
                parameters.mass = mass;
            }

            // Update instance
            XdeHumanoid human = users[userId].instance.GetComponentInChildren<XdeHumanoid>();
            if (human != null)
            {
                if (!runtime)
                {
                    if (clientMode)
                        await human.GenerateClientSubComponentsAsync(false);
                    else
                        await human.GenerateSubComponentsAsync(false, cleanAfterGeneration);
                }
                else
                    await human.UpdateMorphologyAsync();
            }
        }

        /// <summary>
        /// Runs the humanoid's cleanup step on its own, for generations that were done with
        /// cleanAfterGeneration false.
        /// </summary>
        private async Task UpdateBodyMorphologyCleanupAsync(int userId)
        {
            if (!CheckUserInstance(userId, "updating"))
                return;

            XdeHumanoid human = users[userId].instance.GetComponentInChildren<XdeHumanoid>();
            if (human != null)
                await human.GenerateSubComponentsCleanupAsync();
        }

        // Modify sim morphology according to mass and taille
        // Morph generation is linear, skin generation is based on nodes positions
        // Warning: Calling calibration methods after this will reset offsets which were set inside Unity, but will keep manually applied offsets
        private async Task UpdateBodyMorphologyAsync(int userId)
        {
            // In edit mode a single full generation runs with cleanup.
            if (!Application.isPlaying) // Offline/runtime mode
                await UpdateBodyMorphologyAsync(userId, (float)users[userId].height, (float)users[userId].mass, false);
            else if (xdeScene.SimulationState == SIMULATION_STATE.INACTIVE) // Startup mode
            {
                // In the inactive state the host generates without cleanup, waits for the clients
                // to regenerate in client mode through the synchronized topic, and only then
                // cleans up.
                await UpdateBodyMorphologyAsync(userId, (float)users[userId].height, (float)users[userId].mass, false, cleanAfterGeneration: false);
                await rpcApi.CallSynchronizedRPCAsync(update_morpho_topic_rpc, false, userId, (float)users[userId].height, (float)users[userId].mass, true);
                await UpdateBodyMorphologyCleanupAsync(userId);
            }
            else if (xdeScene.SimulationState == SIMULATION_STATE.ACTIVE) // DT mode
                await UpdateBodyMorphologyAsync(userId, (float)users[userId].height, (float)users[userId].mass, false, runtime: true);
            else
                Debug.Log("Physics must be active or inactive before updating body morphology");
        }

        /// <summary>
        /// Async void, so callers such as RPCCreateUser do not wait for the device to be applied.
        /// </summary>
        private async void UpdateBodyTracker(int userId)
        {
            if (!CheckUserInstance(userId, "updating"))
                return;

            XdeHumanTracker tracker = users[userId].instance.GetComponentInChildren<XdeHumanTracker>();
            if (tracker != null)
            {
                tracker.device = users[userId].device;
                // The device is pushed to the running component only in play mode with active
                // physics; otherwise only the field is set.
                if (Application.isPlaying && xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
                    await tracker.Component.SetDevice();
            }
        }

        /// <summary>
        /// Fails in edit mode and in any state other than ACTIVE.
        /// </summary>
        private bool CheckPhysicsStart(string message)
        {
            if (!Application.isPlaying || xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                Debug.Log("Physics must be running before " + message);
                return false;
            }
            return true;
        }

        private bool CheckPhysicsStop(string message)
        {
            // Passes in edit mode whatever the state; in play mode only INACTIVE passes.
            if (Application.isPlaying && xdeScene.SimulationState != SIMULATION_STATE.INACTIVE)
            {
                Debug.Log("Physics must be stopped before " + message);
                return false;
            }
            return true;
        }

        private bool CheckUserInstance(int userId, string message)
        {
            // Rejects ids out of range as well as users with no instance, so indexing
            // users[userId] after it is within range.
            if (userId < 0 || userId >= users.Count || users[userId].instance == null)
            {
                Debug.Log("Could not find user instance " + userId + " when " + message);
                return false;
            }
            return true;
        }

        private bool CheckUserPrefab(int userId, string message)
        {
            // Same check as above, applied to the prefab, which is needed before any instance
            // exists.
            if (userId < 0 || userId >= users.Count || users[userId].prefab == null)
            {
                Debug.Log("Could not find user prefab " + userId + " when " + message);
                return false;
            }
            return true;
        }
#endregion
    }
}
