using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace XdeStereo
{
/// <summary>
/// Single component for an nvidia stereo window and its openGl connection
/// Single component for a window, required to interact with it from unity
/// basically create an openGL window that connects to the Unity app
/// Must set the texture (passes tex to window)
/// @attention one object of this class only
/// </summary>
//Beware of one thing, this script only have one instance in the whole scene
// that's because there is a single OpenGl client. Multiple OpenGl clients are possible
// but actually useless
	[AddComponentMenu("")]  // not in menu anymore since deprecated
    [Obsolete("The class XdeOpenGlWindow is now deprecated. If available, use XdeZMQOpenGlWindow instead")]
	public class XdeOpenGlWindow : MonoBehaviour
	{
        /// <summary>
        /// Inert settings holder; nothing in this class reads these fields.
        /// </summary>
        [UnityEngine.Tooltip("stereo window top position")]
        public int top;
        [UnityEngine.Tooltip("stereo window left position")]
        public int left;
        [UnityEngine.Tooltip("stereo window width")]
        public int width = 1920;
        [UnityEngine.Tooltip("stereo window height")]
		public int height = 1200;
        public string shaderPath = "/XDE/Stereo";
        public bool showDebugConsole = true;

        // camera signals
        public XdeCameraSignal[] signals;

        /// <summary>
        /// The old snake_case names are kept so existing scenes still load these values.
        /// </summary>
        [FormerlySerializedAs("use_sync")]
        public bool useSync;

        [FormerlySerializedAs("use_double_barrier")]
        public bool useDoubleBarrier;

        [FormerlySerializedAs("use_nvswap")]
        public bool useNvswap;

        void Awake()
        {
            Debug.Log("The class XdeOpenGlWindow is now deprecated. If available, use XdeZMQOpenGlWindow instead");
        }
	}
}
