/*
 * Holds Kinect server settings as a ScriptableObject asset, loaded from Resources under a fixed
 * name. When no asset exists, an in-memory default is used instead. Each MonoKinect entry pairs a
 * server device id, an SDK device id and a port. The top-level fields apply to all entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core
{
	[Serializable]
	public class XdeMultiKinectSettings : ScriptableObject
	{
		[Tooltip ("if none, will use physical server address")]
		public string hostAddress = "";
		[Tooltip("Check if you use a Kinect Azure, uncheck if you use a Kinect v2")]
		public bool kinectAzure = true;
		[Tooltip("Kinect server period in seconds")]
		public float period = 0.01f;
		[Tooltip("Smoothing factor for Kinect Azure: 0 = no smoothing, 1 = full smoothing")]
		public float smoothingFactor;
		[Tooltip ("List of all Kinects")]
		public MonoKinect[] kinectsInfo = new MonoKinect[1];
		public bool fakeMode;
		[Serializable]
		public class MonoKinect
		{
			[Tooltip ("ID for server")]
			public int deviceId;
			[Tooltip ("ID for Azure Kinect SDK")]
			public int kinectId;
			[Tooltip("basic port : 6671")]
			public int port = 6671;
		}

		[Tooltip("Processing mode to run the Azure Body Tracking SDK")]
		public XdeKinectSettings.ProcessingMode mode;

		[Tooltip("GPU device id to run the Azure Body Tracking SDK")]
		public int gpuId;

		/// <summary>
		/// This is the resource name without extension. GetKinectSettings passes it to
		/// Resources.Load, and path builds on it.
		/// </summary>
		public static string fname
		{
			get
			{
				return "XsmMultiKinectSettings";
			}
		}

		/// <summary>
		/// Resolves to Assets/Resources/XsmMultiKinectSettings.asset. Being under a Resources
		/// folder is what lets Resources.Load find the asset by fname.
		/// </summary>
		public static string path
		{
			get
			{
				return "Assets/Resources/" + fname + ".asset";
			}
		}

		public static XdeMultiKinectSettings GetKinectSettings()
		{
			XdeMultiKinectSettings settings = Resources.Load<XdeMultiKinectSettings>(fname);
			if (settings != null)
			{
				return settings;
			}
			// With no asset, this returns a fresh instance with field defaults such as period 0.01
			// and one empty Kinect slot. It is not saved, and no warning is logged.
			settings = ScriptableObject.CreateInstance<XdeMultiKinectSettings>();
			return settings;
		}
	}
}
