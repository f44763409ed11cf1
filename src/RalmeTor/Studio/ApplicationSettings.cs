using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The Studio's application settings: whether an environment is loaded at start, and which, and
    /// the history export's template.
    /// SettingsImported tells the managers that read them when settings are imported.
    /// </summary>
    public class ApplicationSettings : MonoBehaviour
    {
        [System.Serializable]
        public class Settings
        {
            public bool envLoadAtStart = true;
            public int envStartId = 0;
        }

        public static Settings settings = new Settings();

        /// <summary>The history export's template until one is browsed; none by default.</summary>
        public static string HistoryTemplateFile = "";

        public delegate void SettingsImportedHandler();
        public event SettingsImportedHandler SettingsImported;
    }
}
