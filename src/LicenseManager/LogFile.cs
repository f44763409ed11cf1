/*
 * Writes plain-text log lines to one file chosen at start-up and shared through static fields. One
 * of the Initialise overloads must run first. It resolves the path, creates the folder if needed
 * and creates or empties the file; until then Write does nothing. Each write opens the file for
 * append and closes it again under a mutex. The helpers format exceptions, errors and license
 * details into lines.
 */
using LicenseManager.Core;
using LicenseManager.Utilities;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace LicenseManager
{
    class LogFile
    {
        #region Data
        static string m_fileName = "";
        /// <summary>
        /// Serializes file access among callers in this process; Initialise creates it, so Write
        /// relies on Initialise having run.
        /// </summary>
        static Mutex m_mutex;
        #endregion

        #region Public Methods
        public static void Initialise( string p_filePath)
        {
            try
            {
                m_fileName = p_filePath;
                m_mutex = new Mutex();
                m_mutex.WaitOne();
                // File.CreateText truncates an existing file, so each initialisation starts the
                // log empty.
                using (StreamWriter sw = File.CreateText(m_fileName))
                {
                    sw.Write("");
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }

        }

        public static string GetDirectoryRoot()
        {
            // Derives the LocalLow folder from the local application data path by text
            // replacement, for example ...\AppData\Local becomes ...\AppData\LocalLow.
            string roamingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return roamingDirectory.Replace("Local", "LocalLow");
        }

        public static void Initialise(string p_directoryName, string p_subDirectoryName, string p_fileName)
        {
            string dir = Path.Combine(p_directoryName, p_subDirectoryName);

            Initialise(dir, p_fileName);
        }

        /// <summary>
        /// Builds root, directory and file into one path under GetDirectoryRoot and creates the
        /// directory when it is missing; the three-argument overload first combines directory and
        /// subdirectory.
        /// </summary>
        public static void Initialise(string p_directoryName, string p_fileName)
        {

            string root = GetDirectoryRoot();
            string dir = Path.Combine(root, p_directoryName);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            string p = Path.Combine(dir, p_fileName);

            Initialise(p);
        }

        /// <summary>
        /// CallerMemberName fills p_method with the calling member's name when the caller leaves it
        /// out.
        /// </summary>
        public static void WriteException(string p_class, Exception p_e, [CallerMemberName] string p_method = "")
        {
            Write($"Error in '{p_class}' with function named : '{p_method}' - Exception : {p_e}");
        }

        public static void WriteError(string p_msg)
        {
            Write("Error : " + p_msg);
        }

        public static void Write(string msg)
        {
            // An empty name means Initialise has not run yet, so logging silently does nothing.
            if (m_fileName == "")
                return;
            try
            {
                m_mutex.WaitOne();
                using (StreamWriter sw = File.AppendText(m_fileName))
                {
                    sw.WriteLine(msg);
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// The year is padded to four digits and the month and day to two, separated by
        /// backslashes.
        /// </summary>
        private static string DateToString(LicenseBase.Date p_date)
        {
            string res = p_date.Year.ToString("0000") + "\\" + p_date.Month.ToString("00") + "\\" + p_date.Day.ToString("00");
            return res;
        }

        /// <summary>
        /// Joins the first p_tokenNbr names with slashes, capped at the array length. With tokens
        /// A, B, C, a count of 2 gives A/B and a count of 5 gives A/B/C; a count of 0 gives None.
        /// </summary>
        private static string TokenToString(LicenseBase.Token[] p_tokens, int p_tokenNbr)
        {
            string res = "";
            int nbr = p_tokens.Length;
            if (p_tokenNbr < p_tokens.Length)
                nbr = p_tokenNbr;

            if (p_tokenNbr == 0)
                return "None";

            for (int i = 0; i < nbr; i++)
            {
                res += p_tokens[i].Name;

                if (i != nbr - 1)
                    res += "/";
            }

            return res;
        }

        #endregion

        public static void WriteLicInfo(string p_LicenseName, LicenseBase.LicenseReturn p_rc, LicenseBase.LicenseDefinition p_licenseDefinition)
        {
            string toLog = "\n" +
                "#############################################################\n" +
                 $"    {p_LicenseName} : {p_rc.ToString()}\n" +
                "#############################################################\n";

            // Dates, customer fields and tokens are logged only when the return is not
            // LicenseNotActivated; otherwise only the banner with the name and return code is
            // written.
            if (p_rc != LicenseBase.LicenseReturn.LicenseNotActivated)
            {
                string Tab = TokenToString(p_licenseDefinition.Tokens, p_licenseDefinition.TokensNumber);
                string buff = "   - Start Date         : " + DateToString(p_licenseDefinition.StartDate) + "\n" +
                              "   - End Date           : " + DateToString(p_licenseDefinition.EndDate) + "\n" +
                              "   - Customer email     : " + p_licenseDefinition.CustomerEmail + "\n" +
                              "   - Customer name      : " + p_licenseDefinition.CustomerName + "\n" +
                              "   - customer company   : " + p_licenseDefinition.CustomerCompany + "\n" +
                              "   - Customer site      : " + p_licenseDefinition.CustomerSite + "\n" +
                              "   - Generated By       : " + p_licenseDefinition.GeneratedBy + "\n" +
                              "   - Tokens             : " + Tab + "\n";
                toLog += buff;
            }
            Write(toLog);
        }
    }
}
