/*
 * Holds OpenVR server connection settings as a ScriptableObject, loaded from Resources by fname.
 * When the asset is missing, it falls back to an unsaved instance with default values.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
	[Serializable]
	public class XdeOpenVRSettings : ScriptableObject
	{
		[Tooltip ("if none, will use physical server address")]
		public string hostAddress = "";
		public int port = 6670;
		[Tooltip("OpenVR server period in seconds")]
		public float period = 0.01f;
		public int userId;

		public bool fakeMode;

		public static string fname
		{
			get
			{
				return "XsmOpenVRSettings";
			}
		}

		public static string path
		{
			get
			{
				return "Assets/Resources/" + fname + ".asset";
			}
		}

		public static XdeOpenVRSettings getOpenVRSettings()
		{
			XdeOpenVRSettings settings = Resources.Load<XdeOpenVRSettings>(fname);
			if (settings != null)
			{
				return settings;
			}
			// The fallback uses field defaults such as port 6670 and period 0.01. It is not
			// written to disk, so the warning tells the user to edit the asset.
			settings = ScriptableObject.CreateInstance<XdeOpenVRSettings>();
			Debug.LogWarning("Please edit the 'XdeOpenVRSettings' file in resources folder", settings);
			return settings;
		}
	}

}
