/*
 * Holds the ART tracking connection settings as an asset loaded by name from a Resources folder,
 * and falls back to an unsaved instance with default values.
 */
using UnityEngine;

namespace RalmeTor.Core
{
   
    /// <summary>
    /// ART Tracking system settings
    /// </summary>
    [System.Serializable]
	public class XdeArtSettings : ScriptableObject
	{
        public static string fname => "XsmArtSettings";

        /// <summary>
        /// This is the asset's location in the editor; Resources.Load finds it only because it sits
        /// under Assets/Resources with the same name as fname.
        /// </summary>
        public static string path => "Assets/Resources/" + fname + ".asset";
        

        /// <summary>
        /// Get the ART settings, create it at runtime if not found
        /// </summary>
        /// <returns></returns>
        public static XdeArtSettings getARTSettings()
        {
            XdeArtSettings settings = Resources.Load<XdeArtSettings>(fname);
            if (settings != null)
            {
                return settings;
            }

            // The fallback is an in-memory instance carrying the field defaults below and is not
            // written to path, so each call made without the asset creates a new one and logs the
            // warning again.
            settings = CreateInstance<XdeArtSettings>();
            Debug.LogWarning("Please edit the 'XdeARTSettings' file in resources folder", settings);
            return settings;
        }

        [Tooltip("Port of XSM ART Server")]
        public int port = 6669;

        [Tooltip("Port of ART system")]
        public int artPort = 5000;

        public bool verbose = false;

        public bool isYUp = false;

        [Tooltip("if none, will use physical server address")]
        public string hostAddress = "";

        public bool fakeMode = false;

        public int nbFakeBodies = 2;
    }

}
