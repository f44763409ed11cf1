/*
 * Unity component that builds the immersive scene from a .vrx or .xvm path and, on replica
 * clients, turns off the main camera and screen-space canvases.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using XdeNetwork;


namespace XdeStereo {
	/** 
	 * @brief A component to setup the xde environment (from vrx files)
	 * 
	 */
	[AddComponentMenu("XDE/Stereo/Xde Holo Scene")]
	public class XdeZMQHoloScene : MonoBehaviour {
		/**
		 *  @brief hides the main camera for non master client
		 */
		[Tooltip("disable main camera on remote clients")]
		public bool hideMainCamera = true;

		/**
		 *  @brief deactivate all non worldspace canvas on non master client
		 */
		[Tooltip("disable non worldspace canvas on remote clients")]
		public bool hideGui = true;

		/// <summary>
		/// Supplied by Zenject; InitNetwork reads isReplica from it.
		/// </summary>
		[Inject]
	    private ClientConfig m_config;

        public string vrPath; /** vrx/xvm file path */


		/// <summary>
		/// Pre-fills settings from an XdeHoloScene on the same object when the component is reset.
		/// </summary>
		void Reset() {
			CopyFrom (GetComponent<XdeHoloScene> ());
		}


		public void CopyFrom (XdeHoloScene frameLock) {
			if(frameLock != null) {
				vrPath = frameLock.vrPath;
				hideMainCamera = frameLock.hideMainCamera;
				hideGui = frameLock.hideGui;
			}
		}


		/// <summary>
		/// Zenject calls this injection method once fields are injected, so m_config is set when it
		/// runs.
		/// </summary>
		[Inject]
		void InitNetwork() {
			if (m_config.isReplica) {
				if (hideMainCamera) {
					Camera cam = Camera.main;
					if (cam) {
						cam.enabled = false;
					}
				}
				
				if (hideGui) {
					Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();
					foreach (Canvas canvas in canvases) {
						// World-space canvases stay enabled on replicas.
						if (canvas.renderMode != RenderMode.WorldSpace) {
							canvas.enabled = false;
						}
					}
				}
			}
		}


		public void GenerateScene() {
			if (vrPath != null) {
			    // Chooses by substring, not extension; .vrx is tested first, and a path with
			    // neither does nothing.
			    if(vrPath.Contains(".vrx")) {
					GenerateFromVRXFile();
			    } else if (vrPath.Contains(".xvm")) {
					GenerateFromXVMFile();
			    }
			}
		}


		public static void ReadNetwork(string path) {
			if(path != null) {
				if(path.Contains(".vrx")) {
					var parser = new VRXParser();
					parser.vrxPath = path;
					
					HoloDesc root = parser.Read ();
					if(root == null) {
						Debug.LogError("File not found or invalid");
						return;
					}
					var stb = new VRXBuilder(root);
					
					// Network settings are updated only when the vrx declares network entries.
					if(root.network.Count > 0) {
						stb.UpdateNetworkSettings();
					}
				} else if (path.Contains(".xvm")) {
					var importer = new XVMImporter();
					importer.xvmPath = path;
					importer.ReadNetwork();
				}
			}
		}


	    private void GenerateFromVRXFile() {
			Debug.Log ("generating from vrx file");

			var parser = new VRXParser();
			parser.vrxPath = vrPath;

		    HoloDesc root = parser.Read ();
			if(root == null) {
		    	Debug.LogError("File not found or invalid");
			    return;
		    }
			var stb = new VRXBuilder(root);

			// read XDE scene for stereo visu
			stb.CreateImmersiveScene (gameObject);

			if(root.network.Count > 0) {
				stb.UpdateNetworkSettings();
			}
	    }


		private void GenerateFromXVMFile() {
			Debug.Log ("generating from xde vr media file");

			var importer = new XVMImporter();
		    importer.xvmPath = vrPath;

			// Passes false so the network section is not parsed when building the scene.
			importer.ReadScene(transform, false);
		}
	}
}
