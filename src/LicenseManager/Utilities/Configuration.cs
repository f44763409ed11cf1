using LicenseManager.Core;
using LicenseManager.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LicenseManager.Utils
{
    /// <summary>
    /// The licence settings (mode, floating server and port), one XML file per licence, written and read
    /// through DataAccess in the ZENRENIX folder beside the licence log. A licence with no file gets the
    /// default settings (mode -1).
    /// </summary>
    internal static class Configuration
    {
        public static string Folder = Path.Combine(LogFile.GetDirectoryRoot(), "ZENRENIX", "License");

        public static ServiceSettings LoadConfiguration(string p_name)
        {
            string l_path = Path.Combine(Folder, p_name + ".xml");
            try
            {
                if (File.Exists(l_path))
                {
                    return new DataAccess().LoadXml<ServiceSettings>(l_path);
                }
            }
            catch (Exception e)
            {
                LogFile.WriteException(nameof(Configuration), e);
            }
            return new ServiceSettings(p_name);
        }

        /// <summary>
        /// The settings of every licence the library knows, so each registered service finds its own.
        /// </summary>
        public static ServiceSettings[] LoadServices()
        {
            return Enum.GetNames(typeof(LicenseBase.LicenseName)).Select(LoadConfiguration).ToArray();
        }

        public static void SaveServicesSettings(IEnumerable<ServiceSettings> p_settings)
        {
            Directory.CreateDirectory(Folder);
            DataAccess l_dataAccess = new DataAccess();
            foreach (ServiceSettings l_settings in p_settings)
            {
                l_dataAccess.SaveXml(l_settings, Path.Combine(Folder, l_settings.tag + ".xml"));
            }
        }
    }
}
