using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace XdeStereo
{
/// <summary>
/// Plug in to XDE plugin QuadDisplay to copy openGl RTT camera images to textures
/// Attach it to a camera directed at another webview, and call method
/// method SetWindowId on all the NativeTexture components managed, once
/// </summary>
	[AddComponentMenu("XDE/Stereo/Camera Signal")]
	public class XdeCameraSignal : MonoBehaviour
	{
		public RenderTexture myRTT;
		private Texture2D intertex;

		/// <summary>
		/// -1 means no plugin window has been assigned yet; PassRTTToPlugin refuses to run until
		/// SetWindowId is called.
		/// </summary>
		int windowId = -1;
		
		int windowEvent = -1;
		public int type;


		[DllImport("XdeQuadDisplay", EntryPoint="SetTextureFromUnity")]
		static extern void SetTextureFromUnity(int win, System.IntPtr texture, int type);

		[DllImport("XdeQuadDisplay", EntryPoint = "SetRenderTextureFromUnity")]
		static extern void SetRenderTextureFromUnity(int win, System.IntPtr texture, int type);

		[DllImport("XdeQuadDisplay", EntryPoint = "GetRenderEventFunc")]
		static extern System.IntPtr GetRenderEventFunc();


		IntPtr renderEventFunc;
		// Use this for initialization
		void Start()
		{
			// The native render callback is fetched once here, so Update must not run before
			// Start.
			renderEventFunc = GetRenderEventFunc();
		}

		/// <summary>
		/// same windowId as the one set in the TestWindow.cpp file, linked to XdeQuadDisplay plugin
		/// </summary>
		/// <param name="win"></param>
		public void SetWindowId(int win)
		{
			windowId = win;
		}

		public void PassRTTToPlugin(int w, int h)
		{
			if (windowId == -1)
			{
				UnityEngine.Debug.LogError("invalid render window");
				return;
			}
			if (!myRTT)
			{
				myRTT = new RenderTexture(w, h, 16, RenderTextureFormat.ARGB32,
							RenderTextureReadWrite.sRGB);
				myRTT.Create();
				GetComponent<Camera>().targetTexture = myRTT;
			}
			if (!myRTT.IsCreated())
			{
				myRTT.Create();
			}

			// A new Texture2D is created on every call, and its native pointer is handed to the
			// plugin alongside the render texture.
			intertex = new Texture2D(myRTT.width, myRTT.height, TextureFormat.ARGB32,
									false);
			intertex.filterMode = FilterMode.Point;
			intertex.Apply();

			SetTextureFromUnity(windowId, intertex.GetNativeTexturePtr(), type);

			SetRenderTextureFromUnity(windowId, myRTT.GetNativeTexturePtr(), type);

			// The event id encodes the window and the type for the plugin. For example, window 0
			// with type 1 gives 3; the pair is distinct only while type is 0 or 1.
			windowEvent = (windowId + 1) * 2 + type;		
			
		}


		public void Update()
		{
			// Until PassRTTToPlugin runs, windowEvent is -1, and that value is what gets sent to
			// the plugin.
			GL.IssuePluginEvent(renderEventFunc, windowEvent);
		}
	}
}
