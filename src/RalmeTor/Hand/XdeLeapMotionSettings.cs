using UnityEngine;

namespace RalmeTor.Hand
{
	/// <summary>
	/// Settings of the Leap Motion connection, stored as an asset in the Resources folder.
	/// </summary>
	[System.Serializable]
	public class XdeLeapMotionSettings : ScriptableObject
	{
		/// <summary>
		/// Leap connection settings; these defaults apply when no asset exists in Resources.
		/// </summary>
		public int deviceId;
		public bool leapFakeMode;
		public bool verbose;
		public int port = 6666;
		public bool leapUseHMD = true;
		public bool leapRunInBackground = true;

		[TooltipAttribute("if none, will use physical server address")]
		public string hostAddress = "";

		/// <summary>
		/// Name of the settings asset.
		/// </summary>
		public static string fname { get { return "XsmLeapMotionSettings"; } }

		/// <summary>
		/// Path of the settings asset.
		/// </summary>
		public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

		/// <summary>
		/// Loads the settings asset, or creates default settings if none exists.
		/// </summary>
		public static XdeLeapMotionSettings getLeapMotionSettings()
		{
			// Resources.Load takes the name without folder or extension, so fname must match the
			// asset file name in path.
			XdeLeapMotionSettings settings = Resources.Load<XdeLeapMotionSettings>(fname);
			if (settings != null)
				return settings;

			// The fallback instance is in memory only and is not saved to path, so a new default
			// is created on each call without an asset.
			settings = ScriptableObject.CreateInstance<XdeLeapMotionSettings>();
			return settings;
		}
	}
}
