/*
 * Holds OptiTrack server and NatNet address settings as a ScriptableObject, loaded from Resources
 * by fname. When no asset exists, getOptitrackSettings returns a default in-memory instance.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
	[Serializable]
	public class XdeOptitrackSettings : ScriptableObject
	{
		[Tooltip ("if none, will use physical server address")]
		public string hostAddress = "";
		public int port = 6672;

		[Tooltip ("if none, will use 127.0.0.1")]
		public string natnetServer = "";
		[Tooltip ("if none, will use 127.0.0.1")]
		public string natnetClient = "";
		public int fakeBodiesNum = 2;

		public bool fakeMode;

		public static string fname
		{
			get
			{
				return "XsmOptitrackSettings";
			}
		}

		public static string path
		{
			get
			{
				// Resolves to Assets/Resources/XsmOptitrackSettings.asset, which matches the name
				// that Resources.Load looks up.
				return "Assets/Resources/" + fname + ".asset";
			}
		}

		public static XdeOptitrackSettings getOptitrackSettings()
		{
			XdeOptitrackSettings settings = Resources.Load<XdeOptitrackSettings>(fname);
			if (settings != null)
			{
				return settings;
			}
			// A missing asset yields an unsaved instance with defaults such as port 6672, two fake
			// bodies and empty addresses. The warning passes that instance as its context object.
			settings = ScriptableObject.CreateInstance<XdeOptitrackSettings>();
			Debug.LogWarning("Please edit the 'XdeOptitrackSettings' file in resources folder", settings);
			return settings;
		}
	}
}
