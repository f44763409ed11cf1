using System;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using UnityEngine.Serialization;
using XdeStereo;

namespace XdeStereo
{
/// <summary>
/// Attach to each main camera wanting to be controlled by the server
/// 
/// Ugly code here: the hide canvas option has been added on bad practice: 
/// attach to a gui gameobject instead!
/// </summary>
	[AddComponentMenu("")]  // not in menu anymore since deprecated
    [Obsolete("The class XdeHoloScene is now deprecated. If available, use XdeZMQHoloScene instead")]
	public class XdeHoloScene : MonoBehaviour
{	
        /// <summary>
        /// Kept only for serialized data; the class has no behaviour beyond logging its
        /// deprecation.
        /// </summary>
        public string vrPath;

        

        void Awake()
        {
            Debug.Log("The class XdeHoloScene is now deprecated. If available, use XdeZMQHoloScene instead");
        }

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old snake_case field names.
        /// </summary>
        [FormerlySerializedAs("hide_main_camera")]
		[UnityEngine.Tooltip("disable main camera on remote clients")]
        public bool hideMainCamera = true;
        [FormerlySerializedAs("hide_gui")]
        [UnityEngine.Tooltip("disable non worldspace canvas on remote clients")]
        public bool hideGui = true;
    }
}
