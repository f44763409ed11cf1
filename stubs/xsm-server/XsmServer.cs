// Stand-in for the XSM physics server peer, inside the router: heartbeat on xsm.ping, its PeerInfo on
// xsm.peerinfo.<id> (a server in LAN mode), the xsm.server.operation.* commands, the component operations
// xsm.<module>.<Type>.<id>.operation.<op>, and once started, xsm.scene.registered and each period
// xsm.server.update. It keeps the scene it is handed, read with the SDK's own component proxies, and publishes each
// registered component's state as the proxy's update_state reads it. No physics: bodies keep the poses they were
// given or last set; a state saver saves the bodies' states, an input recorder records, saves, loads and replays
// the body operations; an operation it has no answer for returns the reply type's default. Each component operation
// is printed with its arguments.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using almedor.serialization.msgpack;
using almedor.wamp;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using xde_types;
using xsm2;

namespace xsm_server
{
    public partial class XsmServer
    {
        const string commands = "xsm.server.operation.";

        readonly Router router;
        readonly Session session;
        readonly PeerInfo info;
        /// <summary>
        /// The server's copy of the scene, made by the SDK's component factories.
        /// </summary>
        readonly XdeClient scene;
        readonly Dictionary<long, IClientComponent> components = new Dictionary<long, IClientComponent>();

        enum Phase { Empty, Sent, Created, Configured, Registered }
        Phase phase = Phase.Empty;
        simulation_state state = simulation_state.stopped, unlocked_state;
        double server_period_ms = 10, publish_period_ms = 20;
        int compression_level, steps, operations;
        volatile bool quit;
        readonly Dictionary<string, string> properties = new Dictionary<string, string>();
        readonly List<string> errors = new List<string>();

        class Trimesh { public string name; public Vector3d[] vertices; public fixed_vector3i[] triangles; public fixed_vector2i[] edges; }
        readonly Dictionary<long, Trimesh> trimeshes = new Dictionary<long, Trimesh>();
        long last_trimesh;

        public long SessionId { get { return session.Id; } }

        public XsmServer(Router router, string endpoint, string realm)
        {
            this.router = router;
            foreach (var plugin in new[] { xde.client.core.PluginFactory.pluginName, xde.client.haptic.PluginFactory.pluginName,
                xde.client.ergo.PluginFactory.pluginName, xde.client.opc.PluginFactory.pluginName, xde.client.control.PluginFactory.pluginName,
                xde.client.hand.PluginFactory.pluginName, xde.client.human.PluginFactory.pluginName, xde.client.robots.PluginFactory.pluginName })
                XdeClient.AddBasePlugin(plugin);
            scene = new XdeClient(new XsmClient("xsm-server"));
            scene.loadPlugins();
            Codec.RegisterSerializers();
            ClearScene();

            session = router.Join("xsm-server");
            info = new PeerInfo { type = (int)XsmPeerType.XSM_SERVER, id = "xsm-server", role = "", location = "",
                endpoint = endpoint, physics_realm = realm, LAN_mode = true };
            router.Register(session, "xsm.peerinfo." + session.Id, false, (p, m) => Args(info));
            router.Register(session, commands, true, Command);
            router.Register(session, "xsm.", true, ComponentOperation);
        }

