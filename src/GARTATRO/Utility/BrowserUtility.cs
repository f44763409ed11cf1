/*
 * Opens Windows Forms file and folder dialogs and returns the chosen path, made absolute with
 * Path.GetFullPath. Each method blocks on ShowDialog. When the user closes the dialog without OK,
 * it throws a plain Exception, so callers must catch that to handle cancellation.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GARTATRO.Utility
{
    public class BrowserUtility
    {
        /// <summary>
        /// The filter is built as "name|*.ext", so ("Text files", "txt") shows only *.txt files.
        /// p_extention is given without the dot.
        /// </summary>
        public static string GetSavingPath(string p_browserName, string p_directory, string p_defaultFileName, string p_filterName, string p_extention)
        {
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so picking a file does not change how later relative paths resolve.
            SaveFileDialog l_dialog = new SaveFileDialog
            {
                Title = p_browserName,
                Filter = p_filterName + "|*." + p_extention,
                FileName = p_defaultFileName,
                RestoreDirectory = true
            };

            if (l_dialog.ShowDialog() == DialogResult.OK)
                return Path.GetFullPath(l_dialog.FileName);
            else
                throw new System.Exception("[BrowserUtility] GetXMLSavingPath - null or empty path");
        }

        /// <summary>
        /// Same flow as GetSavingPath, but it opens an existing file and sets no default file name.
        /// </summary>
        public static string GetLoadingPath(string p_browserName, string p_directory, string p_filterName, string p_extention)
        {
            OpenFileDialog l_dialog = new OpenFileDialog
            {
                Title = p_browserName,
                Filter = p_filterName + "|*." + p_extention,
                RestoreDirectory = true
            };

            if (l_dialog.ShowDialog() == DialogResult.OK)
                return Path.GetFullPath(l_dialog.FileName);
            else
                throw new System.Exception("[BrowserUtility] GetXMLLoadingPath - null or empty path");
        }

        /// <summary>
        /// Builds one filter entry with an empty description that matches two extensions: {"png",
        /// "jpg"} gives "|*.png;*.jpg". Only the first two elements are read, and an array shorter
        /// than two throws IndexOutOfRangeException.
        /// </summary>
        public static string GetLoadingPath(string p_browserName, string p_directory, string[] p_extention)
        {
            if (p_extention == null)
                throw new ArgumentNullException("p_extention");

            OpenFileDialog l_dialog = new OpenFileDialog
            {
                Title = p_browserName,
                Filter = string.Empty + "|*." + p_extention[0] + ";*." + p_extention[1],
                RestoreDirectory = true
            };

            if (l_dialog.ShowDialog() == DialogResult.OK)
                return Path.GetFullPath(l_dialog.FileName);
            else
                throw new System.Exception("[BrowserUtility] GetXMLLoadingPath - null or empty path");
        }

        /// <summary>
        /// Picks a folder instead of a file, and the user may create a new folder from the dialog.
        /// </summary>
        public static string GetLoadingPath(string p_browserName)
        {
            FolderBrowserDialog l_dialog = new FolderBrowserDialog
            {
                Description = p_browserName,
                ShowNewFolderButton = true
            };

            if (l_dialog.ShowDialog() == DialogResult.OK)
                return Path.GetFullPath(l_dialog.SelectedPath);
            else
                throw new System.Exception("[BrowserUtility] GetXMLLoadingPath - null or empty path");
        }
    }
}
