// Stand-in for the Unity engine: Application. The program's folder is dataPath; product, company and version
// come from the program's assembly; Quit ends the frame loop (see PlayerLoop.cs); OpenURL only logs.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        static readonly AssemblyName s_Program = (Assembly.GetEntryAssembly() ?? typeof(Application).Assembly).GetName();

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.Replace('\\', '/').TrimEnd('/'); } }
        public static string persistentDataPath
        {
            get
            {
                string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", companyName, productName);
                Directory.CreateDirectory(p);
                return p.Replace('\\', '/');
            }
        }
        public static string productName { get { return s_Program.Name; } }
        /// <summary>
        /// A fixed name; Unity returns the company name set in the player settings.
        /// </summary>
        public static string companyName { get { return "DefaultCompany"; } }
        public static string version { get { Version v = s_Program.Version; return v.Major + "." + v.Minor + "." + Math.Max(0, v.Build); } }
        public static bool runInBackground { get; set; } = true;

        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        public static void Quit() { PlayerLoop.RequestQuit(); }
        /// <summary>
        /// This only logs the URL; Unity opens it with the system's default handler, such as the
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static bool AllowQuit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return false;
            return true;
        }
        internal static void RaiseQuitting() { quitting?.Invoke(); }
    }
}
