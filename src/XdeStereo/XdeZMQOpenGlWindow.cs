using System;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine;
using Zenject;

using XdeNetwork;


namespace XdeStereo {
	/**
	 *  @brief display a unique XDE quad in a frontend window
	 * 
	 *  This works by :
	 *  1. render the XDE objects in a texture (see quad)
	 *  2. inject the texture in the front window
	 * 
	 */
	[AddComponentMenu("XDE/Stereo/OpenGl Window")]
	public class XdeZMQOpenGlWindow : MonoBehaviour {
		/**
		 * @brief window dimensions
		 */
		[Tooltip("stereo window width")]
		public int width = 1920;

		[Tooltip("stereo window height")]
		public int height = 1200;
		[Tooltip("stereo window top position")]
		public int top;
		[Tooltip("stereo window left position")]
		public int left;

		/**
		 * @brief signal the XDE camera to draw in the window's texture
		 */
		public XdeCameraSignal[] signals;
		public string shaderPath = "/XDE/Stereo";

		public bool useSync;
		public bool useDoubleBarrier;
		public bool useNvswap;


        public bool showDebugConsole = true;

        public ColorMode colorMode;

		[Tooltip("Only used in gamma mode")]
		public float gamma = 2.2f;

		// assigned in Start
        private int windowID = -1;

		// if connected properly to plugin
        private bool started = false;

	    [Inject]
		private ClientConfig m_config;


		/**
		 *  @brief Get the number of graphic window by calling function dynamically on plugin
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="GetNbFrames")]
		static extern int GetNbFrames();


		/**
		 *  @brief Destroy all windows and cleanup switchglwin memory
		 * 
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="Terminate")]
		static extern void Terminate();


		/**
		 *  @brief Create debug console
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="InitDebug")]
		static extern void InitDebug();


		/**
		 * @brief set shader path before calling Switch()
		 * 
		 * shader file name is hard coded, but path can vary
		 * 
		 * @param win window id
		 * @param path folder path, relative to exe directory
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="SetShaderPath")]
        static extern void SetShaderPath(int win, string path);


        /** Define a frame's size before starting switchglwin
         */
		[DllImport("XdeQuadDisplay", EntryPoint="SetWindowSize")]
        static extern void SetWindowSize(int win, int w, int h);


		/** Give the renderer a gamma value to use, plugin then pass it as\n
		 *  Uniform to the renderer.
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="SetRenderGamma")]
		static extern void SetGamma(int win, float g);


        /** move window to the desired position
         */
		[DllImport("XdeQuadDisplay", EntryPoint="SetWindowPosition")]
		static extern void SetWindowPosition(int win, int l, int t);


        /** Focus the window
         */
		[DllImport("XdeQuadDisplay", EntryPoint="SetWindowFocus")]
		static extern void SetWindowFocus(int win, bool focus);


		/**
		 * @brief Start the windows, create opengl contexts
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="RegisterWindow")]
		static extern int RegisterWindow();


		/**
		 * @brief set swap sync mode
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="SetSyncOptions")]
		static extern void SetSyncOptions(bool double_buffer, bool nv_swap);
		
		
		/**
		 * @brief  XdeFrameLock must be called manualy by client to used sync
		 */
		[DllImport("XdeQuadDisplay", EntryPoint="InitSYNC")]
		static extern void InitSYNC(string server, string replica);


		/// <summary>
		/// Gets the renderer at event function pointer.
		/// 获取渲染事件函数指针
		/// </summary>
		/// <returns>The renderer at event function pointer.</returns>
		[DllImport("XdeQuadDisplay", EntryPoint="GetRenderEventFunc")]
		static extern System.IntPtr GetRenderEventFunc();


		void Reset() {
			CopyFrom (GetComponent<XdeOpenGlWindow> ());
		}


