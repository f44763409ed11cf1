/*
 * This is a settings asset holding the server port, update rate, radio channel and an optional
 * host address. It is loaded from a Resources folder by name. If no asset exists, a fresh
 * in-memory instance with the field defaults below is returned and a warning is logged.
 */
using UnityEngine;
using System;

namespace RalmeTor.Core
{
    [Serializable]
    public class XdeTelvinixSettings : ScriptableObject
    {
        public static string fname { get { return "XsmTelvinixSettings"; } }
        /// <summary>
        /// This is the full project path of the asset. Loading uses fname instead, because
        /// Resources.Load takes a name relative to a Resources folder, without extension.
        /// </summary>
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        public int port = 6667;
        public int updateRate = 75;
        public int radioChannel = 19;
        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";

        public static XdeTelvinixSettings getTelvinixSettings()
        {
            var res = Resources.Load<XdeTelvinixSettings>(fname);
            if (res != null)
                return res;
            else
            {
                // This instance is not saved as an asset. Each call that misses the load gets a
                // new copy with default values.
                res = ScriptableObject.CreateInstance<XdeTelvinixSettings>();
                Debug.LogWarning("Please edit the 'XdeTelvinixSettings' file in resources folder", res);
                return res;
            }
        }
    }
}
