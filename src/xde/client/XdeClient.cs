/*
 * Wraps an XsmClient to drive a remote simulation scene. Plugins are loaded first, either by type
 * name or from DLL files, and their factories build the client components that are keyed by id in
 * m_components. After init binds the server topics, update_scene_state saves each published
 * per-component state as raw bytes, and update_components_state later pushes those bytes into the
 * matching components. Scenes are sent to and fetched from the server as flat MessagePack-style
 * byte arrays. Device frames arrive through bound callbacks that fill single-frame slots. Each
 * server operation is a thin async wrapper bracketed by the start and end callbacks.
 */
using System;
using System.Collections.Generic;

using almedor.wamp;
using almedor.serialization.msgpack;
using xsm2;
using cysario.client;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
namespace xde.client
{
	/// <summary>
	/// Holds client-side scene state for one XsmClient. Device availability flags and latest frames
	/// are written by callbacks registered in the constructor, so they change whenever the
	/// XsmClient delivers a frame.
	/// </summary>
	public class XdeClient : IDisposable
	{
		/// <summary>
		/// Shared by every instance because it is static. It lists plugin names that loadPlugins
		/// resolves by type name and that LoadPluginFiles skips.
		/// </summary>
		private static string[] base_plugins = new string[0] ;
		/// <summary>
		/// Replaces the array with a longer copy instead of changing it in place. A name already
		/// present is ignored, so adding "core" twice leaves one entry.
		/// </summary>
		public static void AddBasePlugin(string name)
		{
			if (!base_plugins.Contains(name)){
				var list = base_plugins.ToList();
				list.Add(name);
				base_plugins = list.ToArray();
			}
		}
		private XsmClient xsm_client;
		public XsmClient XsmClient { get { return xsm_client; } }
		public int SceneStateVersion {get {return m_scene_state_version;} }

		private string rpc_error;
		public string RpcError { get { return rpc_error; } set { rpc_error = value; } }

		/// <summary>
		/// Both callbacks default to empty lambdas, so the operation wrappers can call them without
		/// a null check.
		/// </summary>
		public Action<string> onOperationStarted = (op) => { };
		public Action<string> onOperationEnded = (op) => { };

		protected List<IModuleFactory> m_factories = new List<IModuleFactory>();
		/// <summary>
		/// Starts at -1 and is set back to -1 by Clear; nothing else in this class writes it.
		/// </summary>
		private int m_scene_state_version = -1;

		#region configuration
		/// <summary>
		/// Keyed by component id, and each entry holds the last state bytes and bounding box
		/// received for that id. Entries stay until Clear runs, so ids missing from a later update
		/// keep their older state.
		/// </summary>
		Dictionary<long, ComponentState> last_scene_state_dict = new Dictionary<long, ComponentState>();
		bool registered = false;
		xde_types.frame_stats stats;
		/// <summary>
		/// Set by update_scene_state and reset by update_components_state, so each published result
		/// is applied to the components at most once.
		/// </summary>
		bool new_state = false;
		int compression_level = 0;

		bool optitrack_available = false;
		xde_types.optitrack_frame optitrack_frame;

		bool art_available = false;
		xde_types.art_frame art_frame;

		/// <summary>
		/// Each of these device arrays is indexed by device number and sized by its const below. A
		/// C# const can be used before its declaration.
		/// </summary>
		bool[] leap_available = new bool[max_leap];
		xde_types.leap_frame[] leap_frame = new xde_types.leap_frame[max_leap];
		const int max_leap = 10;

		bool[] kinect_available = new bool[max_kinect];
		xde_types.kinect_frame[] kinect_frame = new xde_types.kinect_frame[max_kinect];
		const int max_kinect = 5;

		bool telvinix_available = false;
		xde_types.telvinix_frame telvinix_frame;


		bool[] openvr_available = new bool[max_openvr];
		xde_types.openvr_frame[] openvr_frame = new xde_types.openvr_frame[max_openvr];
		const int max_openvr = 10;

		bool moticon_available = false;
		xde_types.moticon_frame moticon_frame;
		#endregion

		/// <summary>
		/// TypeRegistry runs before any binding so that the xde types can be deserialized. Each
		/// init_ call registers its device callbacks right away, so frames may arrive before init()
		/// is called.
		/// </summary>
		public XdeClient(XsmClient client)
		{
			xde_types.TypeRegistry.RegisterTypes();

			xsm_client = client;

			init_art();
			init_leapmotion();
			init_optitrack();
			init_kinect();
			init_telvinix();
			init_openvr();
			init_moticon();
		}
		/// <summary>
		/// Resolves the type in three tiers and returns the first match, or null. Type.GetType is
		/// tried first with the bare name, which searches the calling assembly and the core
		/// library. Next, each base plugin's assembly is tried by qualified name; for "core" that
		/// is "xde.client.core.PluginFactory,xsm_core_sdk_cs". Last, every assembly already loaded
		/// in the AppDomain is searched.
		/// </summary>
		private static Type GetType(string typeName)
		{
			var type = Type.GetType(typeName);
			if (type != null) return type;
			foreach (string p in base_plugins)
			{
				type = Type.GetType(typeName +",xsm_"+p+"_sdk_cs");
				if (type != null) return type;
			}
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = a.GetType(typeName);
				if (type != null)
					return type;
			}
			return null;
		}
		/// <summary>
		/// The factory type is always expected at xde.client.&lt;plugin&gt;.PluginFactory. When it
		/// is found, its factories are added to m_factories and the plugin name is recorded. It
		/// returns false without throwing when the type cannot be resolved.
		/// </summary>
		private bool loadPlugin(string plugin, ref List<string> loadedPlugins)
		{
			var type = GetType("xde.client."+plugin +".PluginFactory");
			if (type == null) return false;
			var p = (IPluginFactory)Activator.CreateInstance(type);
			p.loadFactories(m_factories);
			loadedPlugins.Add(plugin);
			return true;
		}

