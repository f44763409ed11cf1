/*
 * Builds a Unity object hierarchy under a given root from an XML scene file, and copies tracking
 * and network settings from it into shared settings objects. ReadScene loads the document, empties
 * the root, finds or creates the tracking origin, then walks the Components/Node tree depth-first,
 * creating one GameObject per node and attaching cameras, trackers, windows, screens and network
 * switches. Links made by integer ID are resolved only after the whole tree exists: parsedID maps
 * IDs to components, while oglwindows and cameras queue the pending links that FillOpenGLWindows
 * and FillCameras complete. ParseNetwork fills NetworkSettings and ClientSettings from the Network
 * section.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using xde;
using xde.unity;
using xde.unity.math;
using UnityEngine;
using System.Xml;
using RalmeTor.Core;
using XdeNetwork;
using RalmeTor.Core.Device;
using Zenject;


namespace XdeStereo {
	/**
     * @brief convert xvm data to unity
     * 
     */
	public class XVMImporter {
		/// <summary>
		/// Must be set before ReadScene or ReadNetwork; both return false without touching the
		/// scene when no file exists at this path.
		/// </summary>
		public string xvmPath;

		public bool addArt = true;

		/// <summary>
		/// Loaded by ReadScene or ReadNetwork and read by every Parse method, so those methods need
		/// a read to have run first; ReadScene sets it back to null when done.
		/// </summary>
		XmlDocument doc;
		Transform stRoot;
		/// <summary>
		/// Set by FindOrigin, or by CreateOrigin when the file has a Tracking/Origin and nothing
		/// was found; it is not reset between imports.
		/// </summary>
		Transform trackingOrigin; // tracking origin
		/// <summary>
		/// ID attribute value to the component registered for it: a node's Transform, or the
		/// XdeScreenPortal of a Screen element.
		/// </summary>
		Dictionary<int,Component>  parsedID;
		/// <summary>
		/// One entry per OpenGL window, queued while parsing and completed by FillOpenGLWindows
		/// once every ID is known.
		/// </summary>
		List<OpenGlInfo> oglwindows;
		/// <summary>
		/// Cameras that carry a Screen attribute, linked to their portal by FillCameras after
		/// parsing.
		/// </summary>
		List<CamInfo> cameras;

		class OpenGlInfo {
			public XdeZMQOpenGlWindow window;
			public List<CTInfo> ctInfos;
		}


		class CamInfo {
			public Camera cam;
			public int screen; // screen id
		}

		struct CTInfo {
			/// <summary>
			/// Stays 0 when the CamTarget has no ID attribute.
			/// </summary>
			public int node_id; // cid
			public int mode;
		}


		/**
		 * @brief read scene from xml and build objects
		 */
		public bool ReadScene(Transform stereoRoot, bool addNetwork) {
            // Steps run in a fixed order: clear, find origin, apply tracking, build nodes, then
            // resolve the queued ID links.
            if(File.Exists(xvmPath)) {
				doc = new XmlDocument ();
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched while loading.
				doc.XmlResolver = null;
				doc.Load (xvmPath);
				stRoot = stereoRoot;

				// Clearing runs before FindOrigin, so an origin that CreateOrigin placed under the
				// root on an earlier import is destroyed rather than reused.
				ClearRoot ();
				FindOrigin ();
				ParseTracking ();

				// Reset per import; the two Fill passes run only after ParseNodes so a reference
				// may point to an ID declared later in the file.
				parsedID = new Dictionary<int,Component> ();
                oglwindows = new List<OpenGlInfo>();
                cameras = new List<CamInfo>();
				ParseNodes ();
                FillOpenGLWindows();
                FillCameras();
				if(addNetwork) {
					ParseNetwork();
				}
				doc = null;
				return true;
			}
			Debug.LogWarning ("xvm not found");
			return false;
		}

		/**
		 * @brief read replicas from xml and build objects
		 */
		public bool ReadNetwork() {
			if (File.Exists (xvmPath)) {
				doc = new XmlDocument ();
				doc.XmlResolver = null;
				doc.Load (xvmPath);

				ParseNetwork ();
				return true;
			}
			return false;
		}


		void ClearRoot() {
			// Iterates backwards because destroying a child immediately shifts the indexes of the
			// ones after it.
			for (int i = stRoot.childCount - 1; i >= 0; --i) {
				GameObject.DestroyImmediate(stRoot.GetChild(i).gameObject);
			}
		}


		void FindOrigin() {
			GameObject orig = null;
			try {
				// FindGameObjectWithTag throws UnityException when the tag is not defined in the
				// project, so that case falls through to searching for an XdeArtOrigin component.
				orig = GameObject.FindGameObjectWithTag("ORIGIN");
			} catch (UnityException) {
				Debug.LogWarning("ORIGIN tag wasn't defined in this project yet, create an ART base frame");
				orig = null;
			}
			if (orig != null) {
				trackingOrigin = orig.transform;
			} else {
				XdeArtOrigin origComp = UnityEngine.Object.FindObjectOfType (typeof(XdeArtOrigin)) as XdeArtOrigin;
				if (origComp != null) {
					trackingOrigin = origComp.transform;
				}
			}
		}


		void CreateOrigin() {
			GameObject orig = new GameObject ("ART origin");
			orig.AddComponent<XdeArtOrigin> ();
			orig.transform.parent = stRoot;
			trackingOrigin = orig.transform;
		}


		void ParseTracking() {
			XmlNode node = doc.SelectSingleNode ("/XdeVirtualRealityFile/Tracking");
			if (node != null) {
				XmlNode subnode = node.SelectSingleNode ("./Origin");
				if (subnode != null) {
					Displacement offset = ReadDisplacement(subnode);
					// The Origin displacement is read relative to stereoRoot: it is composed with
					// the root's world displacement before being applied in world space.
					Displacement world = Displacement.FromTransformWorld(stRoot) * offset;

					if (trackingOrigin == null) {
						CreateOrigin();
					}
					world.ToTransformWorld(trackingOrigin);
				}

				// ART values are copied only when both the settings object and the ARTTracker
				// element exist; a non-numeric port or non-boolean YUP makes Parse throw.
				XdeArtSettings settings = XdeArtSettings.getARTSettings();
				XmlNode artNode = node.SelectSingleNode ("./ARTTracker");
				if (settings != null && artNode != null) {	
					var att = artNode.Attributes ["DTrackPort"];
					if (att != null) {
						settings.artPort = int.Parse (att.Value);
					}
					att = artNode.Attributes ["YUP"];
					if (att != null) {
						settings.isYUp = Boolean.Parse (att.Value);
					}
					att = artNode.Attributes ["HostAddress"];
					if (att != null) {
						settings.hostAddress = att.Value;
					}
				}
			}
		}


		void ParseNodes() {
			XmlNodeList nodes = doc.DocumentElement.SelectNodes ("/XdeVirtualRealityFile/Components/Node");
			// With no nodes the queues stay empty, so the later Fill passes do nothing.
			if(nodes.Count == 0) {
				Debug.LogWarning ("xvmdoesn't feature any scene");
				return;
			}

			foreach(XmlNode node in nodes) {
				ParseNode (node, stRoot);
			}
		}


		void ParseNode(XmlNode doc_node, Transform parent_t) {
			string name = ReadName (doc_node);
			GameObject go;
			if (name != null) {
				go = new GameObject (name);
			} else {
				go = new GameObject ();
			}
			// Parenting comes before applying the displacement so Position and Orientation are
			// local to the parent node.
			go.transform.parent = parent_t;
			
			Displacement d = ReadDisplacement(doc_node);
			d.ToTransformLocal(go.transform);

			ReadID(doc_node, go.transform);

			// check components
			ParseCamera(doc_node, go);
			ParseTracker(doc_node, go);
			ParseWindow(doc_node, go);
			ParseScreen(doc_node, go);
			// ParseCuller runs last so its Target attribute can match components the earlier steps
			// added to this object.
			ParseCuller(doc_node, go);

			foreach(XmlNode child in doc_node.SelectNodes("./Node")) {
				ParseNode(child, go.transform);
			}
		}


		void ReadID(XmlNode node, Component c) {
			var att = node.Attributes ["ID"];
			if (att != null) {
				// A non-numeric ID makes Int32.Parse throw, and a repeated ID throws
				// ArgumentException; either stops the import with the objects built so far left in
				// place.
				int key = Int32.Parse (att.Value);
				if(parsedID.ContainsKey(key)) {
					throw new ArgumentException("two identical ID in xvrf");
				}
				parsedID [key] = c;
			}
		}

		string ReadName(XmlNode node) {
			var att = node.Attributes ["Name"];
			if (att != null) {
				return att.Value;
			}
			return null;
		}


		/// <summary>
		/// Each part falls back to identity when its attribute is missing or has the wrong number
		/// of parts; for example Position "1,2" is ignored. Orientation is read as x,y,z,w.
		/// </summary>
		Displacement ReadDisplacement (XmlNode node) {
			Displacement d = Displacement.identity;

			var pos = node.Attributes ["Position"];
			if (pos != null) {
				string[] parts = pos.Value.Split (',');
				if(parts.Length == 3) {
					d.position = new Vector3(
						float.Parse(parts[0], CultureInfo.InvariantCulture),
						float.Parse(parts[1], CultureInfo.InvariantCulture),
						float.Parse(parts[2], CultureInfo.InvariantCulture));
				}
			} 
			
			var or = node.Attributes ["Orientation"];
			if (or != null) {
				string[] parts = or.Value.Split (',');
				if (parts.Length == 4) {
					
					d.rotation = new Quaternion(
						float.Parse(parts[0], CultureInfo.InvariantCulture),
						float.Parse(parts[1], CultureInfo.InvariantCulture),
						float.Parse(parts[2], CultureInfo.InvariantCulture),
						float.Parse(parts[3], CultureInfo.InvariantCulture));
				}

			}

			return d;
		}


		void ParseScreen(XmlNode doc_node, GameObject go) {
			foreach(XmlNode screen in doc_node.SelectNodes("./Screen")) {
				XdeScreenPortal s = go.AddComponent<XdeScreenPortal> ();
				// The Screen's own ID is registered to the portal component, which is what
				// FillCameras needs to find an XdeScreenPortal.
				ReadID (screen, s);

				var att = screen.Attributes["W"];
				if(att != null) {
					s.w = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = screen.Attributes["H"];
				if(att != null) {
					s.h = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
			}
		}


		void ParseCuller(XmlNode doc_node, GameObject go) {
			foreach(XmlNode obj in doc_node.SelectNodes("./NetworkSwitch")) {
				XdeNetworkCuller relay = go.AddComponent<XdeNetworkCuller>();

				var att = obj.Attributes["ProcessID"];
				if(att != null) {
					relay.filter = att.Value;
				}
				att = obj.Attributes["Mode"];
				if(att != null) {
					try {
						// An unknown Mode name is ignored and the culler keeps its default rule.
						XdeNetworkCuller.Mode mode = (XdeNetworkCuller.Mode)System.Enum.Parse(typeof(XdeNetworkCuller.Mode), att.Value);
						relay.rule = mode;
					} catch (ArgumentException) {
						// invalid value, assume default behavior
					}
				}
				att = obj.Attributes["Target"];
				if(att != null) {
					// Matches by short type name and takes the first hit, so only components
					// already on the object, such as Transform, Camera or window components, can
					// be targeted.
					Component[] comps = go.GetComponents<Component>();
					foreach(Component comp in comps) {
						if(comp.GetType().Name == att.Value) {
							relay.targetComponent = comp;
							break;
						}
					}
				}
			}
		}


		void ParseWindow(XmlNode doc_node, GameObject go) {
			foreach(XmlNode qnode in doc_node.SelectNodes("./Window")) {
				// Windows are OpenGL windows unless the OpenGL attribute is false.
				bool use_ogl = true;
				var att = qnode.Attributes["OpenGL"];
				if(att != null) {
					use_ogl = bool.Parse(att.Value);
				}
				if(use_ogl) {
					BuildOpenGlWindow(qnode, go);
				} else {
					// another kind of window
					BuildWindow(qnode, go);
				}
			}
		}


		// Helper function, parse OpenGl window xml node and create object
		void BuildOpenGlWindow(XmlNode node, GameObject go) {
			//Get Screen size inside window
			XdeZMQOpenGlWindow win = go.AddComponent<XdeZMQOpenGlWindow>();
            var att = node.Attributes["W"];
			if(att != null) {
				win.width = Int32.Parse(att.Value);
			}
			att = node.Attributes["H"];
			if(att != null) {
				win.height = Int32.Parse(att.Value);
			}
			att = node.Attributes["Left"];
			if(att != null) {
				win.left = Int32.Parse(att.Value);
			}
			att = node.Attributes["Top"];
			if(att != null) {
				win.top = Int32.Parse(att.Value);
			}
			att = node.Attributes["SyncMode"];
			if (att != null) {
				// SyncMode levels are cumulative: 1 enables sync, 2 adds the double barrier, 3 or
				// more adds nvswap; 0 or negative leaves all three unchanged.
				int syncmode = int.Parse(att.Value);
				if(syncmode > 0) {
					win.useSync = true;
				}
				if(syncmode > 1) {
					win.useDoubleBarrier = true;
				}
				if(syncmode > 2) {
					win.useNvswap = true;
				}
			}

			ParseCameraTrackers(win, node);
		}


		void BuildWindow(XmlNode node, GameObject go) {
			XdeWindowControl scr = go.AddComponent<XdeWindowControl>();
			
			var att = node.Attributes["W"];
			if(att != null) {
				scr.w = Int32.Parse(att.Value);
			}
			att = node.Attributes["H"];
			if(att != null) {
				scr.h = Int32.Parse(att.Value);
			}
			att = node.Attributes["Left"];
			if(att != null) {
				scr.left = Int32.Parse(att.Value);
			}
			att = node.Attributes["Top"];
			if(att != null) {
				scr.top = Int32.Parse(att.Value);
			}
		}


		/// <summary>
		/// The list is reused across windows; ToArray copies it, so clearing it for the next window
		/// leaves the assigned array intact.
		/// </summary>
		void FillOpenGLWindows() {
			List<XdeCameraSignal> csignals = new List<XdeCameraSignal> ();
			foreach (var w in oglwindows) {
				csignals.Clear ();
                foreach (var ct in w.ctInfos) {
					// CamTargets whose ID is unknown are skipped silently; a window with no
					// resolved target keeps its existing signals array.
					if (parsedID.ContainsKey (ct.node_id)) {
						XdeCameraSignal quad = parsedID [ct.node_id].gameObject.AddComponent<XdeCameraSignal> ();
						quad.type = ct.mode;
						csignals.Add (quad);
					}
                }
                if (csignals.Count > 0) {
                    w.window.signals = csignals.ToArray();
                }
            }
		}


		void FillCameras() {
			foreach(var ci in cameras) {
				// Only IDs set on a Screen element map to an XdeScreenPortal; an ID on a Node maps
				// to its Transform, and the as cast then gives null.
				if (parsedID.ContainsKey (ci.screen)) {
					XdeScreenPortal screen = parsedID [ci.screen] as XdeScreenPortal;

					XdeScreenProjector proj = ci.cam.gameObject.AddComponent<XdeScreenProjector> ();
					proj.mPortal = screen;
					proj.holoMode = true;
				} else {
					// Logged when the Screen attribute names an ID not found in parsedID.
					Debug.LogWarning("ci.screen " + ci.screen.ToString());
				}
			}
		}


		/// <summary>
		/// Every OpenGL window is queued, even one with no CamTarget children.
		/// </summary>
		void ParseCameraTrackers(XdeZMQOpenGlWindow win, XmlNode quadNode) {
			var info = new OpenGlInfo ();
			info.window = win;
			info.ctInfos = new List<CTInfo> ();
			foreach (XmlNode ct in quadNode.SelectNodes("./CamTarget")) {
				var cinfo = new CTInfo ();
				var att = ct.Attributes ["ID"];
				if (att != null) {
					cinfo.node_id = Int32.Parse (att.Value);
				}
				att = ct.Attributes ["Type"];
				if (att != null) {
					cinfo.mode = Int32.Parse (att.Value);
				}

				info.ctInfos.Add (cinfo);
			}
			oglwindows.Add (info);
		}


		void ParseCamera(XmlNode doc_node, GameObject go) {
			foreach(XmlNode cam in doc_node.SelectNodes("./Camera")) {
				Camera camera = go.AddComponent<Camera>();

				var att = cam.Attributes["VFOV"];
				if(att != null) {
					camera.fieldOfView = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["Near"];
				if(att != null) {
					camera.nearClipPlane = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["Far"];
				if(att != null) {
					camera.farClipPlane = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["AspectRatio"];
				if(att != null) {
					camera.aspect = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["Rendering"];
				if(att != null) {
					try {
						RenderingPath mode = (RenderingPath)System.Enum.Parse(typeof(RenderingPath), att.Value);
						camera.renderingPath = mode;
					} catch (ArgumentException) {
						// invalid value, assume default behavior
					}
				}
				att = cam.Attributes["L"];
				// Viewport defaults to the full view; each of L, T, R, B moves one edge, e.g.
				// L=0.5 alone gives x from 0.5 to 1 with width 0.5.
				Rect frusturm = new Rect(0, 0, 1, 1);
				if(att != null) {
					frusturm.xMin = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["T"];
				if(att != null) {
					frusturm.yMin = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["R"];
				if(att != null) {
					frusturm.xMax = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				att = cam.Attributes["B"];
				if(att != null) {
					frusturm.yMax = float.Parse(att.Value, CultureInfo.InvariantCulture);
				}
				camera.rect = frusturm;


				// The portal link is deferred to FillCameras since the Screen may be declared
				// later in the file.
				att = cam.Attributes["Screen"];
				if(att != null) {
					CamInfo ci = new CamInfo();
					ci.cam = camera;
					ci.screen = int.Parse(att.Value);

					cameras.Add(ci);
				}
			}
		}


		void ParseTracker(XmlNode doc_node, GameObject go) {
			foreach(XmlNode qnode in doc_node.SelectNodes("./Tracker")) {
				var att = qnode.Attributes["Type"];
				if(att != null) {
					// Only the ART tracker type is handled; other types are ignored.
					if(att.Value == "ART") {
						ArtTransform tr = go.AddComponent<ArtTransform>();

						att = qnode.Attributes["ID"];
						if(att != null) {
							tr.bodyId = Int32.Parse(att.Value);
						}
						att = qnode.Attributes["AbsolutePos"];
						if(att != null) {
							tr.absolute = Boolean.Parse(att.Value);
						}
						att = qnode.Attributes["Origin"];
						// The link is made only when Origin equals the origin object's name, for
						// example "ART origin" when CreateOrigin built it.
						if(att != null && trackingOrigin != null && att.Value == trackingOrigin.name) {
							tr.baseFrame = trackingOrigin;
						}
					}
				}
			}
		}


		public ReplicaDescription FillReplica(XmlNode node) {
			var r = new ReplicaDescription ();
			
			var att = node.Attributes["id"];
			if(att != null) {
				r.id = att.Value;
			}
			att = node.Attributes["role"];
			if(att != null) {
				r.role = att.Value;
			}
			// Read after id and role, so a name attribute overrides both.
			att = node.Attributes["name"];
			if(att != null) {
				r.id = att.Value;
				r.role = att.Value;
			}
			att = node.Attributes["address"];
			if(att != null) {
				r.address = att.Value;
			}
			att = node.Attributes["location"];
			if(att != null) {
				r.location = att.Value;
			}
			att = node.Attributes["realm"];
			if(att != null) {
				r.serverRealm = att.Value;
			}
			att = node.Attributes["ws"];
			if(att != null) {
				r.useWebSocket = Boolean.Parse (att.Value);
			}
			att = node.Attributes["active"];
			if(att != null) {
				r.active = Boolean.Parse (att.Value);
			}
			att = node.Attributes["appname"];
			if(att != null) {
				r.appname = att.Value;
			}

			return r;
		}


		/** 
		 * Read the network settings of the xvm:
		 * server address, replicas and application folders.
		 * Returns false if the xvm has no network section.
		 */
		public bool ParseNetwork() {
			// Needs doc to be loaded, so it only works after ReadScene or ReadNetwork.
			XmlNode node = doc.SelectSingleNode ("/XdeVirtualRealityFile/Network"); 
			if (node == null) {
				return false;
			}

			NetworkSettings ns = NetworkSettings.getNetworkSettings ();
			ClientSettings cs = ClientSettings.getClientSettings ();

			XmlNodeList serverNodes = node.SelectNodes("./Server");
			// Only the first Server element is used.
			if (serverNodes.Count > 0) {
				var saddr = serverNodes [0].Attributes ["address"];
				if(saddr != null) {
					cs.desc.connection.serverAddress = saddr.Value;
				}
			}

			// The list is replaced, not merged: Slave entries are added first, then Replica
			// entries.
			ns.replicas.Clear ();
			XmlNodeList slaveNodes = node.SelectNodes("./Slave");
			for(int i = 0; i < slaveNodes.Count; ++i) {
				var n = slaveNodes [i];
				var r = FillReplica (n);
				ns.replicas.Add (r);
			}
			XmlNodeList replicaNodes = node.SelectNodes("./Replica");
			for(int i = 0; i < replicaNodes.Count; ++i) {
				var n = replicaNodes [i];
				var r = FillReplica (n);
				ns.replicas.Add (r);
			}

			XmlNodeList appNodes = node.SelectNodes("./Application");
			// Only the first Application element is read.
			if (appNodes.Count > 0) {
				var apn = appNodes [0];
				var att = apn.Attributes ["folder"];
				if(att != null) {
					ns.app_folder = att.Value;
				}
				att = apn.Attributes ["shared_folder"];
				if(att != null) {
					ns.shared_folder_path = att.Value;
				}
			}

			return true;
		}
	}
}
