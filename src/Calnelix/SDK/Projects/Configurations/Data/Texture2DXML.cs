/*
 * Serializable texture reference that pairs a CalnelixPath with a date and keeps a Loaded flag,
 * which any change of Path clears. For path types that resolve through a config file, call
 * initCalnelixPath before Erase. Erase resolves the absolute path and deletes the file only if one
 * exists there.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    [Serializable]
    public class Texture2DXML : ITimedItem, IErasableItem
    {

        #region Functions

        /// <summary>
        /// The default path is null, which replaces the empty path given by the field initializer;
        /// Erase and initCalnelixPath handle null with ?. for this reason.
        /// </summary>
        public Texture2DXML() :this(null, DateTime.Now)
        {

        }

        public Texture2DXML(CalnelixPath iCalnelixPath,DateTime iDateTime)
        {
            Path = iCalnelixPath;
            date = iDateTime;
        }

        public void Erase()
        {
            Path?.Delete();
        }

        public void initCalnelixPath(ModuleConfigFileBase config)
        {
            path?.init(config);
        }

        #endregion

        #region Attributes

        private bool _loaded = false;

        #endregion

        #region Properties

        public DateTime date { get; set; } = DateTime.Now;
        public CalnelixPath path= new CalnelixPath(string.Empty);
        public CalnelixPath Path
        {
            get { return path; }
            set
            {
                path = value;
                // A new path means the texture behind it has not been loaded yet, so the flag is
                // cleared.
                _loaded = false;
            }
        }

        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                _loaded = value;
            }
        }
        #endregion
    }
}
