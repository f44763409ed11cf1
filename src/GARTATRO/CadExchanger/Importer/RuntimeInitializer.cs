/*
 * Outside the Windows editor, prepends two plugin folders under the application's data path to the
 * current process's PATH, so native libraries placed there can be found when loaded later.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;

namespace GARTATRO.CadExchanger.Importer
{
    /// <summary>
    /// Platform dependent initializer
    /// </summary>
    public class RuntimeInitializer : IInitializationStrategy
    {
        public void Initialize()
        {
            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return;
            }
            var folders = new List<string>();
            folders.Add($"/Plugins");
            folders.Add($"/Plugins/x86_64/CadEx");

            StringBuilder str = new StringBuilder();
            foreach (var f in folders)
            {
                str.Append(Application.dataPath);
                str.Append(f);
                str.Append(';');
            }

            // With dataPath "/app/Data" this is
            // "/app/Data/Plugins;/app/Data/Plugins/x86_64/CadEx;". It is checked as one substring,
            // so calling again after a successful prepend leaves PATH unchanged.
            string toAdd = str.ToString();
            string curEnv = Environment.ExpandEnvironmentVariables(@"%PATH%");
            if (!curEnv.Contains(toAdd))
            {
                Debug.LogWarning($"[CadEx] Set Environment : {toAdd}");
                Environment.SetEnvironmentVariable(@"PATH", toAdd + curEnv);
            }
        }
    }
}
