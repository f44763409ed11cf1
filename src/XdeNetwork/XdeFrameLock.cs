using System;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace XdeNetwork
{
    // a script that monitors external xde input (for instance from xde_zmq_netmodule) to halt and resume 
    // unity's engine when the simulation slows down or stops (for example because a connection is lost)
    [AddComponentMenu("")]
    [Obsolete("The class XdeFrameLock is now deprecated. If available, use XdeZMQFrameLock instead")]
    public class XdeFrameLock : MonoBehaviour
    {
        /// <summary>
        /// Its only behaviour is this warning; the public fields below are kept so that existing
        /// scenes still deserialise.
        /// </summary>
        private void Awake()
        {
            Debug.Log("The class XdeFrameLock is now deprecated. If available, use XdeZMQFrameLock instead");
        }

        /// <summary>
        /// These fields are not read anywhere in this class.
        /// </summary>
        public Text gui_text;
        public float minimum_framerate = 10f;
        public float sync_timeout = 2f;
        public float reconnection_interval = 5f;
        
    }
}
