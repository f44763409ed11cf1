using UnityEngine;
using System.Xml;
using System.IO;
using System.Globalization;

using XdeNetwork;
using RalmeTor.Core;
using RalmeTor.Core.Device;
/** 
 * @XdeGroup Unity Support
 */

namespace XdeStereo {
	public class XVMExporter {
		
		// Files
		public string xvmPath;

		// Root
		public GameObject stereoRoot; 
		// the Head
		public Transform head;

		// XML
		private XmlDocument doc;
		
		private void CheckFileExistence() {
			if (!File.Exists(xvmPath)) {
				// Dispose releases the handle from File.Create so the later doc.Save can open the
				// same path.
				File.Create(xvmPath).Dispose();
			}
		}
		
		public void Write() {
			// Every later step dereferences stereoRoot, so nothing is written without it.
			if(stereoRoot == null) {
				Debug.LogError("no root");
				return;
			}
			
			// First: check if the file exists. If not, create it.
			CheckFileExistence();
			
			// Create the XML document
			doc = new XmlDocument();

			// Create a simple XML file
			XmlElement root = doc.CreateElement("XdeVirtualRealityFile");
			doc.AppendChild(root);

			// first save network
			SaveNetwork(root);
			// then save tracking information
			SaveTracking(root);
			//then save scene
			SaveScene(root);

			// Save replaces the whole file; nothing from a previous export is merged.
			doc.Save(xvmPath);
			
		}

		private void SaveNetwork(XmlElement root) {

			XmlElement networkElement = doc.CreateElement("Network");
			root.AppendChild(networkElement);

			var currentNet = NetworkSettings.getNetworkSettings();
			var serverInfo = ClientSettings.getClientSettings();
			
			XmlElement server = doc.CreateElement("Server");
			server.SetAttribute("id", serverInfo.desc.id);
			server.SetAttribute("role", serverInfo.desc.role);
			server.SetAttribute("address", serverInfo.desc.connection.serverAddress);

			networkElement.AppendChild(server);

			foreach(var node in currentNet.replicas) {
				XmlElement rnode = doc.CreateElement("Replica");
				rnode.SetAttribute("id", node.id);
				rnode.SetAttribute("role", node.role);
				rnode.SetAttribute("address", node.address);
				rnode.SetAttribute("location", node.location);
				rnode.SetAttribute("realm", node.serverRealm);
				rnode.SetAttribute("ws", node.useWebSocket.ToString());
				rnode.SetAttribute("active", node.active.ToString());
				// appname is omitted when empty, so readers must treat a missing attribute as
				// empty.
				if (node.appname.Length > 0) {
					rnode.SetAttribute("appname", node.appname); 
				}
				networkElement.AppendChild(rnode);
			}

			XmlElement app = doc.CreateElement("Application");
			networkElement.AppendChild(app);

			app.SetAttribute("folder", currentNet.app_folder);
			app.SetAttribute("shared_folder", currentNet.shared_folder_path);
		}

		private void SaveTracking(XmlElement root) {
			Transform originFromTrans = null;
			GameObject originFromTag = null;

			// FindGameObjectWithTag throws when the tag is not declared in the project, so a
			// missing tag must fall through to the other origin sources instead of aborting the
			// export.
			try {
				originFromTag = GameObject.FindGameObjectWithTag("ORIGIN");
			}
			catch (System.Exception) {
				// tag not defined
			}

			if (originFromTag != null) {
				originFromTrans = originFromTag.transform;
			}
			else {
				// Without an ORIGIN tag the stereo root itself is the origin unless an
				// XdeArtOrigin is found, which then takes precedence; the origin then equals the
				// root frame and is written as zero position and identity rotation.
				originFromTrans = stereoRoot.transform;
				XdeArtOrigin org = UnityEngine.Object.FindObjectOfType(typeof(XdeArtOrigin)) as XdeArtOrigin;
				if(org != null) {
					originFromTrans = org.transform;
				}
			}

			if(originFromTrans == null) {
				return;
			}
			
			var treeElement = doc.CreateElement("Tracking");
			root.AppendChild(treeElement);
			
			if(originFromTrans != null) {
				var xdeTracker = xde.unity.math.Displacement.FromTransformWorld(originFromTrans);
				var xdeStereo = xde.unity.math.Displacement.FromTransformWorld(stereoRoot.transform);
				
				// express the tracking origin in the stereo root frame
				var Sadj = xdeStereo.inverse * xdeTracker;

				XmlElement origin = doc.CreateElement("Origin");
				treeElement.AppendChild(origin);

				Vector3 newPos = Sadj.position;
				Quaternion newRot = Sadj.rotation;
				
				// Invariant culture keeps the decimal separator a dot, so the commas between
				// components stay unambiguous on machines with comma-decimal locales.
				string XPos = string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}", newPos.x, newPos.y, newPos.z);
				origin.SetAttribute("Position", XPos);
				
				// Quaternion components are written in x,y,z,w order, with a space after the third
				// comma.
				string XORI = string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}, {3:F6}", newRot.x, newRot.y, newRot.z, newRot.w);
				origin.SetAttribute("Orientation", XORI);			
				
			}
			
