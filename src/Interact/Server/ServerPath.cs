/*
 * Builds the executable path for a server from a serialized relative path. The path is joined
 * under Application.dataPath with a prefix that depends on the platform. For example, FilePath
 * "srv/run.exe" in a Windows player resolves to dataPath/Plugins/srv/run.exe. Any platform other
 * than the Windows player or editor throws IndexOutOfRangeException.
 */
using System.IO;
using UnityEngine;

namespace Interact.Server
{
    [System.Serializable]
    public class ServerPath
    {
        [SerializeField]
        private string m_filePath;

        public string WindowsEditorPrefix { get => "XDE/bin/Plugins"; }
        public string WindowsPlayerPrefix { get => "Plugins"; }

        public string FilePath { get { return m_filePath; } set { m_filePath = value; } }
        public string CurrentRuntimePath
        {
            get 
            {
                switch(Application.platform)
                {
                    case RuntimePlatform.WindowsPlayer:
                        return Path.Combine(Application.dataPath, WindowsPlayerPrefix, FilePath);
                    case RuntimePlatform.WindowsEditor:
                        return Path.Combine(Application.dataPath, WindowsEditorPrefix, FilePath);
                    // Add cases here for any supported platforms
                    default:
                        throw new System.IndexOutOfRangeException(string.Format("Platform {0} is not supported.", Application.platform)); 
                }
            }
        }
    }
}
