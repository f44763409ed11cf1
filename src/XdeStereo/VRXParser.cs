/*
 * Reads an XML configuration file into a fresh HoloDesc: Read loads the document, then fills the
 * tracker, nodes, screens, cameras, viewports and cluster nodes from fixed element paths.
 * ParseTracker must run before ParseNodes because ReadTracker compares against the tracker name it
 * stores. Shared helpers read names, parents and displacements. Elements without a Name are
 * dropped, and a later element with the same name replaces an earlier one. Numbers are read with
 * float.Parse or Int32.Parse, which throw on malformed text.
 */
using System;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Device;
using XdeNetwork;

namespace XdeStereo 
{
	using math=UnityEngine.Mathf;
	using vec2=UnityEngine.Vector2;
	using vec3=UnityEngine.Vector3;

	/// <summary>
	/// VRX parser.
	/// </summary>
	/// <description>
	/// This parser reads directly a MiddleVR configuration file and fill a HoloDesc structure.
	/// </description>
	public class VRXParser 
	{
		public bool addArt = true;

		public string vrxPath;
		
		private HoloDesc holo;
		
		public HoloDesc Read()
		{
			// A new HoloDesc per call, so earlier results are not touched; a missing file gives
			// null with a warning instead of an empty description.
			holo = new HoloDesc();
			if (System.IO.File.Exists(vrxPath))
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.Load(vrxPath);

				ParseTracker(doc);
				ParseNodes(doc);
				ParseScreens(doc);
				ParseCameras(doc);
				ParseViewports(doc);
				ParseNetwork(doc);
				return holo;
			}
			else
			{
				Debug.LogWarning("vrx file not found");
				return null;
			}
		}

		/// <summary>
		/// Returns the name of a node composed with its type and id. i.e. "GlobalFrustum_4"
		/// </summary>
		/// <returns>The name.</returns>
		/// <param name="node">The xml node.</param>
		private string ReadName(System.Xml.XmlNode node)
		{
			System.Xml.XmlAttribute xmlname = node.Attributes["Name"];
			// A missing Name yields the empty string, which the Parse methods use to skip the
			// element.
			if (xmlname != null )
				return xmlname.Value;
			return "";
		}

		/// <summary>
		/// Reads a link to a parent in the local tree. If no link, root is used.
		/// </summary>
		/// <returns>The parent.</returns>
		/// <param name="node">The xml node.</param>
		private string ReadParent(System.Xml.XmlNode node)
		{
			System.Xml.XmlAttribute parent = node.Attributes["Parent"];
			if (parent != null)
			{
				string pname = parent.Value;
				// "None" and a missing attribute both mean no parent and become the empty string,
				// which the builder treats as the root.
				if (pname != "None")
				{
					return pname;
				}
			}
			return "";
		}