			var artSettings = XdeArtSettings.getARTSettings();
			
			// Without ART settings the Tracking element holds only the Origin.
			if( artSettings != null)
			{
				XmlElement tracker = doc.CreateElement("ARTTracker");
				treeElement.AppendChild(tracker);
				
				tracker.SetAttribute("DTrackPort", artSettings.artPort.ToString());
				tracker.SetAttribute("YUP", artSettings.isYUp.ToString());
				
				// An empty host address leaves the HostAddress attribute out entirely.
				if( artSettings.hostAddress != "" )
				{
					tracker.SetAttribute("HostAddress", artSettings.hostAddress);
				}
			}
		}
		
		private void SaveScene(XmlElement root) {
			XmlElement spatialGraph = doc.CreateElement("Components");
			root.AppendChild(spatialGraph);

			// stereorig/xdespace
			for(int i = 0; i < stereoRoot.transform.childCount; i++) {
				ExportNode(stereoRoot.transform.GetChild(i), spatialGraph);
			}
		}
		
		private void ExportNode(Transform t, XmlElement father) {
			XmlElement trNode = doc.CreateElement("Node");
			father.AppendChild(trNode);
			trNode.SetAttribute("Name", t.name);
			// Instance IDs are the keys that Camera "Screen" and CamTarget "ID" attributes refer
			// back to, so they must come from the same objects on both sides of the reference.
			trNode.SetAttribute("ID", t.GetInstanceID().ToString());
			
			WriteTransform(t, trNode);
			
			// Only the node whose transform is exactly the assigned head gets the HeadNode flag;
			// with head unset no node is marked.
			if(t == head) {
				trNode.SetAttribute("HeadNode", true.ToString());
			}
			
			Camera cc = t.GetComponent<Camera>();
			if(cc != null) {
				WriteCamera(cc, trNode);
			}
			
			//window
			XdeZMQOpenGlWindow ogw = t.GetComponent<XdeZMQOpenGlWindow>();
			if(ogw != null) {
				WriteOpenGLWindow(ogw, trNode);
			}
			
			// A node can carry both window kinds and then gets two Window children, one per
			// component.
			XdeWindowControl wc = t.GetComponent<XdeWindowControl>();
			if(wc != null) {
				WriteWindow(wc, trNode);
			}
			
			//screen
			XdeScreenPortal portal = t.GetComponent<XdeScreenPortal>();
			if(portal != null) {
				WriteScreen(portal, trNode);
			}
			
			// dtrack
			ArtTransform atr = t.GetComponent<ArtTransform>();
			if(atr != null) {
				WriteTrackingBody(atr, trNode);
			}
			
			//network cullers
			XdeNetworkCuller culler = t.GetComponent<XdeNetworkCuller>();
			if(culler != null) {
				WriteCuller(culler, trNode);
			}
			
			// Depth-first recursion: each child Node is nested inside its parent Node, mirroring
			// the Unity hierarchy, and child order follows sibling order.
			for(int i = 0; i < t.childCount; i++) {
				ExportNode(t.GetChild(i), trNode);
			}
		}
		
		private void WriteTransform(Transform tr, XmlElement elem) {
			// Local values are written because the XML nesting reproduces the parent chain.
			Vector3 lPos = tr.localPosition;
			Quaternion lRot = tr.localRotation;
			
			string XPos = string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}", lPos.x, lPos.y, lPos.z);
			elem.SetAttribute("Position", XPos);
			
			string XORI = string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat, "{0:F6},{1:F6},{2:F6}, {3:F6}", lRot.x, lRot.y, lRot.z, lRot.w);
			elem.SetAttribute("Orientation", XORI);
		}
		
		private void WriteCamera(Camera cam, XmlElement elem) {
			XmlElement cameraNode = doc.CreateElement("Camera");
			elem.AppendChild(cameraNode);
			
			cameraNode.SetAttribute("VFOV", cam.fieldOfView.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("Near", cam.nearClipPlane.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("Far", cam.farClipPlane.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("AspectRatio", cam.aspect.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("Rendering", cam.renderingPath.ToString());
			
			//viewport relative to the window
			cameraNode.SetAttribute("L", cam.rect.xMin.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("T", cam.rect.yMin.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("R", cam.rect.xMax.ToString(CultureInfo.InvariantCulture));
			cameraNode.SetAttribute("B", cam.rect.yMax.ToString(CultureInfo.InvariantCulture));
			
			XdeScreenProjector sproj = cam.GetComponent<XdeScreenProjector>();
			// Projection attributes are written only when the projector has a portal assigned.
			if(sproj != null && sproj.mPortal != null) {
				// The screen is referenced by the portal component's instance ID, the same value
				// WriteScreen writes as the Screen "ID".
				cameraNode.SetAttribute("Screen", sproj.mPortal.GetInstanceID().ToString());
				cameraNode.SetAttribute("ScreenName", sproj.mPortal.name);
				cameraNode.SetAttribute("Projection", sproj.holoMode.ToString());
			}
		}
		
		private void WriteCuller(XdeNetworkCuller culler, XmlElement elem) {
			XmlElement cullerNode = doc.CreateElement("NetworkSwitch");
			elem.AppendChild(cullerNode);
			
			cullerNode.SetAttribute("ProcessID", culler.filter);
			cullerNode.SetAttribute("Mode", culler.rule.ToString());
			
			// Only the target component's short type name is stored, not its object identity.
			if(culler.targetComponent != null) {
				cullerNode.SetAttribute("Target", culler.targetComponent.GetType().Name);
			}
		}
		
		private void WriteOpenGLWindow(XdeZMQOpenGlWindow ow, XmlElement elem) {
			XmlElement winNode = doc.CreateElement("Window");
			elem.AppendChild(winNode);
			
			winNode.SetAttribute("OpenGL", "True");
			
			winNode.SetAttribute("W", ow.width.ToString());
			winNode.SetAttribute("H", ow.height.ToString());
			winNode.SetAttribute("Left", ow.left.ToString());
			winNode.SetAttribute("Top", ow.top.ToString());
			
			// Default is no sync.
			int syncMode = 0;
			if (ow.useSync) { syncMode = 1; }
			// Later flags override earlier ones, so the sync mode written is the highest enabled:
			// useNvswap gives 3, useDoubleBarrier 2, useSync 1, none 0.
			if (ow.useDoubleBarrier) { syncMode = 2; }
			if (ow.useNvswap) { syncMode = 3; }

			winNode.SetAttribute("SyncMode", syncMode.ToString());
			
			foreach(var signal in ow.signals) {
				if (signal != null) {
					XmlElement sigNode = doc.CreateElement("CamTarget");
					winNode.AppendChild(sigNode);
					// The ID is taken from the signal's transform, matching the Node ID written by
					// ExportNode for that object.
					sigNode.SetAttribute("ID", signal.transform.GetInstanceID().ToString());
					sigNode.SetAttribute("Name", signal.name);
					sigNode.SetAttribute("Type", signal.type.ToString());
				}
			}
		}
		
		private void WriteWindow(XdeWindowControl wc, XmlElement elem) {
			XmlElement winNode = doc.CreateElement("Window");
			elem.AppendChild(winNode);
			
			winNode.SetAttribute("OpenGL", "False");
			
			winNode.SetAttribute("W", wc.w.ToString());
			winNode.SetAttribute("H", wc.h.ToString());
			winNode.SetAttribute("Left", wc.left.ToString());
			winNode.SetAttribute("Top", wc.top.ToString());
		}
		
		private void WriteScreen(XdeScreenPortal portal, XmlElement elem) {
			XmlElement screenNode = doc.CreateElement("Screen");
			elem.AppendChild(screenNode);
			
			screenNode.SetAttribute("ID", portal.GetInstanceID().ToString());
			
			screenNode.SetAttribute("W", portal.w.ToString(CultureInfo.InvariantCulture));
			screenNode.SetAttribute("H", portal.h.ToString(CultureInfo.InvariantCulture));
		}
		
		// dtrack
		private void WriteTrackingBody(ArtTransform art, XmlElement elem) {
			XmlElement trackerNode = doc.CreateElement("Tracker");
			elem.AppendChild(trackerNode);
			
			trackerNode.SetAttribute("Type", "ART");
			trackerNode.SetAttribute("ID", art.bodyId.ToString());
			trackerNode.SetAttribute("AbsolutePos", art.absolute.ToString());
			if(art.baseFrame != null) {
				trackerNode.SetAttribute("Origin", art.baseFrame.name);
			}
		}
	}
}
