/*
 * Base for CAD import entries, holding the CAD file path, a format version, a decimation triangle
 * count and a load-at-startup flag. XmlInclude lets the four subclasses round-trip through a
 * base-typed reference.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Configurations.Data.CADImport
{
    [XmlInclude(typeof(CADImportDIF))]
    [XmlInclude(typeof(CADImportAssetBundle))]
    [XmlInclude(typeof(CADImportStl))]
    [XmlInclude(typeof(CADImportObj))]
    public class CADImportElementBase
    {
		public CADImportElementBase()
        {
            Version = 1;
            EnableLoadAtStart = false;
		}

        /// <summary>
        /// EnableLoadAtStart is not set here, so it keeps the bool default of false.
        /// </summary>
        public CADImportElementBase(CalnelixPath iCadFileCalnelixPath)
        {
            Version = 1;
            CADPath = iCadFileCalnelixPath;
		}

        /// <summary>
        /// Passes the owning config file to the path, and skips the call when there is no path.
        /// </summary>
        public void initPaths(ModuleConfigFileBase iConfigFile) 
        {
            if (CADPath == null)
			{
                return;
			}

            CADPath.init(iConfigFile);
        }

        [XmlElement("cadFileCalnelixPath")]        
        public CalnelixPath CADPath { get; set; }

        /// <summary>
        /// Because of DefaultValue(1), the attribute is omitted when Version is 1, and reading a
        /// file without it keeps the constructor's value of 1.
        /// </summary>
        [XmlAttribute("version")]
        [DefaultValue(1)]
        public int Version { get; set; }

        /// <summary>
        /// The element name is used exactly as spelled; renaming it would stop existing files from
        /// filling this value.
        /// </summary>
        [XmlElement("nbTriangleForDecimatioin")]        
        public int DecimationTrianglesCount { get; set; }

        [XmlAttribute("loadAtProjectStartup")]
        public bool EnableLoadAtStart { get; set; }
    }
}