        /// <summary>
        /// The server's loop, until QUIT: heartbeat, integration steps while running, and the state published
        /// each publish period while the registered scene is started (running, paused or locked).
        /// </summary>
        public void Run()
        {
            var clock = Stopwatch.StartNew();
            double last_beat = -1000, last_step = 0, last_publish = 0;
            while (!quit)
            {
                Thread.Sleep(1);
                lock (router.Sync)
                try
                {
                    double now = clock.Elapsed.TotalMilliseconds;
                    if (now - last_beat >= 500)
                    {
                        router.Publish(session, "xsm.ping", Args(session.Id));
                        last_beat = now;
                    }
                    if (state == simulation_state.running && now - last_step >= server_period_ms)
                    {
                        steps++;
                        last_step = now;
                        ReplayStep();
                        TrajectoryStep(server_period_ms / 1000);
                    }
                    if (phase == Phase.Registered && state != simulation_state.stopped && now - last_publish >= publish_period_ms)
                    {
                        last_publish = now;
                        router.Publish(session, "xsm.server.update", Args(Result()));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("xsm-server: " + (e.InnerException ?? e));
                }
            }
            router.Leave(session);
        }

        #region commands
        byte[] Command(string procedure, ParsedMessage m)
        {
            operations++;
            string cmd = procedure.Substring(commands.Length);
            Func<Func<int>, int> check = f =>
            {
                try { return f(); }
                catch (Exception e) { return Fail(cmd + ": " + e.Message); }
            };
            Trimesh mesh;
            switch (cmd)
            {
                case "SEND_SCENE": return Args(check(() => ReadScene(m.GetArg<byte[]>(0))));
                case "LOAD_COMPONENTS": return Args(check(() => ReadScene(File.ReadAllBytes(m.GetArg<string>(0)))));
                case "SAVE_COMPONENTS": return Args(check(() => { File.WriteAllBytes(m.GetArg<string>(0), WriteScene()); return 0; }));
                case "GET_SERVER_SCENE": return Args(WriteScene());
                case "CLEAR_SCENE":
                    SetPhase(Phase.Empty);
                    ClearScene();
                    return Args(0);
                case "CREATE_COMPONENTS":
                    if (phase < Phase.Sent) return Args(Fail(cmd + ": no scene was sent"));
                    return Args(check(() =>
                    {
                        foreach (var c in components.Values) c.setup_references();
                        return Advance(Phase.Created);
                    }));
                case "CONFIGURE_COMPONENTS":
                    return Args(phase < Phase.Created ? Fail(cmd + ": the components are not created") : Advance(Phase.Configured));
                case "REGISTER_COMPONENTS":
                    return Args(phase < Phase.Configured ? Fail(cmd + ": the components are not configured") : Advance(Phase.Registered));
                case "UNREGISTER_COMPONENTS":
                    if (phase == Phase.Registered) SetPhase(Phase.Configured);
                    return Args(0);
                case "COMPONENTS_REGISTERED": return Args(phase == Phase.Registered);
                case "START_SIMULATION":
                case "RESUME_SIMULATION": return Args(Simulate(cmd, simulation_state.running));
                case "PAUSE_SIMULATION": return Args(Simulate(cmd, simulation_state.paused));
                case "STOP_SIMULATION":
                    state = simulation_state.stopped;
                    return Args(0);
                case "STEP_SIMULATION":
                    if (phase == Phase.Registered) steps++;
                    else Fail(cmd + ": no components are registered");
                    return Args(Result());
                case "LOCK_PHYSIC":
                    if (state == simulation_state.locked) return Args(Fail(cmd + ": the physics is locked already"));
                    unlocked_state = state;
                    state = simulation_state.locked;
                    return Args(0);
                case "UNLOCK_PHYSIC":
                    if (state == simulation_state.locked) state = unlocked_state;
                    return Args(0);
                case "SET_SERVER_PERIOD_MS": return Args(Period(cmd, ref server_period_ms, m.GetArg<double>(0)));
                case "SET_PUBLISH_PERIOD_MS": return Args(Period(cmd, ref publish_period_ms, m.GetArg<double>(0)));
                case "SET_PUBLISH_COMPRESSION_LEVEL":
                    int level = m.GetArg<int>(0);
                    if (level < 0 || level > 3) return Args(Fail(cmd + ": no compression level " + level));
                    compression_level = level;
                    return Args(0);
                case "SET_PROPERTY":
                    properties[m.GetArg<string>(0)] = m.GetArg<string>(1);
                    return Args(0);
                case "GET_PROPERTY":
                    string value;
                    return Args(properties.TryGetValue(m.GetArg<string>(0), out value) ? value : "");
                case "HAS_PROPERTY": return Args(properties.ContainsKey(m.GetArg<string>(0)));
                case "GET_SERVER_BUILD_NUMBER": return Args("xsm-server stand-in");
                case "GET_LAST_ERRORS":
                    var last = new vector_string { data = new XSMList<string>() };
                    foreach (var e in errors) last.data.Add(e);
                    if (m.GetArg<bool>(0)) errors.Clear();
                    return Args(last);
                case "CREATE_TRIMESH":
                    trimeshes[++last_trimesh] = new Trimesh
                    {
                        name = m.GetArg<string>(0),
                        vertices = new Vector3d[m.GetArg<int>(1)],
                        triangles = Enumerable.Range(0, m.GetArg<int>(2)).Select(i => new fixed_vector3i()).ToArray(),
                        edges = Enumerable.Range(0, m.GetArg<int>(3)).Select(i => new fixed_vector2i()).ToArray(),
                    };
                    return Args(last_trimesh);
                case "UPDATE_TRIMESH":
                    return Args(check(() =>
                    {
                        var t = trimeshes[m.GetArg<long>(0)];
                        int vertex = m.GetArg<int>(1), index = m.GetArg<int>(2);
                        var batch = m.GetArg<mesh_batch>(3);
                        if (batch.vertices != null) batch.vertices.ToArray().CopyTo(t.vertices, vertex);
                        if (batch.triangles != null) batch.triangles.ToArray().CopyTo(t.triangles, index);
                        if (batch.edges != null) batch.edges.ToArray().CopyTo(t.edges, index);
                        return 0;
                    }));
                case "GET_TRIMESH":
                    if (!trimeshes.TryGetValue(m.GetArg<long>(0), out mesh)) break;
                    var result = new mesh_batch { vertices = new XSMList<Vector3d>(), triangles = new XSMList<fixed_vector3i>(), edges = new XSMList<fixed_vector2i>() };
                    foreach (var v in mesh.vertices) result.vertices.Add(v);
                    foreach (var t in mesh.triangles) result.triangles.Add(t);
                    foreach (var e in mesh.edges) result.edges.Add(e);
                    return Args(result);
                case "GET_TRIMESH_INFO":
                    if (!trimeshes.TryGetValue(m.GetArg<long>(0), out mesh)) break;
                    return Args(new mesh_info { name = mesh.name, vertices_count = mesh.vertices.Length, triangles_count = mesh.triangles.Length, edges_count = mesh.edges.Length });
                case "CLEAR_TRIMESHES":
                    trimeshes.Clear();
                    return Args(0);
                case "DUMP_MESHES_TO_OBJ":
                    return Args(check(() =>
                    {
                        using (var obj = new StreamWriter(m.GetArg<string>(0)))
                        {
                            int first = 1;
                            foreach (var t in trimeshes.Values)
                            {
                                obj.WriteLine("o " + t.name);
                                foreach (var v in t.vertices) obj.WriteLine(FormattableString.Invariant($"v {v.x} {v.y} {v.z}"));
                                foreach (var f in t.triangles) obj.WriteLine($"f {first + f.i} {first + f.j} {first + f.k}");
                                foreach (var l in t.edges) obj.WriteLine($"l {first + l.i} {first + l.j}");
                                first += t.vertices.Length;
                            }
                        }
                        return 0;
                    }));
                case "QUIT":
                    quit = true;
                    return Args(0);
            }
            // the other commands (persistences, logs, scheduling, verbosity, dump, authentication) and an unknown
            // trimesh: the reply type's default
            var reply = typeof(XdeClient).GetMethod(cmd + "Async");
            if (reply == null) throw new Exception("wamp.error.no_such_procedure");
            var type = reply.ReturnType.GetGenericArguments()[0];
            return Args(type, Codec.Default(type));
        }

        int Fail(string error)
        {
            Console.WriteLine("xsm-server: " + error);
            errors.Add(error);
            return -1;
        }

        /// <summary>
        /// The scene array that XdeClient.send_scene_to_server writes, each component [type, id, client id] then
        /// its own encoding, made into the server's components (added, or replaced by id).
        /// </summary>
        int ReadScene(byte[] src)
        {
            int size = 0, offset = 0;
            offset += xsm_headers.deserializeArrayHeader(src, offset, ref size);
            var read = new List<IClientComponent>();
            for (int i = 0; i < size; i++)
            {
                string type = "";
                long id = 0;
                int n = 0, client_id = 0;
                offset += xsm_headers.deserializeArrayHeader(src, offset, ref n);
                offset += xde_string.deserialize(src, ref type, offset);
                offset += xde_ref.deserialize(src, ref id, offset);
                offset += xde_int.deserialize(src, ref client_id, offset);
                var c = scene.CreateComponent(type, id, client_id);
                offset += c.deserialize(src, offset);
                read.Add(c);
            }
            foreach (var c in read) components[c.getId()] = c;
            SetPhase(Phase.Sent);
            return 0;
        }

        /// <summary>
        /// The server's scene in the same layout, for GET_SERVER_SCENE and SAVE_COMPONENTS.
        /// </summary>
        byte[] WriteScene()
        {
            var list = components.Values.ToList();
            int size = xsm_headers.headerSize3(list.Count);
            foreach (var c in list)
            {
                string type = c.getType();
                long id = c.getId();
                int client_id = c.getClientId();
                size += xsm_headers.headerSize3(3) + xde_string.size(ref type) + xde_ref.size(ref id) + xde_int.size(ref client_id) + c.size();
            }
            var dest = new byte[size];
            int offset = xsm_headers.serializeArrayHeader(dest, list.Count, 0);
            foreach (var c in list)
            {
                offset += xsm_headers.serializeArrayHeader(dest, 3, offset);
                offset += xde_string.serialize(dest, c.getType(), offset);
                offset += xde_ref.serialize(dest, c.getId(), offset);
                offset += xde_int.serialize(dest, c.getClientId(), offset);
                offset += c.serialize(dest, offset);
            }
            return dest;
        }

        void ClearScene()
        {
            components.Clear();
            attached.Clear();
            scene.Clear();
            // the ids that proxies take for the sub-components they make themselves (a hand's bodies and joints)
            // stay clear of the ids the clients give
            typeof(XdeClient).GetField("m_next_id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene, 1L << 40);
        }

        int Advance(Phase to)
        {
            if (phase < to) SetPhase(to);
            return 0;
        }

        /// <summary>
        /// xsm.scene.registered tells the clients each change of registration; a scene that is no longer
        /// registered stops.
        /// </summary>
        void SetPhase(Phase p)
        {
            bool was = phase == Phase.Registered, now = p == Phase.Registered;
            phase = p;
            if (was == now) return;
            if (!now) state = simulation_state.stopped;
            router.Publish(session, "xsm.scene.registered", Args(now));
        }

        int Simulate(string cmd, simulation_state to)
        {
            if (phase != Phase.Registered) return Fail(cmd + ": no components are registered");
            if (state == simulation_state.locked) unlocked_state = to;
            else state = to;
            router.Publish(session, "xsm.scene.registered", Args(true));
            return 0;
        }

        int Period(string cmd, ref double period, double ms)
        {
            if (!(ms > 0)) return Fail(cmd + ": the period must be positive");
            period = ms;
            return 0;
        }
        #endregion

        #region state
        /// <summary>
        /// The integration result: each registered component's state, the bodies' bounding box and the frame's
        /// counts since the last one.
        /// </summary>
        integration_result Result()
        {
            var published = phase == Phase.Registered ? components.Values.ToList() : new List<IClientComponent>();
            var s = new MemoryStream();
            xsm_headers.WriteMapHeader(published.Count, s);
            foreach (var c in published)
            {
                Registry.Write(s, c.getId());
                var fields = PublishedFields(c.GetType());
                xsm_headers.WriteArrayHeader(fields.Length, s);
                foreach (var f in fields) Codec.Write(s, f.FieldType, Published(c, f));
            }
            var r = new integration_result { scene_state = s.ToArray(), compression_level = compression_level,
                stats = new frame_stats { num_integration_steps = steps, num_runtime_operations = operations, frame_size = (int)s.Length } };
            var positions = published.OfType<RigidBody>().Select(b => (Vector3)b.p_absolute_position.position).ToList();
            if (positions.Count > 0)
            {
                r.bounding_box_min = positions.Aggregate(Vector3.Min);
                r.bounding_box_size = positions.Aggregate(Vector3.Max) - r.bounding_box_min;
            }
            steps = operations = 0;
            return r;
        }

        static readonly Dictionary<Type, FieldInfo[]> published_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// What a proxy's update_state reads: the m_published_ fields of the class that declares it, in the
        /// order they are declared.
        /// </summary>
        static FieldInfo[] PublishedFields(Type t)
        {
            FieldInfo[] fields;
            if (published_fields.TryGetValue(t, out fields)) return fields;
            var reader = t.GetMethod("update_state", new[] { typeof(byte[]), typeof(int) });
            fields = (reader != null ? reader.DeclaringType : t)
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => f.Name.StartsWith("m_published_")).ToArray();
            return published_fields[t] = fields;
        }

        /// <summary>
        /// A body's pose is the one it was given or last set; every other published value stays as the proxy
        /// holds it.
        /// </summary>
        object Published(IClientComponent c, FieldInfo f)
        {
            var body = c as RigidBody;
            if (body != null && f.FieldType == typeof(NormalizedDisplacement))
                return new NormalizedDisplacement(Displacementd.CastAndNormalize(body.p_absolute_position)) { compression_level = compression_level };
            // no physics: a zero torque on each body of an estimator's model, under the body's name
            var estimator = c as xde.client.control.TorquesEstimator;
            if (estimator != null && f.Name == "m_published_tau" && estimator.model != null)
            {
                var tau = new vector_pair_string_vector_double { data = new XSMList<pair_string_vector_double>() };
                foreach (var b in estimator.model.rigid_bodies)
                {
                    var zero = new vector_double { data = new XSMList<double>() };
                    zero.data.Add(0);
                    tau.data.Add(new pair_string_vector_double { first = b.p_name, second = zero });
                }
                return tau;
            }
            // and a robot monitor's eigenvalues and eigenvectors, of its three dimensions, all zero
            if (c is xde.client.control.RobotMonitor && f.FieldType == typeof(vector_double))
                return new vector_double { data = new XSMList<double>(3) { Count = 3 } };
            if (c is xde.client.control.RobotMonitor && f.FieldType == typeof(vector_vector3f))
                return new vector_vector3f { positions = new XSMList<Vector3>(3) { Count = 3 } };
            return f.GetValue(c) ?? Codec.Default(f.FieldType);
        }
        #endregion

        #region component operations
        /// <summary>
        /// xsm.&lt;module&gt;.&lt;Type&gt;.&lt;id&gt;.operation.&lt;op&gt;, typed as the proxy's call_&lt;op&gt;Async.
        /// </summary>
        byte[] ComponentOperation(string procedure, ParsedMessage m)
        {
            operations++;
            int at = procedure.IndexOf(".operation.");
            long id;
            IClientComponent c = null;
            if (at > 0 && long.TryParse(procedure.Substring(0, at).Split('.').Last(), out id)) components.TryGetValue(id, out c);
            var op = c == null ? null : c.GetType().GetMethod("call_" + procedure.Substring(at + ".operation.".Length) + "Async");
            if (op == null) throw new Exception("wamp.error.no_such_procedure");
            if (c is StateSaver && op.Name == "call_save_stateAsync") return Args(SavedState());
            var reply = op.ReturnType.GetGenericArguments()[0];
            var args = op.GetParameters().Select((p, i) => Codec.Arg(m, p.ParameterType, i)).ToArray();
            Console.WriteLine("xsm-server: " + procedure + "(" + string.Join(", ", args) + ")");
            var answer = c is LocalInputRecorder ? Record((LocalInputRecorder)c, op.Name, (string)args.FirstOrDefault(x => x is string)) : Answer(c, op.Name, args);
            if (answer != null && c is RigidBody)
                foreach (var r in recording) recordings[r].Add(new Call { id = c.getId(), op = op.Name, args = args });
            return Args(reply, answer ?? Codec.Default(reply));
        }

        /// <summary>
        /// A state saver's save_state, as XdeStateSaver applies it: the ids the clients gave the rigid bodies, then
        /// each body's state (its pose, and whether its weight is on).
        /// </summary>
        byte[] SavedState()
        {
            var bodies = components.Values.OfType<RigidBody>().ToList();
            var states = bodies.Select(b => new xde_types.core.rigidbody_state { position = Displacementd.CastAndNormalize(b.p_absolute_position), weight_enabled = b.p_WeigthEnabled }).ToList();
            int size = xsm_headers.headerSize3(2 * bodies.Count);
            foreach (var b in bodies) { int id = b.getClientId(); size += xde_int.size(ref id); }
            for (int i = 0; i < states.Count; i++) { var st = states[i]; size += xde_types.core.xde_rigidbody_state.size(ref st); }
            var dest = new byte[size];
            int offset = xsm_headers.serializeArrayHeader(dest, 2 * bodies.Count, 0);
            foreach (var b in bodies) offset += xde_int.serialize(dest, b.getClientId(), offset);
            foreach (var st in states) offset += xde_types.core.xde_rigidbody_state.serialize(dest, st, offset);
            return dest;
        }

        /// <summary>
        /// The bodies that haptic manipulators hold, by manipulator id.
        /// </summary>
        readonly Dictionary<long, long> attached = new Dictionary<long, long>();

        /// <summary>
        /// The operations the stand-in answers: a rigid body's pose, mass and name; an exporter's file, which it
        /// keeps, and its export, begun when that file can be written; an OPC client's connection to its endpoint;
        /// the hand parameters to use; a haptic manipulator's device and the body of the scene it holds, one at a time.
        /// </summary>
        object Answer(IClientComponent c, string op, object[] args)
        {
            var module = ModulesAnswer(c, op, args);
            if (module != null) return module;
            var body = c as RigidBody;
            if (body != null)
                switch (op)
                {
                    case "call_setPositionAsync":
                        body.p_absolute_position = (Displacementd)args[0];
                        return 0;
                    case "call_getMassAsync": return body.p_mass;
                    case "call_setMassAsync":
                        body.p_mass = (double)args[0];
                        return true;
                    case "call_getNameAsync": return body.p_name;
                }
            var file = c.GetType().GetField("p_export_file");
            if (file != null)
                switch (op)
                {
                    case "call_setExportFileAsync":
                        file.SetValue(c, args[0]);
                        return 0;
                    case "call_beginExportAsync":
                        try { File.AppendAllText((string)file.GetValue(c), ""); return true; }
                        catch (Exception) { return false; }
                    case "call_endExportAsync": return 0;
                }
            // the OPC UA server is another machine: it is reached when its endpoint takes a connection
            if (c is xde.client.opc.OpcClient && op == "call_connectAsync")
                try
                {
                    var endpoint = new Uri((string)args[0]);
                    using (var tcp = new System.Net.Sockets.TcpClient())
                        return tcp.ConnectAsync(endpoint.Host, endpoint.Port).Wait(2000) && tcp.Connected;
                }
                catch (Exception) { return false; }
            // no hand is generated: the parameters given to be used as they are (intern) are kept, else those held stay
            var hand = c as xde.client.hand.HandParameters;
            if (hand != null && op == "call_updateParamsAsync")
            {
                hand.p_generator_mode = (xde_types.hand.hand_parameters_generator)args[0];
                hand.p_xml_file = (string)args[1];
                hand.p_drf_file = (string)args[2];
                hand.p_drf_handId = (int)args[3];
                if (hand.p_generator_mode == xde_types.hand.hand_parameters_generator.intern)
                    hand.p_internal_params = (xde_types.hand.hand_parameters)args[4];
                return hand.p_internal_params;
            }
            if (c is xde.client.haptic.HapticManipulator)
            {
                IClientComponent target;
                switch (op)
                {
                    case "call_setDeviceAsync": return components.ContainsKey((long)args[0]);
                    case "call_attachAsync":
                    case "call_attachAutoGainsAsync":
                        if (attached.ContainsKey(c.getId()) || !components.TryGetValue((long)args[0], out target) || !(target is RigidBody)) return false;
                        attached[c.getId()] = (long)args[0];
                        return true;
                    case "call_detachAsync": return attached.Remove(c.getId());
                    case "call_isAttachedAsync": return attached.ContainsKey(c.getId());
                }
            }
            return null;
        }
        #endregion

        #region input recording
        /// <summary>
        /// A body operation that a client called.
        /// </summary>
        class Call { public long id; public string op; public object[] args; }
        readonly Dictionary<long, List<Call>> recordings = new Dictionary<long, List<Call>>();
        readonly HashSet<long> recording = new HashSet<long>();
        LocalInputRecorder replayer;
        int replayed;

        /// <summary>
        /// A LocalInputRecorder records, from startRecording to stopRecording, the body operations the clients
        /// call; saveReplayData writes them to the file named ([component id, operation, its arguments] each),
        /// loadReplayData reads such a file, and replay applies them again in order, one each step, publishing
        /// the part done as the replay completion.
        /// </summary>
        object Record(LocalInputRecorder r, string op, string path)
        {
            long id = r.getId();
            List<Call> calls;
            recordings.TryGetValue(id, out calls);
            switch (op)
            {
                case "call_startRecordingAsync":
                    recordings[id] = new List<Call>();
                    recording.Add(id);
                    return 0;
                case "call_stopRecordingAsync":
                case "call_stopReplayAsync":
                    recording.Remove(id);
                    if (replayer == r) replayer = null;
                    return calls == null ? 0 : calls.Count;
                case "call_replayAsync":
                case "call_replayPositionAsync":
                    if (calls == null) return Fail(op + ": nothing recorded");
                    replayer = r;
                    replayed = 0;
                    return 0;
                case "call_saveReplayDataAsync":
                    if (calls == null) return Fail(op + ": nothing recorded");
                    using (var file = File.Create(path))
                    {
                        xsm_headers.WriteArrayHeader(calls.Count, file);
                        foreach (var call in calls)
                        {
                            var types = CallTypes(call);
                            xsm_headers.WriteArrayHeader(2 + types.Length, file);
                            Registry.Write(file, call.id);
                            Registry.Write(file, call.op);
                            for (int i = 0; i < types.Length; i++) Codec.Write(file, types[i], call.args[i]);
                        }
                    }
                    return 0;
                case "call_loadReplayDataAsync":
                    if (!File.Exists(path)) return Fail(op + ": no file " + path);
                    calls = recordings[id] = new List<Call>();
                    using (var file = File.OpenRead(path))
                    {
                        int n = xsm_headers.ReadArrayHeader(file);
                        for (int i = 0; i < n; i++)
                        {
                            var call = new Call();
                            xsm_headers.ReadArrayHeader(file);
                            Registry.Read(file, ref call.id);
                            Registry.Read(file, ref call.op);
                            call.args = CallTypes(call).Select(t => Codec.Read(file, t)).ToArray();
                            calls.Add(call);
                        }
                    }
                    return 0;
            }
            return null;
        }

        Type[] CallTypes(Call call)
        {
            return components[call.id].GetType().GetMethod(call.op).GetParameters().Select(p => p.ParameterType).ToArray();
        }

        void ReplayStep()
        {
            if (replayer == null) return;
            var calls = recordings[replayer.getId()];
            if (replayed < calls.Count)
            {
                var call = calls[replayed++];
                IClientComponent c;
                if (components.TryGetValue(call.id, out c)) Answer(c, call.op, call.args);
            }
            typeof(LocalInputRecorder).GetField("m_published_replay_completion", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(replayer, calls.Count == 0 ? 1f : (float)replayed / calls.Count);
        }
        #endregion

        static byte[] Args<T>(T value) { return Args(typeof(T), value); }

        /// <summary>
        /// An argument list of one value.
        /// </summary>
        static byte[] Args(Type t, object value)
        {
            var s = new MemoryStream();
            xsm_headers.WriteArrayHeader(1, s);
            Codec.Write(s, t, value);
            return s.ToArray();
        }
    }

    /// <summary>
    /// Values of a type known at run time, through the SDK's serializers in the msgpack Registry.
    /// </summary>
    static class Codec
    {
        /// <summary>
        /// Registers the SDK's serializers that its type registry leaves out (NormalizedDisplacement, ...), so
        /// the published values and the serializers that write them inside their own values find them.
        /// </summary>
        public static void RegisterSerializers()
        {
            foreach (var x in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("xsm_")).SelectMany(a => a.GetTypes()))
                foreach (var i in x.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISerializer<>)))
                    if (!x.IsGenericTypeDefinition && x.GetConstructor(Type.EmptyTypes) != null && !Registry.IsRegistered(i.GetGenericArguments()[0]))
                        typeof(Registry).GetMethod("Register").MakeGenericMethod(i.GetGenericArguments()[0]).Invoke(null, new[] { Activator.CreateInstance(x) });
        }

        static object Serializer(Type t)
        {
            return typeof(Registry).GetMethod("getSerializer").MakeGenericMethod(t).Invoke(null, null);
        }

        public static void Write(Stream s, Type t, object value)
        {
            typeof(ISerializer<>).MakeGenericType(t).GetMethod("Write").Invoke(Serializer(t), new[] { s, value });
        }

        public static object Read(Stream s, Type t)
        {
            var value = new[] { s, Default(t) };
            typeof(ISerializer<>).MakeGenericType(t).GetMethod("Read").Invoke(Serializer(t), value);
            return value[1];
        }

        public static object Default(Type t)
        {
            return typeof(ISerializer<>).MakeGenericType(t).GetMethod("DefaultValue").Invoke(Serializer(t), null);
        }

        public static object Arg(ParsedMessage m, Type t, int i)
        {
            return typeof(ParsedMessage).GetMethods().First(x => x.Name == "GetArg" && x.GetParameters().Length == 1)
                .MakeGenericMethod(t).Invoke(m, new object[] { i });
        }
    }
}
