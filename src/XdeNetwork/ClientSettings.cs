using UnityEngine;

namespace XdeNetwork {

    /// <summary>
    /// Settings asset for ClientConfig.
    /// This class is saveable to the Assets folder,
    /// so Unity creates an instance of the class when the project probes the file.
    /// </summary>
    [System.Serializable]
    public class ClientSettings : ScriptableObject {

        /// <summary>
        /// Declare the settings file for ClientConfig
        /// </summary>
        public ClientDescription desc;

        /// <summary>
        /// For internal use
        /// </summary>
        public bool show_advanced = false;


        /// <summary>
        /// This name is both the Resources.Load key and the asset file name, so the asset must sit
        /// at path to be found.
        /// </summary>
        public static string fname { get { return "XsmClientSettings"; } }

        public static string path { get { return "Assets/Resources/" + fname + ".asset"; } }

        public static string menu_name { get { return  "XSM-dev/"; } }

        /// <summary>
        /// Loads the settings file
        /// </summary>
        public static ClientSettings getClientSettings() {

            ClientSettings settings = Resources.Load<ClientSettings>(fname);
            
            if (settings != null) {
                return settings;
            }

            // When no asset exists a blank in-memory instance is returned; it is not saved to
            // disk.
            settings = CreateInstance<ClientSettings>();
            
            Debug.LogWarning ("Please edit the '" + fname + "' file in resources folder", settings);

            return settings;
        }
    }
}
