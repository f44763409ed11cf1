/*
 * Holds one replay row's display values and file path, and deletes that file on request while
 * raising Deleted so models tied to it can react.
 */
using System;
using System.IO;

namespace XRTwin
{
    public class ReplayItemData
    {
        #region EVENTS

        public event Action<ReplayItemData> Deleted;
        #endregion

        #region ATTRIBUTES

        public string modifyDate;

        public string previewImagePath;

        public string description;

        public string path;

        public string duration;

        public bool compatibility;
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Every text field starts empty except path, which stays null until the caller sets it.
        /// </summary>
        public ReplayItemData()
        {
            modifyDate = string.Empty;
            previewImagePath = string.Empty;
            description = string.Empty;
            duration = string.Empty;
            compatibility = false;
        }
        #endregion

        #region METHODS

        /// <summary>
        /// Deleted is raised whether or not a file existed; a null path makes File.Exists return
        /// false, so only the event fires.
        /// </summary>
        public void Delete()
        {
            if(File.Exists(path))
                File.Delete(path);

            Deleted?.Invoke(this);
        }
        #endregion
    }
}
