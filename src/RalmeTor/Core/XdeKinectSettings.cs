/*
 * Holds the Kinect connection and body-tracking options as a Unity asset. GetKinectSettings loads
 * the asset named by fname from a Resources folder, and falls back to a fresh in-memory instance
 * with the field defaults when none exists.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Use editor to save this settings
    /// </summary>
    [Serializable]
    public class XdeKinectSettings : ScriptableObject
    {
        /// <summary>
        /// Unity stores enum fields as their integer value, so reordering or inserting members
        /// changes what a saved mode means; CPU through DIRECTML are numbered 1 to 4.
        /// </summary>
        public enum ProcessingMode
        {
            GPU = 0,
            CPU,
            CUDA,
            TENSORRT,
            DIRECTML,
        }

        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";
        [Tooltip("ID for server")]
        public float deviceId = 0;  // ID for server
        public int port = 6671;
        [Tooltip("Check if you use a Kinect Azure, uncheck if you use a Kinect v2")]
        public bool kinectAzure = true;  // Check if you use a Kinect Azure, uncheck if you use a Kinect v2
        [Tooltip("Smoothing factor for Kinect Azure: 0 = no smoothing, 1 = full smoothing")]
        public float smoothingFactor;
        [Tooltip("Kinect server period in seconds")]
        public float period = 0.01f;
        public bool fakeMode = false;
        [Tooltip("ID for Azure Kinect SDK")]
        public float kinectId = 0;  // ID for Azure Kinect SDK
        [Tooltip("Processing mode to run the Azure Body Tracking SDK")]
        public ProcessingMode mode = ProcessingMode.GPU;
        [Tooltip("GPU device id to run the Azure Body Tracking SDK")]
        public int gpuId = 0;

        public static string fname { get { return "XsmKinectSettings"; } }
        /// <summary>
        /// Resolves to "Assets/Resources/XsmKinectSettings.asset", the location the Resources.Load
        /// lookup on fname expects.
        /// </summary>
        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        public static XdeKinectSettings GetKinectSettings()
        {
            var settings = Resources.Load<XdeKinectSettings>(fname);
            if (settings != null)
            {
                return settings;
            }
            // This instance is not saved as an asset, so each call without an asset returns a
            // separate object with defaults such as port 6671 and period 0.01.
            settings = ScriptableObject.CreateInstance<XdeKinectSettings>();
            return settings;
        }
    }
}