		/// <summary>
		/// Reads a Displacement.
		/// </summary>
		/// <returns>The displacement.</returns>
		/// <param name="node">The xml node.</param>
		private Displacement ReadDisplacement(System.Xml.XmlNode node)
		{
			// Starts from the identity, so absent or wrongly sized attributes leave position or
			// rotation unchanged.
			Displacement disp = Displacement.identity;
			System.Xml.XmlAttribute posatt = node.Attributes["PositionLocal"];
			if (posatt != null)
			{
				string[] svals = posatt.Value.Split(',');
				if (svals.Length == 3)
				{
					// The second and third values are swapped, so "1,2,3" becomes (1, 3, 2); the
					// invariant culture makes '.' the decimal separator whatever the system
					// locale.
					disp.position= new vec3(
						float.Parse(svals[0], System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(svals[2], System.Globalization.CultureInfo.InvariantCulture),
						float.Parse(svals[1], System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			posatt = node.Attributes["OrientationLocal"];
			if (posatt != null)
			{
				string[] svals = posatt.Value.Split(',');
				if (svals.Length == 4)
				{
					// The quaternion gets the same swap of its second and third components and its
					// fourth is negated, matching the axis swap applied to positions.
					disp.rotation = new Quaternion(
						float.Parse(svals[0], System.Globalization.CultureInfo.InvariantCulture), 
						float.Parse(svals[2], System.Globalization.CultureInfo.InvariantCulture),
						float.Parse(svals[1], System.Globalization.CultureInfo.InvariantCulture),
						-float.Parse(svals[3], System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			return disp;
		}

		private int ReadTracker(System.Xml.XmlNode node)
		{
			System.Xml.XmlAttribute trackeratt = node.Attributes["Tracker"];
			if (trackeratt != null)
			{
				string trackname = trackeratt.Value;
				// Empty or "0" means no tracker, as does a value without a dot or whose part
				// before the dot differs from the parsed tracker name.
				if (trackname.Length == 0 || trackname == "0")
				{
					return -1;
				}
				int ipoint = trackname.IndexOf(".");
				if (ipoint == -1)
				{
					return -1;
				}
				if (trackname.Substring(0, ipoint) == holo.tracker.name)
				{
					// After the dot the first seven characters are skipped and the rest must parse
					// as an integer: with tracker name "D", "D.abcdefg12" gives 12, while an
					// unparsable rest gives -1.
					string sbodyid = trackname.Substring(ipoint + 1, trackname.Length - ipoint - 1);
					int bodyId = 0;
					if (Int32.TryParse(sbodyid.Substring(7, sbodyid.Length - 7), out bodyId))
					{
						return bodyId;
					}
				}
			}
			return -1;
		}

		private void ParseTracker(System.Xml.XmlDocument doc)
		{
			System.Xml.XmlNodeList dnodes = doc.DocumentElement.SelectNodes("/MiddleVR/DeviceManager/Driver");
			// Every driver with a Tracker child overwrites the tracker settings, so the last such
			// driver wins; only its first Tracker element is read.
			for (int id = 0; id < dnodes.Count; ++id)
			{
				System.Xml.XmlNodeList tnodes = dnodes[id].SelectNodes("Tracker");
				if (tnodes.Count > 0)
				{
					System.Xml.XmlNode tnode = tnodes[0];
					System.Xml.XmlAttribute attr = tnode.Attributes["Name"];
					if (attr != null)
					{
						holo.tracker.name = attr.Value;
					}
					attr = tnode.Attributes["Up"];
					// Reset for each tracker read and set only when Up is exactly "Y".
					holo.tracker.Yup = false;
					if (attr != null && attr.Value == "Y") 
					{
						holo.tracker.Yup = true;
					}
					attr = tnode.Attributes["NeutralPosition"];
					if (attr != null) 
					{
						string[] svals = attr.Value.Split(',');
						if (svals.Length == 3)
						{
							// The neutral position gets the same second/third swap as
							// ReadDisplacement.
							holo.tracker.neutral_pos = new vec3(
								float.Parse(svals[0], System.Globalization.CultureInfo.InvariantCulture), 
								float.Parse(svals[2], System.Globalization.CultureInfo.InvariantCulture),
								float.Parse(svals[1], System.Globalization.CultureInfo.InvariantCulture));
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses the nodes.
		/// </summary>
		/// <param name="doc">VRX document.</param>
		private void ParseNodes(System.Xml.XmlDocument doc)
		{
			System.Xml.XmlNodeList xmlnodes = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/Node3D");
			for (int i = 0; i < xmlnodes.Count; ++i)
			{
				NodeDesc nd = new NodeDesc();
				System.Xml.XmlNode xmlnode = xmlnodes[i];
				nd.name =ReadName(xmlnode);
				nd.parent = ReadParent(xmlnode);
				nd.position = ReadDisplacement(xmlnode);
				nd.trackerId = ReadTracker(xmlnode);
				if (nd.name != "")
				{
					holo.nodes[nd.name] = nd;
				}
			}
		}
		
		/// <summary>
		/// Parses the screens.
		/// </summary>
		/// <param name="doc">VRX document.</param>
		private void ParseScreens(System.Xml.XmlDocument doc)
		{
			System.Xml.XmlNodeList xmlscreens = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/Screen");
			for (int i = 0; i < xmlscreens.Count; ++i)
			{
				ScreenDesc sd = new ScreenDesc();
				System.Xml.XmlNode xmlscreen = xmlscreens[i];
				sd.name =ReadName(xmlscreen);
				sd.parent = ReadParent(xmlscreen);
				sd.position = ReadDisplacement(xmlscreen);
				
				// Width and Height stay 0 when absent.
				var wstr = xmlscreen.Attributes["Width"];
				if (wstr != null)
				{
					sd.width = float.Parse(wstr.Value, System.Globalization.CultureInfo.InvariantCulture);
				}
				
				wstr = xmlscreen.Attributes["Height"];
				if (wstr != null)
				{
					sd.height = float.Parse(wstr.Value, System.Globalization.CultureInfo.InvariantCulture);
				}
				
				if (sd.name != "")
				{
					holo.screens[sd.name] = sd;
				}
			}
		}
		
		/// <summary>
		/// Parses the cameras.
		/// </summary>
		/// <param name="doc">VRX document.</param>
		private void ParseCameras(System.Xml.XmlDocument doc)
		{
			System.Xml.XmlNodeList xmlcameras = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/CameraStereo");
			for (int i = 0; i < xmlcameras.Count; ++i)
			{
				ExamineCamera(xmlcameras[i], false);
			}

			// Mono cameras are read after stereo ones, so a mono camera sharing a stereo camera's
			// name replaces it in the dictionary.
			xmlcameras = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/CameraMono");
			for (int i = 0; i < xmlcameras.Count; ++i)
			{
				ExamineCamera(xmlcameras[i], true);
			}
		}

		private void ExamineCamera(System.Xml.XmlNode node, bool mono)
		{
			StereoCamDesc cd = new StereoCamDesc();
			cd.name =ReadName(node);
			cd.parent = ReadParent(node);
			cd.position = ReadDisplacement(node);
			cd.mono = mono;
			
			var fovstr = node.Attributes["VerticalFOV"];
			if (fovstr != null)
			{
				cd.fovY = float.Parse(fovstr.Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			var arstr = node.Attributes["AspectRatio"];
			if (arstr != null)
			{
				cd.aspectRatio = float.Parse(arstr.Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			var nstr = node.Attributes["Near"];
			if (nstr != null)
			{
				cd.near = float.Parse(nstr.Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			var fstr = node.Attributes["Far"];
			if (fstr != null)
			{
				cd.far = float.Parse(fstr.Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			
			// Eye distance is read only for stereo cameras and stays 0 for mono ones.
			if (!mono)
			{
				var iodstr = node.Attributes["InterEyeDistance"];
				if (iodstr != null)
				{
					cd.iod = float.Parse(iodstr.Value, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			
			var screenstr = node.Attributes["Screen"];
			if (screenstr != null)
			{
				cd.screen = screenstr.Value;
			}
			
			if (cd.name != "")
			{
				holo.stereoCams[cd.name] = cd;
			}
		}
		
		/// <summary>
		/// Parses the viewports.
		/// </summary>
		/// <param name="doc">VRX document.</param>
		private void ParseViewports(System.Xml.XmlDocument doc)
		{
			System.Xml.XmlNodeList xmlvps = doc.DocumentElement.SelectNodes("/MiddleVR/DisplayManager/Viewport");
			for (int i = 0; i < xmlvps.Count; ++i)
			{
				ViewportDesc vd = new ViewportDesc();
				System.Xml.XmlNode xmlvp = xmlvps[i];
				vd.name =ReadName(xmlvp);
				
				var camera = xmlvp.Attributes["Camera"];
				if (camera != null)
				{
					vd.camera = camera.Value;
				}
				
				var width = xmlvp.Attributes["Width"];
				if (width != null)
				{
					// Viewport sizes and offsets are integers and stay 0 when absent.
					vd.width = Int32.Parse(width.Value);
				}
				
				var height = xmlvp.Attributes["Height"];
				if (height != null)
				{
					vd.height = Int32.Parse(height.Value);
				}
				
				var top = xmlvp.Attributes["Top"];
				if (top != null)
				{
					vd.top = Int32.Parse(top.Value);
				}
				
				var left = xmlvp.Attributes["Left"];
				if (left != null)
				{
					vd.left = Int32.Parse(left.Value);
				}
				var stereo = xmlvp.Attributes["Stereo"];
				// Stereo="0" gives mode -1; any other Stereo value takes StereoMode, and without
				// either attribute the mode stays 0.
				if (stereo != null)
				{
					if (stereo.Value == "0")
					{
						vd.stereomode = -1;
					}
					else
					{
						var stereomode = xmlvp.Attributes["StereoMode"];
						if (stereomode != null)
						{
							vd.stereomode = Int32.Parse(stereomode.Value);
						}
					}
				}
				if (vd.name != "")
				{
					holo.viewports[vd.name] = vd;
				}
			}
		}

		/// <summary>
		/// Parse the cluster information.
		/// </summary>
		/// <param name="doc">VRX document.</param>
		private void ParseNetwork(System.Xml.XmlDocument doc)
		{
			// Create server node
			{
				System.Xml.XmlNodeList xmlnodes = doc.DocumentElement.SelectNodes("/MiddleVR/ClusterManager/ClusterServer");
				for (int i = 0; i < xmlnodes.Count; ++i)
				{
					NetworkNodeDesc nnd = new NetworkNodeDesc();
					System.Xml.XmlNode vrxnode = xmlnodes[i];

					// The server id defaults to "primary"; ClusterID "master" maps to "primary"
					// and "slave" to "replica", and the role copies the resulting id.
					nnd.id = "primary";
					var idatt = vrxnode.Attributes["ClusterID"];
					if (idatt != null)
					{
						nnd.id = idatt.Value;
						if(nnd.id == "master")
						{
							nnd.id = "primary";
						}
						else if(nnd.id == "slave")
						{
							nnd.id = "replica";
						}
					}
					nnd.role = nnd.id;
					var addrat = vrxnode.Attributes["Address"];
					if (addrat != null)
					{
						nnd.address = addrat.Value;
					}
					var vpat = vrxnode.Attributes["Viewports"];
					if (vpat != null)
					{
						// Split on commas without trimming, so each entry must match a viewport
						// name exactly.
						nnd.viewports = vpat.Value.Split(',');
					}
					nnd.server = true;
					// Nodes are keyed by id and clients are read after servers, so a later node
					// with the same id replaces the earlier one.
					holo.network[nnd.id] = nnd;
				}			
			}
			{
				System.Xml.XmlNodeList xmlnodes = doc.DocumentElement.SelectNodes("/MiddleVR/ClusterManager/ClusterClient");
				for (int i = 0; i < xmlnodes.Count; ++i)
				{
					NetworkNodeDesc nnd = new NetworkNodeDesc();
					System.Xml.XmlNode vrxnode = xmlnodes[i];

					// Client id and role are both the raw ClusterID, with no renaming.
					var idatt = vrxnode.Attributes["ClusterID"];
					if (idatt != null)
					{
						nnd.id = idatt.Value;
					}
					idatt = vrxnode.Attributes["ClusterID"];
					if(idatt != null)
					{
						nnd.role = idatt.Value;
					}
					var addrat = vrxnode.Attributes["Address"];
					if (addrat != null)
					{
						nnd.address = addrat.Value;
					}
					var vpat = vrxnode.Attributes["Viewports"];
					if (vpat != null)
					{
						nnd.viewports = vpat.Value.Split(',');
					}
					nnd.server = false;
					holo.network[nnd.id] = nnd;
				}			
			}
		}
	}
}
