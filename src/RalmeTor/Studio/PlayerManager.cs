/*
 * Keeps a fixed list of player slots, each with a template index, a stored pose, height, mass and
 * network identity ids, and creates or destroys a player object from the chosen template when a
 * slot's type changes. On the primary client the slot data is packed into a byte array and sent on
 * a synchronized RPC topic. The receiving clients unpack it, destroy their local copies and
 * rebuild the listed slots as remote copies that reuse the sent identity ids. Application mode
 * changes decide which child nodes and colliders are active, whether the scene camera shows, which
 * client owns the players' identities, and when the posture of chosen nodes is saved or restored.
 * Awake finds the scene components before Start binds the RPC handlers, and players are only
 * switched while the simulation state is active.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using UnityEngine;

using xde_types;
using xde.unity.math;

using RalmeTor.Assembly;
using RalmeTor.Control;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Utils;

using XdeNetwork;

using Zenject;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The XdeIdentity broadcasts the RPC* methods by their name. The XdeRPCApi carries the
    /// topic-based synchronized RPCs bound in Start.
    /// </summary>
    [RequireComponent(typeof(XdeIdentity))]
    [RequireComponent(typeof(XdeRPCApi))]
    public class PlayerManager : MonoBehaviour
    {

        // Events

        public delegate void PlayerChangedHandler();
        public delegate void PlayerRefreshedHandler();
        /// <summary>
        /// Raised at the end of every PostConfigureAllPlayers call, so after each switch, reset or
        /// received sync.
        /// </summary>
        public event PlayerChangedHandler PlayerChanged;
        /// <summary>
        /// Raised only by RefreshAllPlayersAsync, and only when at least one slot actually
        /// switched.
        /// </summary>
        public event PlayerRefreshedHandler PlayerRefreshed;

        // Properties

        public int PlayerCount { get { return players.Count; } }
        /// <summary>
        /// A valid id only means the slot exists; PlayerIsCreated also checks that an object is
        /// instantiated in it.
        /// </summary>
        public bool PlayerIsValid(int playerId)
        {
            return playerId >= 0 && playerId < players.Count;
        }

        public GameObject Player(int playerId)
        {
            // Gives null for out-of-range ids, and a valid but empty slot also yields null.
            if (!PlayerIsValid(playerId)) return null;
            return players[playerId].player;
        }

        public List<GameObject> Players
        {
            get
            {
                // A new list on each get, with one entry per slot and null for empty slots, so
                // list indices equal player ids.
                List<GameObject> list = new List<GameObject>();
                for(int i = 0; i < players.Count; i++)
                    list.Add(players[i].player);
                return list;
            }
        }

        public int PlayerType(int playerId)
        {
            // An empty slot reports -1 even when its stored templateId holds a value, for example
            // right after deserialization and before the remote copy is built.
            if (!PlayerIsCreated(playerId)) return -1;
            return players[playerId].templateId;
        }

        public List<int> PlayerTypes()
        {
            // Always as long as players, with -1 for each empty slot.
            List<int> list = new List<int>();
            for (int i = 0; i < players.Count; i++)
                list.Add(PlayerType(i));
            return list;
        }

        public Displacement PlayerPosition(int playerId)
        {
            if (!PlayerIsCreated(playerId)) return Displacement.identity;
            // Reads the live transform, not the stored position field, which is only refreshed on
            // save, switch or serialization.
            return Displacement.FromTransformWorld(players[playerId].player.transform);
        }

        public bool PlayerIsCreated(int playerId)
        {
            return PlayerIsValid(playerId) && players[playerId].player != null;
        }

        /// <summary>
        /// Example: a client id of "player_3" gives "3", so 3 - 1 = 2. An id shorter than seven
        /// characters makes Substring throw, and a non-numeric tail makes int.Parse throw.
        /// </summary>
        public int ClientPlayerId
        {
            get
            {
                // XDE id is like player_X where X is the playerId + 1
                return int.Parse( xdeClientConfig.desc.id.Substring(7) ) - 1;
            }
        }

        public bool ClientPlayerIsCreated
        {
            get { return PlayerIsCreated(ClientPlayerId); }
        }

        public bool PlayerIsHuman(int playerId)
        {
            // Returns false for every id.
            return false;
        }

        public float PlayerHeight(int playerId)
        {
            // These fallbacks are the same as the PlayerDesc defaults of 1.7 m and 60 kg.
            if (!PlayerIsValid(playerId)) return 1.7f;
            return players[playerId].height;
        }

        public float PlayerMass(int playerId)
        {
            if (!PlayerIsValid(playerId)) return 60.0f;
            return players[playerId].mass;
        }

        public double[] GetPlayerMorphoParams(int playerId)
        {
            // Always a zeroed array of 21 values, whatever the id.
            return new double[21];
        }

        public bool CheckPlayerMorpho(int playerId)
        {
            return true;
        }

        public bool PlayerShowSkin(int playerId)
        {
            return true;
        }

        public async Task<bool> PlayerIsAttached(int playerId)
        {
            // Completes at once with false for every id.
            return await Task.FromResult(false);
        }

        /// <summary>
        /// The scene camera is hidden in simulation modes only when this is true.
        /// </summary>
        public bool ClientPlayerHasCamera
        {
            get
            {
                // Checks for an active and enabled Camera anywhere under the local player's
                // object.
                if (!ClientPlayerIsCreated) return false;
                Camera[] cams = Player(ClientPlayerId).GetComponentsInChildren<Camera>();
                foreach (Camera cam in cams)
                {
                    if (cam.isActiveAndEnabled) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The steps run in a fixed order. The leaving mode is handled first (head plane, then the
        /// posture save). Entering simulation syncs the other clients before authority is handed
        /// over. Node visibility is reset, and only then are postures restored.
        /// </summary>
        public async Task ApplicationModeChanged(ApplicationManager.ApplicationMode previousMode,
            ApplicationManager.ApplicationMode newMode)
        {

            // Avoid XdeHuman's motion sickness issue in simulation mode
            if (previousMode == ApplicationManager.ApplicationMode.SIMULATION)
            {
                // Only player 0 gets its head plane turned back on.
                AvoidMotionSickness(0);
            }


            // The master client send its player to all the others
            if (newMode == ApplicationManager.ApplicationMode.SIMULATION)
            {
                // The primary pushes the player data, so the other clients have matching remote
                // objects before their identities are reassigned below.
                await SynchronizeAllClients();
            }

            // Store the last posture of the user
            if (previousMode == ApplicationManager.ApplicationMode.PREPARATION)
            {
                // The save is broadcast to all clients while the preparation nodes are still in
                // place, before ResetAllPlayers switches them for the new mode.
                SavePlayersPostures();
            }


            // Update players authority
            await UpdatePlayersAuthority(newMode != ApplicationManager.ApplicationMode.SIMULATION);
            // The flag is true in every mode but SIMULATION. Then all player identities go to
            // "player_1", and in simulation player i goes to "player_{i+1}". The same flag is
            // applied locally and also sent on the synchronized topic.
            await rpcApi.CallSynchronizedRPCAsync(update_authority_topic_rpc, false,
                newMode != ApplicationManager.ApplicationMode.SIMULATION);

            // Show/Hide nodes
            ResetAllPlayers();

            // Get back to the last posture of the user
            if (newMode == ApplicationManager.ApplicationMode.PREPARATION)
            {
                // Restored after ResetAllPlayers has shown the preparation nodes for the new mode.
                ResetPlayersPostures();
            }

            // Update players' outline grab
            if (newMode == ApplicationManager.ApplicationMode.SIMULATION)
            {
                // Done last so the outline grabs point at the hands of players whose authority has
                // already been set.
                UpdatePlayersOutlineGrab();
            }
        }

        // Monobehaviour implementation

        void Awake()
        {
            // Find components
            xdeScene = FindObjectOfType<XdeScene>();
            xdeIdentity = GetComponent<XdeIdentity>();
            objectManager = FindObjectOfType<ObjectManager>();
            rpcApi = GetComponent<XdeRPCApi>();
            xdePeersMonitor = FindObjectOfType<XdePeersMonitor>();
            // Of these lookups, only rpcApi is checked. It is a required component, so a null here
            // means it was removed.
            if (rpcApi == null) Debug.LogError("Missing rpcAPI", this);

            // Fill the players' names array (if needed)
            if (playerTemplates.Count != playerTemplatesNames.Count)
            {
                // The name list is made to match the template list one to one, so a name index is
                // also a template index.
                Debug.Log(
                    "The length of playerTemplates and playerTemplatesNames do not match. Filling with arbitrary data"
                );
                // Extra names are dropped from the end.
                while (playerTemplatesNames.Count > playerTemplates.Count)
                    playerTemplatesNames.RemoveAt(playerTemplates.Count);
                // Names for templates without one are derived from the template object name.
                for (int i = playerTemplatesNames.Count; i < playerTemplates.Count; i++)
                {
                    // A null template still gets an entry, so later indices stay aligned.
                    if (playerTemplates[i] == null) playerTemplatesNames.Add("INVALID");
                    else
                    {
                        // Remove "Player" and everything after "_" if any
                        string pname = playerTemplates[i].transform.name;
                        // Example: "PlayerOperator_Left" becomes "Operator_Left", is cut at the
                        // underscore to "Operator", and becomes "OPERATOR". Replace removes every
                        // occurrence, not just a prefix.
                        pname = pname.Replace("Player", "");
                        int index = pname.IndexOf('_');
                        string name = index != -1 ? pname.Substring(0, index) : pname;
                        name = name.ToUpper();
                        playerTemplatesNames.Add(name);
                    }
                }
            }
        }

        async void Start()
        {
            // The parameter order of each handler must match the arguments passed at its call
            // site. Here that is the requesting client id, passed by SynchronizeClient.
            await rpcApi.BindSynchronizedRPCAsync<string>(request_sync_topic_rpc, async (clientId) =>
            {
                await SynchronizeMaster(clientId);
            });
            // Carries the serialized slot data and a target client id; an empty id means every
            // receiver applies it.
            await rpcApi.BindSynchronizedRPCAsync<byte[], string>(send_player_data_topic_rpc, async (playersData, clientId) =>
            {
                await SendHumanDataAsync(playersData, clientId);
            });
            // The handler passes cleanAfterGeneration as false.
            await rpcApi.BindSynchronizedRPCAsync<int, bool, string>(update_morpho_topic_rpc, async
                (userId, isMaster, clientId) =>
            {
                await UpdateBodyMorphologyAsync(userId, isMaster, clientId, false);
            });
            // The receiving side of the authority broadcast in ApplicationModeChanged.
            await rpcApi.BindSynchronizedRPCAsync<bool>(update_authority_topic_rpc, async (toMaster) =>
            {
                await UpdatePlayersAuthority(toMaster);
            });
        }

        /// <summary>
        /// Unbinds the same four topics bound in Start.
        /// </summary>
        async void OnDestroy()
        {
            await rpcApi.UnbindSynchronizedRPCAsync(request_sync_topic_rpc);
            await rpcApi.UnbindSynchronizedRPCAsync(send_player_data_topic_rpc);
            await rpcApi.UnbindSynchronizedRPCAsync(update_morpho_topic_rpc);
            await rpcApi.UnbindSynchronizedRPCAsync(update_authority_topic_rpc);
        }

        // Implementation

        // User Manager
        private void ShowSceneCamera(bool show)
        {
            sceneCamera.SetActive(show);
        }

        public async Task CreatePlayerAsync(int playerId)
        {
            // Template 0 is the default player type.
            await SwitchPlayerTypeAsync(playerId, 0);
        }

        public async Task DeletePlayerAsync(int playerId)
        {
            // The selection is dropped first, so the object manager does not keep the transform of
            // an object about to be destroyed.
            if (PlayerIsCreated(playerId) && objectManager.CurrentTarget == Player(playerId).transform)
                objectManager.UnselectTarget();
            // A template id of -1 means the slot is destroyed and left empty.
            await SwitchPlayerTypeAsync(playerId, -1);
            // The pose saved during destruction is cleared, so a later create starts at identity
            // rather than where the deleted player stood.
            if (PlayerIsValid(playerId))
                players[playerId].position = Displacement.identity;
        }

        /// <summary>
        /// Returns false and changes nothing in four cases: the simulation is inactive, the id is
        /// invalid, the same template is already created, or an empty slot is asked to be deleted.
        /// Otherwise it returns true, even when the new template id is out of range and the slot
        /// ends up empty.
        /// </summary>
        public async Task<bool> SwitchPlayerTypeAsync(int playerId, int templateId)
        {
            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE) return await Task.FromResult(false);
            if (!PlayerIsValid(playerId)) return await Task.FromResult(false);
            // CheckPlayerMorpho returns true, so an unchanged template on a created player is a
            // no-op.
            if (PlayerIsCreated(playerId) && CheckPlayerMorpho(playerId) && templateId == players[playerId].templateId) return await Task.FromResult(false);
            if (!PlayerIsCreated(playerId) && templateId == -1) return await Task.FromResult(false);

            // The current pose is captured before destruction, so the replacement appears where
            // the old object stood.
            if (PlayerIsCreated(playerId))
            {
                players[playerId].position =
                    Displacement.FromTransformWorld(players[playerId].player.transform);
                await xdeScene.DestroyGameObjectAsync(players[playerId].player, false);
                // createdPlayers lists the slots this client built as master. That list is what
                // SerializePlayersData sends.
                createdPlayers.Remove(playerId);
            }
            // The template id is stored even when no object can be built from it. PlayerType still
            // reports -1 for that slot because it is empty.
            players[playerId].templateId = templateId;
            if (templateId >= 0 && templateId < playerTemplates.Count &&
                playerTemplates[templateId] != null)
            {
                players[playerId].player = Instantiate(playerTemplates[templateId]);
                // Passing true activates local identities and records their ids in the slot's
                // idArray for later syncs.
                await UpdatePlayerAsync(playerId, true);
                createdPlayers.Add(playerId);
                // The posture is snapshotted right away, so a restore has data for this template's
                // node hierarchy.
                SavePlayerPosture(playerId);
            }

            PostConfigureAllPlayers();

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Builds a remote copy from the template id and identity ids received in a sync. It does
        /// not touch createdPlayers.
        /// </summary>
        private async Task CreatePlayerSlaveAsync(int playerId)
        {
            if (!PlayerIsValid(playerId)) return;
            await DeletePlayerSlaveAsync(playerId);
            int templateId = players[playerId].templateId;
            // An empty or out-of-range template leaves the slot empty after the old copy is
            // destroyed.
            if (templateId < 0 || templateId >= playerTemplates.Count || playerTemplates[templateId] == null) return;
            players[playerId].player = Instantiate(playerTemplates[templateId]);
            // Passing false activates remote identities with the received idArray.
            await UpdatePlayerAsync(playerId, false);
        }

        private async Task DeletePlayerSlaveAsync(int playerId)
        {
            if (PlayerIsCreated(playerId))
            {
                await xdeScene.DestroyGameObjectAsync(players[playerId].player, false);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper: the caller cannot await the switches.
        /// </summary>
        public async void RefreshAllPlayers(List<int> playerTypes)
        {
            await RefreshAllPlayersAsync(playerTypes);
        }

        /// <summary>
        /// The morphology parameter list is not read; only types are applied.
        /// </summary>
        public async void RefreshAllPlayers(List<int> playerTypes, List<double[]> playerMorphoParams)
        {
            await RefreshAllPlayersAsync(playerTypes);
        }

        public async Task RefreshAllPlayersAsync(List<int> playerTypes,
            List<float> playerHeights, List<float> playerMasses, List<Displacement> playerPos)
        {
            // The bound is the smaller of slot count and playerPos count, and heights and masses
            // are indexed with it too. Those lists must be at least that long. With 4 slots and 2
            // poses, only slots 0 and 1 are overwritten.
            for(int i = 0; i < Mathf.Min(players.Count, playerPos.Count); i++)
            {
                players[i].height = playerHeights[i];
                players[i].mass = playerMasses[i];
                // Positions are stored before the switch, so objects created in it are placed at
                // them by ConfigurePlayerAsync.
                players[i].position = playerPos[i];
            }
            await RefreshAllPlayersAsync(playerTypes);
        }

        public async void RefreshAllPlayers(List<int> playerTypes,
            List<float> playerHeights, List<float> playerMasses, List<int> playerModes, List<double[]> playerMorphoParams)
        {
            // The bound comes from playerMorphoParams, while heights and masses are the lists
            // indexed. playerModes is not read.
            for(int i = 0; i < Mathf.Min(players.Count, playerMorphoParams.Count); i++)
            {
                players[i].height = playerHeights[i];
                players[i].mass = playerMasses[i];
            }
            await RefreshAllPlayersAsync(playerTypes);
        }

        public async Task<bool> RefreshAllPlayersAsync(List<int> playerTypes)
        {
            bool res = false;
            // Slots beyond the shorter list are left as they are.
            for (int i = 0; i < Mathf.Min(players.Count, playerTypes.Count); i++)
            {
                bool b = await SwitchPlayerTypeAsync(i, playerTypes[i]);
                // Example: with both slots empty, types [0, -1] create slot 0 (true) and skip slot
                // 1 (false). res ends true, so PlayerRefreshed fires once.
                res = b || res;
            }
            if(res) PlayerRefreshed?.Invoke();
            return res;
        }

        /// <summary>
        /// Each player's node visibility is applied first, then the scene camera and PlayerChanged,
        /// which depend on the local player's cameras.
        /// </summary>
        public void ResetAllPlayers()
        {
            for (int i = 0; i < players.Count; i++)
            {
                PostConfigurePlayer(i);
            }
            PostConfigureAllPlayers();
        }

        public void SavePlayersPostures()
        {
            // The string must match the [XdeRPC] method name below, since the call is made by name
            // on all clients.
            xdeIdentity.CallRPC("RPCSavePlayersPostures", XdeRPCMode.All, null);
        }

        [XdeRPC()]
        private void RPCSavePlayersPostures()
        {
            for (int i = 0; i < players.Count; i++)
            {
                SavePlayerPosture(i);
            }
        }
        private void SavePlayerPosture(int playerId)
        {
            // Empty slots keep their previous snapshot.
            if (!PlayerIsCreated(playerId)) return;
            players[playerId].position = Displacement.FromTransformWorld(players[playerId].player.transform);
            // Cleared so that repeated saves replace the snapshot instead of appending to it.
            players[playerId].resetInitPos.Clear();
            // Each named node and all its descendants are stored in one flat list, in name order
            // and depth first. ResetPlayerPosture reads it back in the same order.
            for (int i = 0; i < resetNodeNames.Count; i++)
            {
                SavePlayerPosture(playerId, players[playerId].player.transform.Find(resetNodeNames[i]));
            }
        }
        private void SavePlayerPosture(int playerId, Transform node)
        {
            // A name not found under this template adds nothing, so the list length depends on
            // which nodes exist.
            if (node == null) return;
            // Local poses are stored, so the restore is relative to each node's parent.
            players[playerId].resetInitPos.Add(Displacement.FromTransformLocal(node));
            foreach (Transform child in node)
            {
                SavePlayerPosture(playerId, child);
            }
        }

        public void ResetPlayersPostures()
        {
            xdeIdentity.CallRPC("RPCResetPlayersPostures", XdeRPCMode.All, null);
        }

        [XdeRPC()]
        private void RPCResetPlayersPostures()
        {
            for (int i = 0; i < players.Count; i++)
            {
                ResetPlayerPosture(i);
            }
        }
        private void ResetPlayerPosture(int playerId)
        {
            // Nothing is done for empty slots.
            if (!PlayerIsCreated(playerId)) return;
            // Replay is stopped on every XdeMultiCustomExporter under the player before any pose
            // is written.
            XdeMultiCustomExporter[] replayers = players[playerId].player.GetComponentsInChildren<XdeMultiCustomExporter>();
            foreach (XdeMultiCustomExporter r in replayers)
            {
                if (r != null) r.StopReplaying();
            }
            // One running index is shared across all named nodes. It only lines up with the
            // snapshot if the hierarchy matches the one seen at save time.
            int resetId = 0;
            for (int i = 0; i < resetNodeNames.Count; i++)
            {
                resetId = ResetPlayerPosture(playerId, players[playerId].player.transform.Find(resetNodeNames[i]), resetId);
            }
        }
        /// <summary>
        /// Returns the next unused index. Example: a node with two leaf children entered at 5
        /// writes entries 5, 6 and 7 and returns 8.
        /// </summary>
        private int ResetPlayerPosture(int playerId, Transform node, int resetId)
        {
            // A missing node consumes no entry, which matches how the save skipped it.
            if (node == null) return resetId;
            players[playerId].resetInitPos[resetId].ToTransformLocal(node);
            resetId++;
            foreach (Transform child in node)
            {
                resetId = ResetPlayerPosture(playerId, child, resetId);
            }
            return resetId;
        }

        [HideInInspector, System.Obsolete("Use xdeContactMaterial instead.")]
        public string contactMaterial = "Hands (P1)";

        private async Task UpdatePlayerAsync(int playerId, bool isMaster)
        {
            // Configuration needs the object to exist; PostConfigurePlayer then applies
            // mode-dependent visibility.
            await ConfigurePlayerAsync(playerId, isMaster);
            PostConfigurePlayer(playerId);
        }

        private async Task ConfigurePlayerAsync(int playerId, bool isMaster)
        {
            // Nothing happens for an empty slot.
            if (!PlayerIsCreated(playerId)) return;

            // Places the object at the stored pose: the pre-switch pose on the master, or the
            // received pose on a remote copy.
            players[playerId].position.ToTransformWorld(players[playerId].player.transform);

            // Uses the object manager's filter tag.
            players[playerId].player.tag = objectManager.manipulationFilterTag;

            // Manage the high level components
            if (players[playerId].player.GetComponent<AssemblyCuller>() == null)
                players[playerId].player.AddComponent<AssemblyCuller>();
            // Components are only added when missing, so a reconfigured object does not get
            // duplicates.
            if (players[playerId].player.GetComponent<KinematicsCuller>() == null)
                players[playerId].player.AddComponent<KinematicsCuller>();

            // Manage the XdeRigidBody layers
            XdeRigidBody[] bodies = players[playerId].player.GetComponentsInChildren<XdeRigidBody>();
            for (int i = 0; i < bodies.Length; i++)
            {
                // Every rigid body ends with exactly one collision group, the one set on this
                // manager.
                bodies[i].collisionGroups.Clear();
                bodies[i].collisionGroups.Add(collisionGroup);
            }

            // Manage the XdeSkeleton layers
            XdeSkeleton[] skels = players[playerId].player.GetComponentsInChildren<XdeSkeleton>();
            foreach (XdeSkeleton s in skels)
            {
                // Every skeleton gets this manager's contact material.
                s.contactMaterial = xdeContactMaterial;
            }

            // XdeLeapSkeletonDevice
            RalmeTor.Hand.XdeLeapSkeletonDevice[] xls =
                                            players[playerId].player.GetComponentsInChildren<RalmeTor.Hand.XdeLeapSkeletonDevice>();
            // Device and user ids are one-based: player 0 uses device 1.
            foreach (RalmeTor.Hand.XdeLeapSkeletonDevice x in xls) x.deviceId = playerId + 1;

            // XdeLeapMotionDevice
            RalmeTor.Hand.Device.LeapMotionTransform[] lmd =
                                            players[playerId].player.GetComponentsInChildren<RalmeTor.Hand.Device.LeapMotionTransform>();
            foreach (RalmeTor.Hand.Device.LeapMotionTransform x in lmd) x.deviceId = playerId + 1;

            // OpenVRTransform
            RalmeTor.Core.Device.OpenVRTransform[] ot =
                                            players[playerId].player.GetComponentsInChildren<RalmeTor.Core.Device.OpenVRTransform>();
            foreach (RalmeTor.Core.Device.OpenVRTransform x in ot) x.userId = playerId + 1;

            // OpenVRButtonMatcher
            RalmeTor.Core.Device.OpenVRButtonMatcher[] ob =
                                            players[playerId].player.GetComponentsInChildren<RalmeTor.Core.Device.OpenVRButtonMatcher>();
            foreach (RalmeTor.Core.Device.OpenVRButtonMatcher x in ob) x.userId = playerId + 1;

            // XdeOpenVRDevice
            XdeOpenVRDevice[] xo = players[playerId].player.GetComponentsInChildren<XdeOpenVRDevice>();
            foreach (XdeOpenVRDevice x in xo) x.userId = playerId + 1;

            // Identity
            XdeIdentity[] idts = players[playerId].player.GetComponentsInChildren<XdeIdentity>();
            // All identities start owned by "player_1". UpdatePlayersAuthority reassigns them by
            // mode.
            foreach (XdeIdentity id in idts) id.clientId = "player_1";

            // Scene injection
            m_container.InjectGameObject(players[playerId].player);
            // This completes synchronously, so the method runs to the end without yielding here.
            await Task.FromResult(0);

            // The master creates new identity ids and keeps them. A remote copy must reuse the ids
            // received from the master, so DeserializePlayersData has to run first.
            if (isMaster)
            {
                XSMList<int> idArray = XdeIdentity.ActivateLocalIdentities(players[playerId].player);
                players[playerId].idArray = new vector_int();
                players[playerId].idArray.data = idArray;
            }
            else
            {
                XdeIdentity.ActivateRemoteIdentities(players[playerId].player, players[playerId].idArray.data);
            }
        }

        private void PostConfigurePlayer(int playerId)
        {
            if (!PlayerIsCreated(playerId)) return;

            // Mode values not listed leave visibility unchanged.
            switch (ApplicationManager.CurrentMode)
            {
                case ApplicationManager.ApplicationMode.PREPARATION:
                    ShowPreparationNodes(playerId, true);
                    ShowSimulationNodes(playerId, false);
                    break;
                case ApplicationManager.ApplicationMode.SIMULATION:
                case ApplicationManager.ApplicationMode.COLLABORATION:
                    ShowPreparationNodes(playerId, false);
                    // In simulation and collaboration only the local client's own player shows its
                    // device, camera and menu nodes; every other player's are hidden.
                    ShowSimulationNodes(playerId, playerId == ClientPlayerId);
                    break;
                case ApplicationManager.ApplicationMode.REPORTING:
                    ShowPreparationNodes(playerId, false);
                    ShowSimulationNodes(playerId, false);
                    break;
            }
        }

        private void PostConfigureAllPlayers()
        {
            // Example: in SIMULATION, if the local player has an active VR camera, the scene
            // camera is turned off. With no local player, it stays on.
            switch (ApplicationManager.CurrentMode)
            {
                case ApplicationManager.ApplicationMode.PREPARATION:
                case ApplicationManager.ApplicationMode.REPORTING:
                    ShowSceneCamera(true);
                    break;
                case ApplicationManager.ApplicationMode.SIMULATION:
                case ApplicationManager.ApplicationMode.COLLABORATION:
                    ShowSceneCamera(!ClientPlayerHasCamera);
                    break;
            }
            // Raised whatever the mode, including empty or unchanged slots.
            if (PlayerChanged != null)
                PlayerChanged();
        }

        private void ShowPreparationNodes(int playerId, bool activate)
        {
            // The root BoxCollider is enabled only in preparation mode.
            BoxCollider coll = players[playerId].player.GetComponent<BoxCollider>();
            if (coll) coll.enabled = activate;

            // remove the head plane
            Transform tp = players[playerId].player.transform.Find("Devices/HeadPos/Plane");
            // The head plane is turned off whatever activate is. Only AvoidMotionSickness turns it
            // back on.
            if (tp != null) tp.gameObject.SetActive(false);
        }

        private void ShowSimulationNodes(int playerId, bool activate)
        {
            for (int i = 0; i < simulationNodeNames.Count; i++)
            {
                // Paths are relative to the player root; names not found are skipped.
                Transform node = players[playerId].player.transform.Find(simulationNodeNames[i]);
                if(node) node.gameObject.SetActive(activate);
            }
        }

        public void AvoidMotionSickness(int playerId)
        {
            if (!PlayerIsCreated(playerId)) return;
            // The same path that ShowPreparationNodes deactivates.
            Transform tp = players[playerId].player.transform.Find("Devices/HeadPos/Plane");
            if (tp != null) tp.gameObject.SetActive(true);
        }

        public void StartSimulation()
        {
            // Acts on every instance in the scene, not only those under players.
            XdeAsbOperatorHands[] xah = FindObjectsOfType<XdeAsbOperatorHands>();
            foreach (XdeAsbOperatorHands h in xah) h.Reinit();

            XdeAsbOperatorGraspManipulator[] xag = FindObjectsOfType<XdeAsbOperatorGraspManipulator>();
            foreach (XdeAsbOperatorGraspManipulator g in xag) g.UpdateParts();
        }

        public void StopSimulation()
        {

        }

        public void SetUserGeneratorMode(int playerId, int mode)
        {

        }

        public int GetUserGeneratorMode(int playerId)
        {
            // Returns 0 for every id.
            return 0;
        }

        public string GetUserXmlFile(int playerId)
        {
            // Returns an empty string for every id.
            return "";
        }

        public async Task UpdateUserAsync(int playerId, float height, float mass)
        {
            await Task.FromResult(0);
        }

        public async Task UpdateUserAsync(int playerId, string xmlFile)
        {
            await Task.FromResult(0);
        }

        private async Task UpdateBodyMorphologyAsync(int playerId, bool isMaster, string clientId, bool cleanAfterGeneration)
        {
            await Task.FromResult(0);
        }

        private void UpdateHandsPosition(int playerId)
        {

        }

        public async void ScanKinectMorphology(int playerId)
        {
            await ScanKinectMorphologyAsync(playerId);
        }

        public async Task ScanKinectMorphologyAsync(int playerId)
        {
        }

        public async void ScanZedMorphology(int playerId)
        {
            await ScanZedMorphologyAsync(playerId);
        }

        public async Task ScanZedMorphologyAsync(int playerId)
        {
        }

        public void CalibrateUser(int playerId)
        {

        }

        public async void AttachUser(int playerId)
        {
            await Task.FromResult(0);
        }

        public async void DetachUser(int playerId)
        {
            await Task.FromResult(0);
        }

        public void ShowPlayerSkin(int playerId, bool show)
        {
            // Broadcast by method name; the handler below has no body.
            xdeIdentity.CallRPC("RPCShowPlayerSkin", XdeRPCMode.All, null, playerId, show);
        }

        [XdeRPC()]
        private void RPCShowPlayerSkin(int playerId, bool show)
        {
            // Deprecated but let it be for compatibility
        }

        public void ShowXdeBody(int playerId, bool showUpper, bool showLower)
        {
            // Broadcast by method name; the handler below has no body.
            xdeIdentity.CallRPC("RPCShowXdeBody", XdeRPCMode.All, null, playerId, showUpper, showLower);
        }

        [XdeRPC()]
        private void RPCShowXdeBody(int playerId, bool showUpper, bool showLower)
        {
            // Deprecated but let it be for compatibility
        }

        public System.Tuple<bool,bool> IsXdeBodyVisible(int playerId)
        {
            // Both flags are false for every id.
            bool visibleUpper = false, visibleLower = false;
            return new System.Tuple<bool, bool>(visibleUpper, visibleLower);
        }

        private void ShowSkeletonBone(Transform skel, string boneName, bool show)
        {
            // A null skeleton, a missing bone or a bone without a MeshRenderer leaves everything
            // unchanged.
            if (skel == null) return;
            Transform bone = skel.Find(boneName);
            if (bone != null)
            {
                MeshRenderer r = bone.GetComponent<MeshRenderer>();
                if (r != null) r.enabled = show;
            }
        }

        private bool IsSkeletonBoneVisible(Transform skel, string boneName)
        {
            // Reports false when the skeleton, the bone or its renderer is missing.
            if (skel == null) return false;
            Transform bone = skel.Find(boneName);
            if (bone != null)
            {
                MeshRenderer r = bone.GetComponent<MeshRenderer>();
                if (r != null) return r.enabled;
            }
            return false;
        }

        private void ShowSkeletonBoneRatio(XdeControlEffortsViewer efforts, Transform skel, string boneName, bool show)
        {
            if (efforts == null || skel == null) return;
            Transform bone = skel.Find(boneName);
            if (bone != null)
            {
                XdeRigidBody body = bone.GetComponent<XdeRigidBody>();
                // The efforts viewer's bodyRatios is indexed by the bone's rigid body, and that
                // entry's show flag is set.
                if (body != null) efforts.bodyRatios[body].show = show;
            }
        }
        // end of player manager functions

        public async Task UpdatePlayersAuthority(bool toMaster)
        {
            // Network.Update identities in force and torque nodes of player to master client
            for (int i = 0; i < players.Count; i++)
            {
                // Empty slots are skipped.
                if (PlayerIsCreated(i))
                {
                    XdeIdentity[] ids = players[i].player.GetComponentsInChildren<XdeIdentity>();
                    // Example: with toMaster false, slot 2 is owned by "player_3", which is the
                    // client whose ClientPlayerId is 2.
                    foreach (XdeIdentity id in ids) id.clientId = toMaster ? "player_1" : "player_" + (i + 1);
                }
            }
            await Task.FromResult(0);
        }

        public void UpdatePlayersOutlineGrab()
        {
            // Broadcast by method name to all clients.
            xdeIdentity.CallRPC("RPCUpdatePlayersOutlineGrab", XdeRPCMode.All, null);
        }

        [XdeRPC()]
        public void RPCUpdatePlayersOutlineGrab()
        {
            // Each client points the outline grabs at its own player's hands. With no local
            // player, nothing changes.
            GameObject player = Player(ClientPlayerId);
            if(player == null) return;
            XdeAsbOperatorHands oph = player.GetComponentInChildren<XdeAsbOperatorHands >();
            // Every outline grab in the scene gets the same hands reference, which may be null if
            // the player has none.
            XdeAsbOutlineGrab[] outlines = FindObjectsOfType<XdeAsbOutlineGrab>();
            foreach (XdeAsbOutlineGrab o in outlines) o.operatorHands = oph;
        }


        // Multiplayer

        public async Task SynchronizeAllClients()
        {
            // An empty client id makes every receiving client apply the data.
            await SynchronizeMaster("");
        }

        public async Task SynchronizeClient()
        {
            // Sends this client's id, so the primary replies to this client only.
            await rpcApi.CallSynchronizedRPCAsync(request_sync_topic_rpc, false, xdeClientConfig.desc.id);
        }

        async Task SynchronizeMaster(string clientId)
        {
            // Only the primary client sends, and only when at least one peer is known.
            if (!xdeClientConfig.desc.isPrimary || xdePeersMonitor.peerList.Length == 0) return;

            // Created players contribute their live pose, not the stored field.
            byte[] data = SerializePlayersData();

            await rpcApi.CallSynchronizedRPCAsync(send_player_data_topic_rpc, false,
                data, clientId);

            await GenerateHumansAsync(clientId);
        }

        /// <summary>
        /// The filter drops data meant for another client, so a targeted resync leaves the other
        /// clients alone.
        /// </summary>
        async Task SendHumanDataAsync(byte[] playersData, string clientId)
        {
            if (clientId.Length > 0 && xdeClientConfig.desc.id != clientId) return;
            // Every local copy is destroyed before unpacking, so the rebuild starts from empty
            // slots.
            for (int i = 0; i < players.Count; i++)
                await DeletePlayerSlaveAsync(i);
            DeserializePlayersData(playersData);
            // Only the slots the master listed as created are rebuilt, with the template and ids
            // just received.
            for (int i = 0; i < createdPlayers.Count; i++)
                await CreatePlayerSlaveAsync(createdPlayers[i]);
            PostConfigureAllPlayers();
        }

        async Task GenerateHumansAsync(string clientId)
        {
            await Task.FromResult(0);
        }


        /// <summary>
        /// Must mirror SerializePlayersData field by field. Each slot takes an int template id, an
        /// int vector of identity ids, a displacement, and two doubles for height and mass. Then
        /// come the created-slot count and that many ints.
        /// </summary>
        int PlayersDataSize()
        {
            int serializedSize = 0;
            for (int i = 0; i < players.Count; i++)
            {
                serializedSize += xde_types.xde_int.size(ref players[i].templateId);
                serializedSize += xde_types.xde_vector_int.size(ref players[i].idArray);
                Displacement pos = players[i].position;
                // Uses the same live-pose choice as serialization, so the computed size matches
                // the bytes written.
                if (PlayerIsCreated(i)) pos = Displacement.FromTransformWorld(players[i].player.transform);
                serializedSize += xde_types.xde_displacementf.size(ref pos);
                // Height and mass are floats but are sent as doubles.
                double height = players[i].height;
                double mass = players[i].mass;
                serializedSize += xde_types.xde_double.size(ref height);
                serializedSize += xde_types.xde_double.size(ref mass);
            }
            {
                int s = createdPlayers.Count;
                serializedSize += xde_types.xde_int.size(ref s);
                for (int i = 0; i < s; i++)
                {
                    int createdPlayer = createdPlayers[i];
                    serializedSize += xde_types.xde_int.size(ref createdPlayer);
                }
            }
            return serializedSize;
        }

        byte[] SerializePlayersData()
        {
            // The buffer is sized exactly. Each serialize call returns the bytes it wrote, and
            // that value moves the write offset.
            byte[] data = new byte[PlayersDataSize()];
            int current = 0;
            for (int i = 0; i < players.Count; i++)
            {
                current += xde_types.xde_int.serialize(data, players[i].templateId, current);
                current += xde_types.xde_vector_int.serialize(data, players[i].idArray, current);
                Displacement pos = players[i].position;
                if (PlayerIsCreated(i)) pos = Displacement.FromTransformWorld(players[i].player.transform);
                current += xde_types.xde_displacementf.serialize(data, pos, current);
                current += xde_types.xde_double.serialize(data, players[i].height, current);
                current += xde_types.xde_double.serialize(data, players[i].mass, current);
            }
            {
                int s = createdPlayers.Count;
                current += xde_types.xde_int.serialize(data, s, current);
                for (int i = 0; i < s; i++) current += xde_types.xde_int.serialize(data, createdPlayers[i], current);
            }
            return data;
        }

        /// <summary>
        /// The slot count is not in the data, so sender and receiver must have the same
        /// players.Count or the read offsets drift.
        /// </summary>
        void DeserializePlayersData(byte[] data)
        {
            int current = 0;
            for (int i = 0; i < players.Count; i++)
            {
                int templateId = 0;
                current += xde_types.xde_int.deserialize(data, ref templateId, current);
                xde_types.vector_int idArray = new vector_int();
                current += xde_types.xde_vector_int.deserialize(data, ref idArray, current);
                Displacement pos = new Displacement();
                current += xde_types.xde_displacementf.deserialize(data, ref pos, current);
                // Templates, poses and ids are overwritten on every slot, including empty ones.
                // Objects are rebuilt later by CreatePlayerSlaveAsync.
                players[i].templateId = templateId;
                players[i].position = pos;
                players[i].idArray = idArray;
                double height = 0, mass = 0;
                current += xde_types.xde_double.deserialize(data, ref height, current);
                current += xde_types.xde_double.deserialize(data, ref mass, current);
                players[i].height = (float)height;
                players[i].mass = (float)mass;
            }
            // Cleared before reading, so the list holds only the master's created slots.
            createdPlayers.Clear();
            {
                int s = 0;
                current += xde_types.xde_int.deserialize(data, ref s, current);
                // The loop is capped at the slot count, and invalid or repeated ids are dropped.
                // Example: with 4 slots and a count of 3 with ids [1, 1, 7], the list becomes [1].
                for (int i = 0; i < s && i < players.Count; i++)
                {
                    int p = 0;
                    current += xde_types.xde_int.deserialize(data, ref p, current);
                    if (PlayerIsValid(p) && !createdPlayers.Contains(p))
                        createdPlayers.Add(p);
                }
            }
        }

        // Members

        [System.Serializable]
        public class PlayerDesc
        {
            /// <summary>
            /// Null or destroyed when the slot is empty.
            /// </summary>
            public GameObject player;
            /// <summary>
            /// Indexes playerTemplates; -1 marks a deleted slot.
            /// </summary>
            public int templateId;
            /// <summary>
            /// The last saved, received or assigned world pose. It is not kept in step with the
            /// live object.
            /// </summary>
            public Displacement position;
            /// <summary>
            /// Identity ids made by the master's local activation and reused by remote copies.
            /// </summary>
            public vector_int idArray;

            /// <summary>
            /// Flat depth-first local poses of the reset nodes, filled by SavePlayerPosture.
            /// </summary>
            public List<Displacement> resetInitPos = new List<Displacement>();

            public float height = 1.7f;
            public float mass = 60.0f;

            /// <summary>
            /// idArray gets a non-null list here, so sizing and serializing work before any player
            /// is created.
            /// </summary>
            public PlayerDesc()
            {
                position = Displacement.identity;
                idArray = new vector_int();
                idArray.data = new XSMList<int>();
            }
            /// <summary>
            /// This constructor also creates an empty idArray list.
            /// </summary>
            public PlayerDesc(int tId, Displacement pos,
                float h, float m)
            {
                templateId = tId;
                position = pos;
                height = h; mass = m;
                idArray = new vector_int();
                idArray.data = new XSMList<int>();
            }
        }
        /// <summary>
        /// The number of entries sets the slot count, which must be the same on every client for
        /// syncing.
        /// </summary>
        public List<PlayerDesc> players = new List<PlayerDesc>();
        public List<GameObject> playerTemplates = new List<GameObject>();
        public List<string> playerTemplatesNames = new List<string>();
        /// <summary>
        /// Only slots this client built as master, in creation order.
        /// </summary>
        private List<int> createdPlayers = new List<int>();
        /// <summary>
        /// Paths relative to the player root, shown only on the local player in simulation modes.
        /// </summary>
        private List<string> simulationNodeNames = new List<string>() { "VRMENU", "Devices/HTCVive", "Devices/SteamVR", "DesktopCamera",
            "Devices/HTC Hands Callbacks", "Devices/LeapMotionNodes", "Devices/ManusVR", "Devices/Noitom", "Devices/OpenVR"
        };
        /// <summary>
        /// Their order defines the layout of resetInitPos, so a change here invalidates saved
        /// snapshots.
        /// </summary>
        private List<string> resetNodeNames = new List<string>() { "Devices/RightHand", "Devices/LeftHand", "Devices/HeadPos", "Devices/HumanManager/FullBody" };

        private XdeScene xdeScene;
        private XdeIdentity xdeIdentity;
        private ObjectManager objectManager;
        private XdeRPCApi rpcApi;
        private XdePeersMonitor xdePeersMonitor;
        /// <summary>
        /// Set by Zenject. Its id gives ClientPlayerId and its primary flag gates
        /// SynchronizeMaster.
        /// </summary>
        [Inject]
        private ClientConfig xdeClientConfig;
        /// <summary>
        /// Used to inject dependencies into each instantiated player hierarchy.
        /// </summary>
        [Inject]
        DiContainer m_container;

        /// <summary>
        /// Topic names must be identical on all clients for the bindings in Start to receive the
        /// calls.
        /// </summary>
        const string request_sync_topic_rpc = "player.rpc_request_sync_topic";
        const string send_player_data_topic_rpc = "player.rpc_send_player_data_topic";
        const string update_morpho_topic_rpc = "player.rpc_update_morpho_topic";
        const string update_authority_topic_rpc = "player.rpc_update_authority_topic";

        /// <summary>
        /// Shown or hidden by PostConfigureAllPlayers according to the mode and the local player's
        /// cameras.
        /// </summary>
        public GameObject sceneCamera;
        [HideInInspector, System.Obsolete("Use collisionGroup instead.")]
        public XdeLayersTag interactionLayer;
        /// <summary>
        /// The single collision group assigned to every player rigid body.
        /// </summary>
        public XdeCollisionGroup collisionGroup;
        /// <summary>
        /// Assigned to every player skeleton in ConfigurePlayerAsync.
        /// </summary>
        public XdeContactMaterial xdeContactMaterial;

        // Data adjustments
        float minHeight = 1.2f;
        float maxHeight = 2.2f;
        float minMass = 40.0f;
        float maxMass = 150.0f;

    }
}
