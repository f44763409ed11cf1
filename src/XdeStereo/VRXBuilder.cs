/*
 * Turns a parsed HoloDesc into a Unity hierarchy under a given root: plain nodes, screen portals,
 * mono or stereo cameras, windows or split rects for viewports, and network cullers. Every created
 * GameObject is recorded by name in myNodeMap, and later steps find parents, portals and eye
 * cameras through it, so the steps must run in the order CreateImmersiveScene calls them.
 * UpdateNetworkSettings separately copies the cluster nodes into the global network and client
 * settings.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using XdeNetwork;

namespace XdeStereo 
{
	using math=UnityEngine.Mathf;

	public class VRXBuilder
	{
		private HoloDesc desc;
		private Dictionary<string, UnityEngine.GameObject> myNodeMap;
		private UnityEngine.GameObject root;
		private Transform artOrigin;

		public VRXBuilder(HoloDesc hd)
		{
			desc = hd;
		}

		/// <summary>
		/// Creates the XDE scene based in a vrx file.
		/// </summary>
		/// <param name="_root">The new xde scene graph root.</param>
		public void CreateImmersiveScene(GameObject _root)
		{
			root = _root;
			XdeArtOrigin artorigin=(XdeArtOrigin)GameObject.FindObjectOfType(typeof(XdeArtOrigin));
			// Without an art origin the root keeps its position; otherwise it is shifted so the
			// tracker's neutral position lands on the origin, e.g. origin (0, 1, 0) and neutral
			// (0, 1.5, 0) put the root at (0, -0.5, 0).
			if(artorigin!=null)
			{
				artOrigin=artorigin.transform;
				root.transform.position=artOrigin.position-desc.tracker.neutral_pos;
			}

            // Dependency order: nodes before the screens hung under them, screens before cameras
            // that look up their portal, cameras before viewports that need the eye children,
            // viewports before the cullers.
            myNodeMap = new Dictionary<string, GameObject>();
			PrepareRootNode();
			BuildNodes();
			BuildScreens();
			BuildCameras();
			BuildViewports();
            SetNetworkNodes();
        }

		public void PrepareRootNode()
		{
			// Walks children from the last index down because each destroy shrinks the child list
			// at once.
			for (int i = root.transform.childCount - 1; i >= 0; i--)
			{
				GameObject.DestroyImmediate(root.transform.GetChild(i).gameObject);
			}
		}

		/// <summary>
		/// Builds non viewport and non camera nodes.
		/// </summary>
		private void BuildNodes()
		{
			foreach (KeyValuePair<string, NodeDesc> pair in desc.nodes)
			{
				if(!pair.Value.created)
				{
					BuildNode(pair.Value);
				}
			}
		}

		/// <summary>
		/// Builds a specific node.
		/// </summary>
		/// <param name="nd">NodeDescriptor.</param>
		private GameObject BuildNode(NodeDesc nd)
		{
			GameObject gom = new GameObject(nd.name);
			// The flag and map entry are set before the parent is built, so neither the recursion
			// nor BuildNodes builds this node twice.
			nd.created = true;
			myNodeMap[nd.name] = gom;
			// A parent that is not a node description, including the empty parent, puts the node
			// directly under root; a parent not yet built is built first, recursively.
			if (desc.nodes.ContainsKey(nd.parent))
			{
				NodeDesc pnd = desc.nodes[nd.parent];
				GameObject pnode;
				if (!pnd.created)
				{
					pnode = BuildNode(pnd);
				}
				else
				{
					pnode = myNodeMap[nd.parent];
				}
				gom.transform.parent = pnode.transform;
			}
			else
			{
				gom.transform.parent = root.transform;
			}
			nd.position.ToTransformLocal(gom.transform);
            // Nodes with a tracker id get an ArtTransform for that body unless one is already
            // there; with an art origin its readings are taken as absolute in that frame.
            if (nd.trackerId >= 0 && gom.GetComponent<ArtTransform>() == null)
			{
				ArtTransform atComp = gom.AddComponent<ArtTransform>();
				atComp.bodyId = nd.trackerId;
				if(artOrigin!=null)
				{
					atComp.baseFrame = artOrigin;
					atComp.absolute = true;
				}
			}
			return gom;
		}

		/// <summary>
		/// Builds the screens.
		/// </summary>
		private void BuildScreens()
		{
			foreach(KeyValuePair<string, ScreenDesc> pair in desc.screens)
			{
				ScreenDesc scrdsc = pair.Value;
				GameObject gom = new GameObject(scrdsc.name);
				if (myNodeMap.ContainsKey(scrdsc.parent))
				{
					gom.transform.parent = myNodeMap[scrdsc.parent].transform;
				}
				scrdsc.position.ToTransformLocal(gom.transform);
				XdeScreenPortal portal = gom.AddComponent<XdeScreenPortal>();
				portal.w = scrdsc.width;
				portal.h = scrdsc.height;
				myNodeMap[scrdsc.name] = gom;
			}
		}

		/// <summary>
		/// Builds the cameras.
		/// </summary>
		private void BuildCameras()
		{
			foreach (KeyValuePair<string, StereoCamDesc> pair in desc.stereoCams)
			{
				StereoCamDesc scd = pair.Value;
				GameObject node = new GameObject(scd.name);
				if (myNodeMap.ContainsKey(scd.parent))
				{
					GameObject gom = myNodeMap[scd.parent];
					node.transform.parent = gom.transform;
				}
				scd.position.ToTransformLocal(node.transform);
				// Looked up by the camera's screen name; null when that screen was not built, and
				// then the eye cameras get no projector.
				XdeScreenPortal iportal = myNodeMap.ContainsKey(scd.screen) ? myNodeMap[scd.screen].GetComponent<XdeScreenPortal>() : null;
				// Mono cameras get one child "<name>_cam" at the host's origin; stereo cameras get
				// "<name>_left" and "<name>_right" offset by half the eye distance, e.g. 0.065
				// gives -0.0325 and +0.0325 on local x.
				if (scd.mono)
				{
					FillCamera(node, scd, scd.name+"_cam", Vector3.zero, iportal);
				}
				else
				{
					FillCamera(node, scd, scd.name+"_left", new Vector3(-scd.iod/2, 0, 0), iportal);
					FillCamera(node, scd, scd.name+"_right", new Vector3(scd.iod/2, 0, 0), iportal);
				}
				myNodeMap[scd.name] = node;
			}
		}

		/// <summary>
		/// Fill the generic camera to render the view.
		/// </summary>
		/// <param name="node">Host node.</param>
		/// <param name="scd">Stereo Cameradescriptor.</param>
		private void FillCamera(GameObject node, StereoCamDesc scd, string camName, Vector3 position, XdeScreenPortal iportal)
		{
			GameObject gom = new GameObject(camName);
			gom.transform.parent = node.transform;
			gom.transform.localPosition = position;
			Camera cam = gom.AddComponent<Camera>();
			cam.fieldOfView = scd.fovY;
			cam.farClipPlane = scd.far;
			cam.nearClipPlane = scd.near;
			cam.aspect = scd.aspectRatio;
			if (iportal != null)
			{
				XdeScreenProjector xsp = gom.AddComponent<XdeScreenProjector>();
				xsp.holoMode = true;
				xsp.mPortal = iportal;
			}
			myNodeMap[camName] = gom;
		}

		/// <summary>
		/// Builds the viewports.
		/// </summary>
		private void BuildViewports()
		{
			foreach (KeyValuePair<string, ViewportDesc> pair in desc.viewports)
			{
				ViewportDesc vds = pair.Value;
				if (myNodeMap.ContainsKey(vds.camera))
				{
					GameObject gom = myNodeMap[vds.camera];
					// Modes -1 (mono) and 0 (stereo) put an XdeZMQOpenGlWindow on the camera host,
					// fed by the "_cam" child or by the left and right children with the right
					// marked type 1, so the camera must have been built with the matching mono
					// flag.
					if (vds.stereomode == -1 || vds.stereomode == 0)
					{
						XdeZMQOpenGlWindow win = gom.AddComponent<XdeZMQOpenGlWindow>();
						win.height = vds.height;
						win.width = vds.width;
						win.top = vds.top;
						win.left = vds.left;
						if (vds.stereomode == -1)
						{
							XdeCameraSignal xcs = myNodeMap[vds.camera+"_cam"].AddComponent<XdeCameraSignal>();
							win.signals = new XdeCameraSignal[] {xcs};
						}
						else if (vds.stereomode == 0)
						{
							XdeCameraSignal xcsl = myNodeMap[vds.camera+"_left"].AddComponent<XdeCameraSignal>();
							XdeCameraSignal xcsr = myNodeMap[vds.camera+"_right"].AddComponent<XdeCameraSignal>();
							xcsr.type = 1;
							win.signals = new XdeCameraSignal[] {xcsl, xcsr};
						}
					}
					else
					{ 
						// Any other mode splits side by side: the left eye draws into x 0 to 0.5
						// and the right eye into x 0.5 to 1.
						Camera camleft = myNodeMap[vds.camera+"_left"].GetComponent<Camera>();
					    Camera camright = myNodeMap[vds.camera+"_right"].GetComponent<Camera>();
						camleft.rect = new Rect(0, 0, 0.5f, 1);
						camright.rect = new Rect(0.5f, 0, 0.5f, 1);
					}
				}
			}
		}

        /// <summary>
        /// Adds network cullers to the cameras of the replica viewports.
        /// </summary>
        private void SetNetworkNodes()
        {
            foreach (KeyValuePair<string, NetworkNodeDesc> pair in desc.network)
            {
                NetworkNodeDesc nnd = pair.Value;
                if (nnd.viewports != null)
                {
                    foreach (string viewportid in nnd.viewports)
                    {
                        if (desc.viewports.ContainsKey(viewportid))
                        {
                            ViewportDesc vd = desc.viewports[viewportid];
                            // Only client nodes get cullers; each listed viewport's camera host is
                            // limited to that client's id, and names not found among viewports or
                            // built objects are skipped.
                            if (!nnd.server && myNodeMap.ContainsKey(vd.camera))
                            {
                                GameObject cam = myNodeMap[vd.camera];
                                XdeNetworkCuller culler = cam.AddComponent<XdeNetworkCuller>();
                                culler.rule = XdeNetworkCuller.Mode.ONLY_THIS_ID;
                                culler.filter = nnd.id;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Load network infos and update network settings.
        /// </summary>
        public void UpdateNetworkSettings()
        {
			// Update network descriptors
			NetworkSettings netset = NetworkSettings.getNetworkSettings();
			ClientSettings cliset = ClientSettings.getClientSettings();
			// Cleared first so the list holds only this description's client nodes; the server's
			// address goes to the client settings, and with several server nodes the last one
			// wins.
			netset.replicas.Clear();
            foreach (NetworkNodeDesc nnd in desc.network.Values)
			{
                if (nnd.server)
                {
                    cliset.desc.connection.serverAddress = nnd.address;
                }
                else
                {
					ReplicaDescription rd = new ReplicaDescription();
                    rd.id = nnd.id;
                    rd.role = nnd.role;
                    rd.address = nnd.address;
                    rd.active = true;
                    rd.appname = nnd.appname;
					netset.replicas.Add(rd);
                }
            }
		}
	}
}