		/// <summary>
		/// A missing folder gives an empty result and an empty errors list. Only files matching
		/// xsm_*sdk_cs.dll are passed on, searched recursively only when searchInHiearchy is true.
		/// </summary>
		public virtual List<string> LoadPluginsInFolder(string path, out List<string> errors, bool searchInHiearchy = false)
		{
			List<string> loadedPlugins = new List<string>();
			errors = new List<string>();
			if (Directory.Exists(path))
			{
				System.Console.WriteLine("[Client] Search plugins (" + path + ")");
                var files = Directory.Exists(path) ?
                    (Directory.GetFiles(path, "xsm_*sdk_cs.dll",
                                        searchInHiearchy ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                    : new string[] { };
                loadedPlugins = LoadPluginFiles(files, out errors);
			}
            return loadedPlugins;
		}

        /// <summary>
        /// Each file is handled on its own, so one bad file is recorded in errors and the remaining
        /// files are still tried. A null array gives empty lists.
        /// </summary>
        public List<string> LoadPluginFiles(string[] files, out List<string> errors)
        {
            List<string> loadedPlugins = new List<string>();
            errors = new List<string>();

            if(files == null)
            {
                return loadedPlugins;
            }
            foreach (string file in files)
            {
                if (!File.Exists(file))
                {
                    errors.Add("[Client] File '" + file + "' does not exist.");
                    continue;
                }

                var name = Path.GetFileName(file);
                // The core SDK and base plugins are skipped because loadPlugins loads them by type
                // name. Loading them here too would add their factories to m_factories a second
                // time.
                bool ignore = name.Contains("xsm_core_sdk_cs");
                for (int i = 0; i < base_plugins.Length && !ignore; i++)
                {
                    ignore = name.Contains(base_plugins[i]);
                }
                if (ignore) continue;

                try
                {
                    // SingleOrDefault throws when an assembly has more than one IPluginFactory
                    // implementation. The catch below records such an assembly as failed. An
                    // assembly with no implementation is skipped silently.
                    Type typePluginFactory = 
                        Assembly.LoadFile(file).GetTypes().
                            SingleOrDefault(x => x.GetInterfaces().Contains(typeof(IPluginFactory)));
                    if(typePluginFactory != null)
                    { 
                        IPluginFactory pluginFactory = (IPluginFactory)Activator.CreateInstance(typePluginFactory);
                        System.Console.WriteLine("[Client] * Loaded plugin " + pluginFactory.name);
                        pluginFactory.loadFactories(m_factories);
                        // Drops the last six characters of the factory name; a 10-character name
                        // keeps its first 4. A name shorter than six characters throws here, and
                        // the file is then reported as failed.
                        var pluginName = pluginFactory.name.Substring(0, pluginFactory.name.Length - 6);
                        loadedPlugins.Add(pluginName);
                    }
                }
                catch
                {
                    string error = "[Client] Failed loading plugins " + file;
                    errors.Add(error);
                    System.Console.WriteLine(error);
                    continue;
                }
            }
            return loadedPlugins;
        }

		/// <summary>
		/// Core must load, or the client throws. The other base plugins are tried in AddBasePlugin
		/// order, and any that cannot be found are silently left out of the returned list.
		/// </summary>
		public virtual List<string> loadPlugins()
		{
			List<string> loadedPlugins = new List<string>();
			//hack to load the factories of the core module
			if (!loadPlugin("core", ref loadedPlugins))
				throw new Exception("Client cannot run without core plugin");
			foreach (string p in base_plugins)
				if (p != "core") loadPlugin(p, ref loadedPlugins);
            return loadedPlugins;
		}

		/// <summary>
		/// Subscribes to registration changes, then asks the server once for the current flag, so
		/// the later of the two writes decides the value. It returns the Id of the server update
		/// subscription, which feeds update_scene_state.
		/// </summary>
		public async Task<Id> init()
		{
			await xsm_client.bind_publish<Boolean>("xsm.scene.registered", (value) => { registered = value; });
			registered = await COMPONENTS_REGISTEREDAsync();
			return await xsm_client.bind_publish<xde_types.integration_result>("xsm.server.update", (xde_types.integration_result result) => { update_scene_state(result); });
		}

		/// <summary>
		/// Resets scene bookkeeping only. Device frames, stats, the registered flag and the loaded
		/// factories are kept. The next CreateComponent call gets id 1.
		/// </summary>
		public void Clear()
		{
			last_scene_state_dict.Clear();
			m_scene_state_version = -1;
			m_components.Clear();
			m_next_id = 0;
		}
		#region IDisposable
		public void Dispose()
		{
		}
		#endregion

		#region Components
		private long m_next_id = 0;
		/// <summary>
		/// The counter is incremented before use, so ids start at 1. Id 0 passed as the client id
		/// means no external id.
		/// </summary>
		public IClientComponent CreateComponent(string type)
		{
			m_next_id++;
			return CreateComponent(type, m_next_id, 0);
		}
		public IClientComponent CreateComponentWithExternalID(string type, int id)
		{
			m_next_id++;
			return CreateComponent(type, m_next_id, id);
		}

		public async Task<int> REGISTER_COMPONENTS()
		{
			return await REGISTER_COMPONENTSAsync();
		}
		public async Task<int> UNREGISTER_COMPONENTS()
		{
			return await UNREGISTER_COMPONENTSAsync();
		}

		public bool ComponentsRegistered { get { return registered; } }
		public int CompressionLevel { get { return compression_level; } }
		/// <summary>
		/// Throws KeyNotFoundException unless update_scene_state has already stored state for this
		/// id.
		/// </summary>
		public UnityEngine.Vector3 BoundingBoxMin(long id)
		{
			return last_scene_state_dict[id].bounding_box_min;
		}

		public UnityEngine.Vector3 BoundingBoxSize(long id)
		{
			return last_scene_state_dict[id].bounding_box_size;
		}

		/// <summary>
		/// The scene state is parsed as a map from component id to a MessagePack value. GetSize
		/// gives the byte length of each value so it can be copied out raw. A buffer is reused when
		/// it is at least state_size long, so it may be longer than the current state, and only its
		/// first state_size bytes are overwritten. Every component gets the same result-level
		/// bounding box.
		/// </summary>
		public void update_scene_state(xde_types.integration_result result)
		{
			compression_level = result.compression_level;
			stats = result.stats;
			new_state = true;
			int offset = 0;
			int size = 0;
			// The deserialize helpers return the number of bytes they consumed, and offset
			// advances by that amount.
			offset += xsm_headers.deserializeMapHeader(result.scene_state, offset, ref size);
			for (int i = 0; i < size; i++)
			{
				long id = -1;
				offset += xde_types.xde_ref.deserialize(result.scene_state, ref id, offset);
				uint state_size = MsgPackObject.GetSize(result.scene_state, (uint)offset);
				ComponentState cs = null;
				if (!last_scene_state_dict.TryGetValue(id, out cs) ||
					cs.state.Length < state_size)
				{
					cs = new ComponentState();
					cs.state = new byte[state_size];
					last_scene_state_dict[id] = cs;
				}
				Buffer.BlockCopy(result.scene_state, offset, cs.state, 0, (int)state_size);
				cs.bounding_box_min = result.bounding_box_min;
				cs.bounding_box_size = result.bounding_box_size;
				offset += (int)state_size;
			}
		}
		/// <summary>
		/// Returns false when no result arrived since the last call. Every component's Published
		/// flag is cleared first. Each id held in last_scene_state_dict is then marked, so stale
		/// entries are marked too. Every such id must exist in m_components, or the indexer throws.
		/// </summary>
		public bool update_components_state()
		{
			if (!new_state)
				return false;
			foreach(var v in m_components)v.Value.Published=false;
			new_state = false;
			foreach (var v in last_scene_state_dict)
			{
				IClientComponent cc = m_components[v.Key];
				cc.update_state(v.Value.state, 0);
				cc.Published=true;
			}
			return true;
		}

		/// <summary>
		/// Builds the buffer in two passes: sizes first, then serialization. The size pass must add
		/// exactly what the serialize pass writes, or the offsets will not match the buffer length.
		/// Each component entry is an array header followed by the type string, the id, the client
		/// id and the component's own payload.
		/// </summary>
		public async Task<int> send_scene_to_server()
		{
			int components_size = m_components.Count;
			int scene_size = 0;
			scene_size += xsm_headers.headerSize3(components_size);
			foreach (var ic in m_components.Values)
			{
				string type = ic.getType();
				long id = ic.getId();
				int cid = ic.getClientId();
				scene_size += xsm_headers.headerSize3(3);
				scene_size += xde_types.xde_string.size(ref type);
				scene_size += xde_types.xde_ref.size(ref id);
				scene_size += xde_types.xde_int.size(ref cid);
				scene_size += ic.size();
			}

			var scene = new byte[scene_size];
			int scene_offset = 0;
			scene_offset += xsm_headers.serializeArrayHeader(scene, components_size, scene_offset);
			foreach (var ic in m_components.Values)
			{
				scene_offset += xsm_headers.serializeArrayHeader(scene, 3, scene_offset);
				scene_offset += xde_types.xde_string.serialize(scene, ic.getType(), scene_offset);
				scene_offset += xde_types.xde_ref.serialize(scene, ic.getId(), scene_offset);
				scene_offset += xde_types.xde_int.serialize(scene, ic.getClientId(), scene_offset);
				scene_offset += ic.serialize(scene, scene_offset);
			}
			return await SEND_SCENEAsync(scene);
		}

		/// <summary>
		/// Reads the layout that send_scene_to_server writes. With create true, components are
		/// built through the factories and m_next_id is raised to the largest id seen; after
		/// reading ids 3 and 7 it is 7, so the next CreateComponent gives 8. With create false,
		/// every id must already be in m_components, because getComponent returns null for an
		/// unknown id.
		/// </summary>
		public void deserialize_components(byte[] src, bool create)
		{
			int size = 0;
			int offset = 0;
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref size);
			for (int i = 0; i < size; i++)
			{
				string type = "";
				long id = 0;
				int cs = 0;
				int cid = 0;
				// The per-entry array count is read so the offset moves past the header; the value
				// itself is not checked.
				offset += xsm_headers.deserializeArrayHeader(src, offset, ref cs);
				offset += xde_types.xde_string.deserialize(src, ref type, offset);
				offset += xde_types.xde_ref.deserialize(src, ref id, offset);
				offset += xde_types.xde_int.deserialize(src, ref cid, offset);
				if (create)
				{
					IClientComponent c = CreateComponent(type, id, cid);
					if (id > m_next_id) m_next_id = id;
					offset += c.deserialize(src, offset);
				}
				else
				{
					IClientComponent c = getComponent(id);
					offset += c.deserialize(src, offset);
				}
			}
		}

		/// <summary>
		/// References are set up only after the whole scene is built, so a component can link to
		/// one that appears later in the array.
		/// </summary>
		public async Task get_server_scene()
		{
			m_components.Clear();
			deserialize_components(await GET_SERVER_SCENEAsync(), true);
			foreach (IClientComponent c in m_components.Values)
				c.setup_references();
		}
		/// <summary>
		/// Only overwrites the state of existing components, so get_server_scene must have built
		/// them first.
		/// </summary>
		public async Task update_scene_from_server()
		{
			deserialize_components(await GET_SERVER_SCENEAsync(), false);
		}

		/// <summary>
		/// stats stays null until the first update_scene_state call, so this returns false before
		/// any server result.
		/// </summary>
		public bool GetFrameStats(ref xde_types.frame_stats stats)
		{
			if (this.stats != null)
			{
				stats = this.stats;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Runs one step on request and parses its result in the same way as a published update.
		/// </summary>
		public async Task sync_step()
		{
			update_scene_state(await STEP_SIMULATIONAsync());
		}
		#endregion

		#region OPTITRACK
		/// <summary>
		/// The optitrack, art, telvinix and moticon regions follow the same pattern. The callback
		/// sets the flag and stores the newest frame, overwriting the previous one. Nothing in this
		/// class sets a flag back to false after its init_ call.
		/// </summary>
		private void init_optitrack()
		{
			optitrack_available = false;
			xsm_client.bind_device<xde_types.optitrack_frame>("optitrack_frame",
				(xde_types.optitrack_frame frame) => { optitrack_available = true; optitrack_frame = frame; });
		}
		public bool is_optitrack_available() { return optitrack_available; }
		public bool get_optitrack_frame(ref xde_types.optitrack_frame frame)
		{
			if (!optitrack_available)
				return false;
			frame = optitrack_frame;
			return true;
		}
		#endregion

		#region ART
		private void init_art()
		{
			art_available = false;
			xsm_client.bind_device<xde_types.art_frame>("art_frame",
				(xde_types.art_frame frame) => { art_available = true; art_frame = frame; });
		}
		public bool is_art_available() { return art_available; }
		public bool get_art_frame(ref xde_types.art_frame frame)
		{
			if (!art_available)
				return false;
			frame = art_frame;
			return true;
		}
		#endregion

		#region LEAP
		private void init_leapmotion()
		{
			for (int i = 0; i < max_leap; i++)
			{
				// Copies the loop variable because a C# for loop shares one variable across
				// iterations. Without the copy, every callback would see max_leap and index past
				// the arrays.
				int leap_index = i;
				leap_available[leap_index] = false;
				xsm_client.bind_device<xde_types.leap_frame>("leap_frame_" + leap_index, (xde_types.leap_frame frame) =>
				{
					leap_available[leap_index] = true;
					leap_frame[leap_index] = frame;
				});
			}
		}
		/// <summary>
		/// device_id must be from 0 to max_leap - 1, or the array access throws
		/// IndexOutOfRangeException. The kinect and openvr lookups have the same bound with their
		/// own limits.
		/// </summary>
		public bool is_leap_available(int device_id) { return leap_available[device_id]; }
		/// <summary>
		/// Lists device numbers whose callback has fired at least once, in ascending order.
		/// </summary>
		public List<int> get_leap_ids()
		{
			List<int> ids = new List<int>();
			for (int i = 0; i < max_leap; i++)
				if (is_leap_available(i)) ids.Add(i);
			return ids;
		}
		public bool get_leap_frame(ref xde_types.leap_frame frame, int leap_id)
		{
			if (!leap_available[leap_id])
				return false;
			frame = leap_frame[leap_id];
			return true;
		}

		#endregion

		#region kinect
		private void init_kinect()
		{
			for (int i = 0; i < max_kinect; i++)
			{
				int kinect_index = i;
				kinect_available[kinect_index] = false;
				xsm_client.bind_device<xde_types.kinect_frame>("kinect_frame_" + kinect_index,
					(xde_types.kinect_frame frame) => { kinect_available[kinect_index] = true; kinect_frame[kinect_index] = frame; });
			}
		}
		/// <summary>
		/// device_id must be below max_kinect (5).
		/// </summary>
		public bool is_kinect_available(int device_id) { return kinect_available[device_id]; }
		public List<int> get_kinect_ids()
		{
			List<int> ids = new List<int>();
			for (int i = 0; i < max_kinect; i++)
				if (is_kinect_available(i)) ids.Add(i);
			return ids;
		}
		public bool get_kinect_frame(ref xde_types.kinect_frame frame, int device_id)
		{
			if (!kinect_available[device_id])
				return false;
			frame = kinect_frame[device_id];
			return true;
		}

		#endregion

		#region telvinix
		private void init_telvinix()
		{
			telvinix_available = false;
			xsm_client.bind_device<xde_types.telvinix_frame>("telvinix_frame",
				(xde_types.telvinix_frame frame) => { telvinix_available = true; telvinix_frame = frame; });
		}
		public bool is_telvinix_available() { return telvinix_available; }
		public bool get_telvinix_frame(ref xde_types.telvinix_frame frame)
		{
			if (!telvinix_available)
				return false;
			frame = telvinix_frame;
			return true;
		}

		#endregion

		#region openvr
		private void init_openvr()
		{
			for (int i = 0; i < max_openvr; i++)
			{
				int openvr_index = i;
				openvr_available[openvr_index] = false;
				xsm_client.bind_device<xde_types.openvr_frame>("openvr_frame_" + openvr_index,
					(xde_types.openvr_frame frame) => { openvr_available[openvr_index] = true; openvr_frame[openvr_index] = frame; });
			}
		}
		/// <summary>
		/// device_id must be below max_openvr (10).
		/// </summary>
		public bool is_openvr_available(int device_id) { return openvr_available[device_id]; }
		public List<int> get_openvr_ids()
		{
			List<int> ids = new List<int>();
			for (int i = 0; i < max_openvr; i++)
				if (is_openvr_available(i)) ids.Add(i);
			return ids;
		}
		public bool get_openvr_frame(ref xde_types.openvr_frame frame, int device_id)
		{
			if (!openvr_available[device_id])
				return false;
			frame = openvr_frame[device_id];
			return true;
		}

		#endregion

		#region moticon
		private void init_moticon()
		{
			moticon_available = false;
			xsm_client.bind_device<xde_types.moticon_frame>("moticon_frame",
				(xde_types.moticon_frame frame) => { moticon_available = true; moticon_frame = frame; });
		}
		public bool is_moticon_available() { return moticon_available; }
		public bool get_moticon_frame(ref xde_types.moticon_frame frame)
		{
			if (!moticon_available)
				return false;
			frame = moticon_frame;
			return true;
		}

		#endregion

		/// <summary>
		/// Every wrapper below follows the same steps: it raises onOperationStarted with the
		/// operation name, awaits the call under the xsm.server.operation prefix, then raises
		/// onOperationEnded. If the call throws, the end callback is not raised.
		/// </summary>
		public async Task<int> REGISTER_COMPONENTSAsync()
		{
			onOperationStarted("REGISTER_COMPONENTS");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.REGISTER_COMPONENTS");
			onOperationEnded("REGISTER_COMPONENTS");
			return res;
		}

		public async Task<xde_types.mesh_batch> GET_TRIMESHAsync(long arg_1)
		{
			onOperationStarted("GET_TRIMESH");
			// Its argument is a long, matching the mesh id that CREATE_TRIMESHAsync returns.
			xde_types.mesh_batch res = await xsm_client.call_operation<xde_types.mesh_batch, long>("xsm.server.operation.GET_TRIMESH", arg_1);
			onOperationEnded("GET_TRIMESH");
			return res;
		}
		public async Task<string> GET_LOGS_LABELSAsync()
		{
			onOperationStarted("GET_LOGS_LABELS");
			string res = await xsm_client.call_operation<string>("xsm.server.operation.GET_LOGS_LABELS");
			onOperationEnded("GET_LOGS_LABELS");
			return res;
		}
		public async Task<Boolean> HAS_PROPERTYAsync(string arg_1)
		{
			onOperationStarted("HAS_PROPERTY");
			Boolean res = await xsm_client.call_operation<Boolean, string>("xsm.server.operation.HAS_PROPERTY", arg_1);
			onOperationEnded("HAS_PROPERTY");
			return res;
		}
		public async Task<int> DUMPAsync()
		{
			onOperationStarted("DUMP");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.DUMP");
			onOperationEnded("DUMP");
			return res;
		}
		public async Task<int> SET_PUBLISH_COMPRESSION_LEVELAsync(int arg_1)
		{
			onOperationStarted("SET_PUBLISH_COMPRESSION_LEVEL");
			int res = await xsm_client.call_operation<int, int>("xsm.server.operation.SET_PUBLISH_COMPRESSION_LEVEL", arg_1);
			onOperationEnded("SET_PUBLISH_COMPRESSION_LEVEL");
			return res;
		}
		public async Task<xde_types.vector_bool> CLEAR_BODIES_PERSISTENCESAsync(string arg_1, xde_types.vector_string arg_2, bool arg_3)
		{
			onOperationStarted("CLEAR_BODIES_PERSISTENCES");
			xde_types.vector_bool res = await xsm_client.call_operation<xde_types.vector_bool, string, xde_types.vector_string, bool>("xsm.server.operation.CLEAR_BODIES_PERSISTENCES", arg_1, arg_2, arg_3);
			onOperationEnded("CLEAR_BODIES_PERSISTENCES");
			return res;
		}
		public async Task<int> CLEAR_SCENEAsync()
		{
			onOperationStarted("CLEAR_SCENE");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.CLEAR_SCENE");
			onOperationEnded("CLEAR_SCENE");
			return res;
		}
		public async Task<Boolean> COMPONENTS_REGISTEREDAsync()
		{
			onOperationStarted("COMPONENTS_REGISTERED");
			Boolean res = await xsm_client.call_operation<Boolean>("xsm.server.operation.COMPONENTS_REGISTERED");
			onOperationEnded("COMPONENTS_REGISTERED");
			return res;
		}
		/// <summary>
		/// Returns the byte layout that deserialize_components parses.
		/// </summary>
		public async Task<byte[]> GET_SERVER_SCENEAsync()
		{
			onOperationStarted("GET_SERVER_SCENE");
			byte[] res = await xsm_client.call_operation<byte[]>("xsm.server.operation.GET_SERVER_SCENE");
			onOperationEnded("GET_SERVER_SCENE");
			return res;
		}
		public async Task<int> DUMP_MESHES_TO_OBJAsync(string arg_1)
		{
			onOperationStarted("DUMP_MESHES_TO_OBJ");
			int res = await xsm_client.call_operation<int, string>("xsm.server.operation.DUMP_MESHES_TO_OBJ", arg_1);
			onOperationEnded("DUMP_MESHES_TO_OBJ");
			return res;
		}
		public async Task<int> UNLOCK_PHYSICAsync()
		{
			onOperationStarted("UNLOCK_PHYSIC");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.UNLOCK_PHYSIC");
			onOperationEnded("UNLOCK_PHYSIC");
			return res;
		}
		public async Task<int> SET_SERVER_PERIOD_MSAsync(double arg_1)
		{
			onOperationStarted("SET_SERVER_PERIOD_MS");
			int res = await xsm_client.call_operation<int, double>("xsm.server.operation.SET_SERVER_PERIOD_MS", arg_1);
			onOperationEnded("SET_SERVER_PERIOD_MS");
			return res;
		}
		public async Task<Boolean> CLEAR_SCENE_PERSISTENCESAsync(string arg_1, bool arg_2)
		{
			onOperationStarted("CLEAR_SCENE_PERSISTENCES");
			Boolean res = await xsm_client.call_operation<Boolean, string, bool>("xsm.server.operation.CLEAR_SCENE_PERSISTENCES", arg_1, arg_2);
			onOperationEnded("CLEAR_SCENE_PERSISTENCES");
			return res;
		}
		public async Task<int> LOAD_COMPONENTSAsync(string arg_1)
		{
			onOperationStarted("LOAD_COMPONENTS");
			int res = await xsm_client.call_operation<int, string>("xsm.server.operation.LOAD_COMPONENTS", arg_1);
			onOperationEnded("LOAD_COMPONENTS");
			return res;
		}
		public async Task<int> PAUSE_SIMULATIONAsync()
		{
			onOperationStarted("PAUSE_SIMULATION");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.PAUSE_SIMULATION");
			onOperationEnded("PAUSE_SIMULATION");
			return res;
		}
		public async Task<int> RESUME_SIMULATIONAsync()
		{
			onOperationStarted("RESUME_SIMULATION");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.RESUME_SIMULATION");
			onOperationEnded("RESUME_SIMULATION");
			return res;
		}
		public async Task<xde_types.vector_pair_string_double> BROWSE_PERSISTENCESAsync()
		{
			onOperationStarted("BROWSE_PERSISTENCES");
			xde_types.vector_pair_string_double res = await xsm_client.call_operation<xde_types.vector_pair_string_double>("xsm.server.operation.BROWSE_PERSISTENCES");
			onOperationEnded("BROWSE_PERSISTENCES");
			return res;
		}
		public async Task<string> AUTHENTICATEAsync(string arg_1)
		{
			onOperationStarted("AUTHENTICATE");
			string res = await xsm_client.call_operation<string, string>("xsm.server.operation.AUTHENTICATE", arg_1);
			onOperationEnded("AUTHENTICATE");
			return res;
		}
		public async Task<int> SET_VERBOSEAsync(bool arg_1)
		{
			onOperationStarted("SET_VERBOSE");
			int res = await xsm_client.call_operation<int, bool>("xsm.server.operation.SET_VERBOSE", arg_1);
			onOperationEnded("SET_VERBOSE");
			return res;
		}
		public async Task<xde_types.vector_string> GET_LAST_ERRORSAsync(bool arg_1)
		{
			onOperationStarted("GET_LAST_ERRORS");
			xde_types.vector_string res = await xsm_client.call_operation<xde_types.vector_string, bool>("xsm.server.operation.GET_LAST_ERRORS", arg_1);
			onOperationEnded("GET_LAST_ERRORS");
			return res;
		}
		public async Task<int> GET_PERSISTENCE_MODEAsync()
		{
			onOperationStarted("GET_PERSISTENCE_MODE");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.GET_PERSISTENCE_MODE");
			onOperationEnded("GET_PERSISTENCE_MODE");
			return res;
		}
		public async Task<int> ENABLE_SCHEDULINGAsync(bool arg_1)
		{
			onOperationStarted("ENABLE_SCHEDULING");
			int res = await xsm_client.call_operation<int, bool>("xsm.server.operation.ENABLE_SCHEDULING", arg_1);
			onOperationEnded("ENABLE_SCHEDULING");
			return res;
		}
		public async Task<int> UPDATE_TRIMESHAsync(long arg_1, int arg_2, int arg_3, xde_types.mesh_batch arg_4)
		{
			onOperationStarted("UPDATE_TRIMESH");
			int res = await xsm_client.call_operation<int, long, int, int, xde_types.mesh_batch>("xsm.server.operation.UPDATE_TRIMESH", arg_1, arg_2, arg_3, arg_4);
			onOperationEnded("UPDATE_TRIMESH");
			return res;
		}
		public async Task<int> CLEAR_TRIMESHESAsync()
		{
			onOperationStarted("CLEAR_TRIMESHES");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.CLEAR_TRIMESHES");
			onOperationEnded("CLEAR_TRIMESHES");
			return res;
		}
		public async Task<int> CREATE_COMPONENTSAsync()
		{
			onOperationStarted("CREATE_COMPONENTS");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.CREATE_COMPONENTS");
			onOperationEnded("CREATE_COMPONENTS");
			return res;
		}
		public async Task<int> QUITAsync()
		{
			onOperationStarted("QUIT");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.QUIT");
			onOperationEnded("QUIT");
			return res;
		}
		public async Task<int> SET_PUBLISH_PERIOD_MSAsync(double arg_1)
		{
			onOperationStarted("SET_PUBLISH_PERIOD_MS");
			int res = await xsm_client.call_operation<int, double>("xsm.server.operation.SET_PUBLISH_PERIOD_MS", arg_1);
			onOperationEnded("SET_PUBLISH_PERIOD_MS");
			return res;
		}
		public async Task<xde_types.mesh_info> GET_TRIMESH_INFOAsync(long arg_1)
		{
			onOperationStarted("GET_TRIMESH_INFO");
			xde_types.mesh_info res = await xsm_client.call_operation<xde_types.mesh_info, long>("xsm.server.operation.GET_TRIMESH_INFO", arg_1);
			onOperationEnded("GET_TRIMESH_INFO");
			return res;
		}
		public async Task<string> GET_SERVER_BUILD_NUMBERAsync()
		{
			onOperationStarted("GET_SERVER_BUILD_NUMBER");
			string res = await xsm_client.call_operation<string>("xsm.server.operation.GET_SERVER_BUILD_NUMBER");
			onOperationEnded("GET_SERVER_BUILD_NUMBER");
			return res;
		}
		public async Task<Boolean> CLEAR_PERSISTENCESAsync()
		{
			onOperationStarted("CLEAR_PERSISTENCES");
			Boolean res = await xsm_client.call_operation<Boolean>("xsm.server.operation.CLEAR_PERSISTENCES");
			onOperationEnded("CLEAR_PERSISTENCES");
			return res;
		}
		public async Task<int> SET_PROPERTYAsync(string arg_1, string arg_2)
		{
			onOperationStarted("SET_PROPERTY");
			int res = await xsm_client.call_operation<int, string, string>("xsm.server.operation.SET_PROPERTY", arg_1, arg_2);
			onOperationEnded("SET_PROPERTY");
			return res;
		}
		public async Task<int> START_SIMULATIONAsync()
		{
			onOperationStarted("START_SIMULATION");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.START_SIMULATION");
			onOperationEnded("START_SIMULATION");
			return res;
		}
		public async Task<string> GET_PROPERTYAsync(string arg_1)
		{
			onOperationStarted("GET_PROPERTY");
			string res = await xsm_client.call_operation<string, string>("xsm.server.operation.GET_PROPERTY", arg_1);
			onOperationEnded("GET_PROPERTY");
			return res;
		}
		/// <summary>
		/// Sends the buffer built by send_scene_to_server as-is.
		/// </summary>
		public async Task<int> SEND_SCENEAsync(byte[] arg_1)
		{
			onOperationStarted("SEND_SCENE");
			int res = await xsm_client.call_operation<int, byte[]>("xsm.server.operation.SEND_SCENE", arg_1);
			onOperationEnded("SEND_SCENE");
			return res;
		}
		public async Task<int> LOCK_PHYSICAsync()
		{
			onOperationStarted("LOCK_PHYSIC");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.LOCK_PHYSIC");
			onOperationEnded("LOCK_PHYSIC");
			return res;
		}
		public async Task<int> STOP_SIMULATIONAsync()
		{
			onOperationStarted("STOP_SIMULATION");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.STOP_SIMULATION");
			onOperationEnded("STOP_SIMULATION");
			return res;
		}
		public async Task<int> UNREGISTER_COMPONENTSAsync()
		{
			onOperationStarted("UNREGISTER_COMPONENTS");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.UNREGISTER_COMPONENTS");
			onOperationEnded("UNREGISTER_COMPONENTS");
			return res;
		}
		public async Task<Boolean> SET_PERSISTENCE_MODEAsync(int arg_1)
		{
			onOperationStarted("SET_PERSISTENCE_MODE");
			Boolean res = await xsm_client.call_operation<Boolean, int>("xsm.server.operation.SET_PERSISTENCE_MODE", arg_1);
			onOperationEnded("SET_PERSISTENCE_MODE");
			return res;
		}
		/// <summary>
		/// Its result is what sync_step passes to update_scene_state.
		/// </summary>
		public async Task<xde_types.integration_result> STEP_SIMULATIONAsync()
		{
			onOperationStarted("STEP_SIMULATION");
			xde_types.integration_result res = await xsm_client.call_operation<xde_types.integration_result>("xsm.server.operation.STEP_SIMULATION");
			onOperationEnded("STEP_SIMULATION");
			return res;
		}
		public async Task<int> SAVE_COMPONENTSAsync(string arg_1)
		{
			onOperationStarted("SAVE_COMPONENTS");
			int res = await xsm_client.call_operation<int, string>("xsm.server.operation.SAVE_COMPONENTS", arg_1);
			onOperationEnded("SAVE_COMPONENTS");
			return res;
		}
		public async Task<int> CONFIGURE_COMPONENTSAsync()
		{
			onOperationStarted("CONFIGURE_COMPONENTS");
			int res = await xsm_client.call_operation<int>("xsm.server.operation.CONFIGURE_COMPONENTS");
			onOperationEnded("CONFIGURE_COMPONENTS");
			return res;
		}
		public async Task<long> CREATE_TRIMESHAsync(string arg_1, int arg_2, int arg_3, int arg_4)
		{
			onOperationStarted("CREATE_TRIMESH");
			long res = await xsm_client.call_operation<long, string, int, int, int>("xsm.server.operation.CREATE_TRIMESH", arg_1, arg_2, arg_3, arg_4);
			onOperationEnded("CREATE_TRIMESH");
			return res;
		}




		/// <summary>
		/// Factories are tried in the order plugins added them, and the first non-null result wins.
		/// A factory that throws is logged as a warning and treated as not knowing the type. An
		/// existing component with the same id is replaced. If no factory builds the type, an
		/// exception is thrown.
		/// </summary>
		public IClientComponent CreateComponent(string type, long id, int client_id)
		{
			foreach (var factory in m_factories)
			{
				IClientComponent cc = null;
				try
				{
					cc = factory.createComponent(type, this, id);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogWarning("Issue with factory " + factory.GetType() + ": " + e.ToString() + ". Is the assembly out of date ?");
					cc = null;
				}
				if (cc != null)
				{
					cc.setClientId(client_id);
					m_components[id] = cc;
					return cc;
				}
			}
			throw new Exception("CreateComponent : type '" + type + "' not known.");
		}
		/// <summary>
		/// Maps server component ids to client components. It is filled by CreateComponent and
		/// emptied by Clear and get_server_scene.
		/// </summary>
		Dictionary<long, IClientComponent> m_components = new Dictionary<long, IClientComponent>();

		/// <summary>
		/// Returns null instead of throwing for an unknown id.
		/// </summary>
		public IClientComponent getComponent(long id)
		{
			if (m_components.ContainsKey(id))
				return m_components[id];
			return null;
		}
	}
}
