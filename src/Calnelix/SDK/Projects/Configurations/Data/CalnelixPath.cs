using Calnelix.SDK.Projects.Tools.io;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// Objet xml usuellement utilisé pour référencer un fichier
    /// </summary>
    [System.Serializable]
    public class CalnelixPath
    {
        /// <summary>
        /// Les chemins sont gérés de deux manière différentes :
        /// Ils peuvent être un chemin local vers un fichier ou un dossier (LOCAL_PATH), auquel cas seul
        /// leur nom est sauvegardé, et ils seront profondémment décodés lors de l'utilisation du chemin.
        /// A l'opposé, les chemins complet sont les chemins tel quel(...)
        /// </summary>

        public enum Type
        {
            /// <summary>
            /// Il s'agit d'un chemin dans le dossier de configuration des appareils
            /// </summary>
            
            DEVICE_PATH = 0,
            /// <summary>
            /// Il s'agit d'un chemin complet
            /// </summary>
            FULL_PATH,
            /// <summary>
            /// Il s'agit d'un chemin local 
            /// </summary>
            LOCAL_PATH,
            /// <summary>
            /// Il s'agit d'un chemin local au dossier du projet
            /// </summary>
            PROJECT_LOCAL_PATH,
            /// <summary>
            /// Il s'agit d'un chemin local d'une ressource 
            /// </summary>
            RESOURCES
        }

        /// <summary>
        /// LOCAL_PATH is the default both here and in the parameterless constructor, so
        /// XmlSerializer leaves the type attribute out of the XML for local paths and reads them
        /// back as local.
        /// </summary>
        [DefaultValue(Type.LOCAL_PATH)]
        [XmlAttribute]
        public Type type;
        /// <summary>
        /// Chemin égal à soit :
        /// - Un chemin tel quel
        /// - Un chemin relatif à l'emplacement du fichier
        /// - Un chemin décodé en fichier déterminé.
        /// </summary>
        [XmlAttribute]
        public string path;

        /// <summary>
        /// This is not serialized, so after loading from XML it stays null until init or
        /// getAbsolutePath(ModuleConfigFileBase) sets it, and the parameterless getAbsolutePath
        /// needs it for the DEVICE, LOCAL and PROJECT_LOCAL cases.
        /// </summary>
        private IModuleConfigFile m_configFile;

        /// <summary>
        /// Construit un chemin vide
        /// </summary>
        public CalnelixPath()
            : this(Type.LOCAL_PATH, null, null)
        {

        }

        /// <summary>
        /// Construit un chemin local
        /// </summary>
        /// <param name="iPath">Le nom du chemin local</param>
        public CalnelixPath(string iPath)
            : this(Type.LOCAL_PATH, iPath, null)
        {

        }

        /// <summary>
        /// Construit un chemin du type spécifié
        /// </summary>
        /// <param name="iType">Le type de chemin utilisé</param>
        /// <param name="iPath">Le chemin même</param>
        public CalnelixPath(Type iType, string iPath, IModuleConfigFile iConfigFile)
        {
            type = iType;
            path = iPath;
            // A null config file leaves the base unset, so the path can still be built before the
            // owning module is known.
            if (iConfigFile != null)
            {
                init(iConfigFile);
            }
        }

        public IModuleConfigFile ConfigFile
        {
            get 
            {
                return m_configFile;
            }
        }

        /// <summary>
        /// Initialise la base du chemin
        /// </summary>
        public void init(IModuleConfigFile iConfigFile)
        {
            m_configFile = iConfigFile;
        }

        /// <summary>
        /// Calcule le chemin absolu de ce path en utilisant un modulFileConfigSpécifique
        /// </summary>
        /// <param name="iConfigFile">Le fichier de configuration utilisé comme base</param>
        /// <returns>Le chemin absolu.</returns>
        public string getAbsolutePath(ModuleConfigFileBase iConfigFile)
        {
            // This overwrites any earlier base, so later parameterless calls resolve against this
            // config file too.
            m_configFile = iConfigFile;
            return getAbsolutePath();
        }

        /// <summary>
        /// Calcule le chemin absolu en fonction du type de fichier voulu
        /// </summary>
        /// <returns>Le chemin absolu</returns>
        public string getAbsolutePath()
        {
            // FULL_PATH and RESOURCES fall to the default and return path unchanged, so
            // m_configFile is read only for the three resolved types.
            switch (type)
            {
                case Type.DEVICE_PATH:
                    // This builds Projects/DeviceConfig/, then the module folder relative to the
                    // project folder, then path, so device paths mirror the project layout under a
                    // shared device folder.
                    return PathExtensions.CombinePaths(
                        CalnelixPaths.GetFolder(CalnelixFolders.Projects),
                        "DeviceConfig",
                        m_configFile.GetModuleDirectory(null).GetRelativePathExt(m_configFile.Project.DirectoryProjectPath),
                        path);

                case Type.LOCAL_PATH:
                    return m_configFile.GetModuleDirectory(path);

                case Type.PROJECT_LOCAL_PATH:
                    return m_configFile.GetProjectDirectory(path);

                default:
                    return path;
            }
        }

        /// <summary>
        /// This only checks that path is set; it does not check that the file exists or that a base
        /// is set.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(path);
            }
        }

        public string getFileName()
        {
            return Path.GetFileName(getAbsolutePath());
        }
        public string getFileName(ModuleConfigFileBase iConfigFile)
        {
            return Path.GetFileName(getAbsolutePath(iConfigFile));
        }

        /// <summary>
        /// A missing file is ignored rather than raising an error; an unset base still fails when
        /// the path is resolved.
        /// </summary>
        public void Delete()
        {
            var absolutePath = getAbsolutePath();

            if (File.Exists(absolutePath))
            {
                File.Delete(absolutePath);
            }
        }
    }
}
