/*
 * Wraps the Windows Forms save and open dialogs so that callers get back one absolute path or an
 * exception. Each method builds a dialog and shows it modally. If the user picks a file, the file
 * name is passed through Path.GetFullPath and returned. Cancelling or closing the dialog throws an
 * Exception rather than returning null.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace LicenseManager.Utilities
{
    public class BrowserUtility
    {
        /// <summary>
        /// Return an absolute path if saving has been effectued
        /// </summary>
        /// <returns></returns>
        public static string GetSavingPath(string p_browserName, string p_directory, 
            string p_defaultFileName, string p_filterName, string p_extention)
        {
            // The filter pairs a label with one pattern; for example, p_filterName "XML files" and
            // p_extention "xml" give "XML files|*.xml". RestoreDirectory puts the process's
            // current directory back after the dialog closes.
            SaveFileDialog browser = new SaveFileDialog
            {
                Title = p_browserName,
                Filter = p_filterName + "|*." + p_extention,
                FileName = p_defaultFileName,
                RestoreDirectory = true,
            };
            if (browser.ShowDialog() == DialogResult.OK) return Path.GetFullPath(browser.FileName);
            else throw new Exception("[BrowserUtility] GetXMLSavingPath - null or empty path");
        }

        public static string GetLoadingPath(string p_browserName, string p_directory, 
            string p_filterName, string p_extention)
        {
            OpenFileDialog browser = new OpenFileDialog
            {
                Title = p_browserName,
                Filter = p_filterName + "|*." + p_extention,
                RestoreDirectory = true,
            };

            if (browser.ShowDialog() == DialogResult.OK) return Path.GetFullPath(browser.FileName);
            else throw new Exception("[BrowserUtility] GetXMLLoadingPath - null or empty path");
        }

        /// <summary>
        /// This overload takes several extensions but uses only the first two. They are joined into
        /// one pattern such as "|*.a;*.b" with an empty label, so the array must hold at least two
        /// entries or the indexing throws.
        /// </summary>
        public static string GetLoadingPath(string p_browserName, string p_directory, string[] p_extention)
        {
            if (p_extention == null) throw new ArgumentNullException("p_extention");

            OpenFileDialog browser = new OpenFileDialog
            {
                Title = p_browserName,
                Filter = string.Empty + "|*." + p_extention[0] + ";*." + p_extention[1],
                RestoreDirectory = true,
            };

            if (browser.ShowDialog() == DialogResult.OK) return Path.GetFullPath(browser.FileName);
            else throw new Exception("[BrowserUtility] GetXMLLoadingPath - null or empty path");
        }
    }
}
