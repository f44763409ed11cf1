/*
 * A CAD import entry for an asset bundle, adding the resource path and the resource type as child
 * elements.
 */
using System;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Configurations.Data.CADImport
{
    public class CADImportAssetBundle : CADImportElementBase
    {
        /// <summary>
        /// Repeats the Version = 1 that the base constructor already sets.
        /// </summary>
        public CADImportAssetBundle() : base()
        {
            Version = 1;
        }

        public CADImportAssetBundle(CalnelixPath iCadFileCalnelixPath) : base(iCadFileCalnelixPath)
        {
            Version = 1;
        }

        [XmlElement("unityResourcePath")]
        public string UnityResourcePath { get; set; }

        [XmlElement("unityResourceType")]
        public string UnityResourceType { get; set; }
    }
}