		/// <summary>
		/// Copies settings from an XdeOpenGlWindow.
		/// 从XdeOpenGlWindow组件拷贝设置 (自动调用)
		/// </summary>
		/// <param name="ogl">OGL.</param>
		public void CopyFrom (XdeOpenGlWindow ogl) {
			if(ogl != null) {
				width = ogl.width;
				height = ogl.height;
			    top = ogl.top;
			    left = ogl.left;
			    signals = ogl.signals;
                shaderPath = ogl.shaderPath;
			    useSync = ogl.useSync;
			    useDoubleBarrier = ogl.useDoubleBarrier;
			    useNvswap = ogl.useNvswap;
			    showDebugConsole = ogl.showDebugConsole;
            }
		}


		/// <summary>
		/// Registers this window to the frame lock on replicas.
		/// </summary>
		public void GetFrameSync() {
			if (m_config.isReplica) {
				// This throws if no XdeZMQFrameLock exists in the scene when a replica uses sync.
				GameObject.FindObjectOfType<XdeZMQFrameLock>().RegisterGlWindow(this);
			}
		}


		/// <summary>
		/// On the sync established.
		/// 帧同步回调
		/// </summary>
		/// <param name="server_address">Server address.</param>
		public void OnSyncEstablished(string server_address) {
			InitSYNC(server_address, m_config.desc.id);
		}


        void Awake() {
            // Quit is also unsubscribed in OnDestroy so a destroyed window is not called at exit.
            Application.quitting += Quit;
        }


        /**
         * @brief Create the output window
         * 
         * + register the window in the plugin
         * + set its shader path, size, position and gamma
         * + pass the signals' render textures to the plugin
         */
        void Start() {
            //-----------------------------Register an orientation window frame--------------------------

            if (showDebugConsole) {
                InitDebug();
			}

            // The frame lock registration happens before the native window is created, and
            // InitSYNC is called later by its callback.
            if (useSync) { // planned use of frame lock
                GetFrameSync();
            }

			windowID = RegisterWindow ();
			// Sync options are sent even when useSync is false.
			SetSyncOptions(useDoubleBarrier, useNvswap);

            // win need a shader path
			if(shaderPath.Length == 0) {
				Debug.LogError("invalid shader path");
				// Returning here leaves started false, so no shutdown event is ever issued for
				// this window.
				return;
			}

            // Separators are trimmed at both ends and one is added back, so "/XDE/Stereo" becomes
            // "XDE/Stereo/" and is combined with the data folder.
            string cleaned_path = shaderPath.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var dir = cleaned_path + Path.DirectorySeparatorChar;
            if (Path.IsPathRooted(dir)) {
			    SetShaderPath (windowID, dir);
			} else {
				SetShaderPath (windowID, Path.Combine (Application.dataPath, dir));
			}

            // and a resolution
			SetWindowSize (windowID, width, height);
			SetWindowPosition (windowID, left, top);
			// Linear mode always sends 1.0, so the gamma field only matters in Gamma mode.
			var renderGamma = colorMode == ColorMode.Linear ? 1.0f : gamma;
			SetGamma (windowID, renderGamma);
			SetWindowFocus (windowID, showDebugConsole);

            // then send pointer to texture to plugin
			for(int i = 0; i < signals.Length; ++i) {
				// Each signal must know the window ID before its render texture is passed to the
				// plugin.
				signals[i].SetWindowId(windowID);
                signals[i].PassRTTToPlugin(width, height);
			}

            // started is set only after all setup succeeds, and it gates the shutdown render
            // event.
            started = true;
		}


        private void Quit() {
            if(started) {
                // Event 0 is issued on the render thread through the plugin callback, both at
                // application quit and on destroy.
                GL.IssuePluginEvent(GetRenderEventFunc(), 0);
            }
        }


		// Cleanup windows and call plugin destructor
		void OnDestroy () {
            if(started) {
				GL.IssuePluginEvent(GetRenderEventFunc(), 0);
			}
            Application.quitting -= Quit;
		}


        /// <summary>
        /// Which kind of color scale the device uses.
        /// 颜色刻度模式
        /// </summary>
        public enum ColorMode {
            Linear,
            Gamma
        }
	}
}
