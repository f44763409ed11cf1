using System.Collections.Generic;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations.Data.CADImport;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The CAD models copied into the project (ModuleCADImport.xml); their files sit in this
    /// module's folder.
    /// </summary>
    [RepositoryElement(@"Tools\CADImport", "ModuleCADImport.xml")]
    public class ModuleCADImportConfigFile : ModuleConfigFileBase
    {
        [XmlArray("cadModelList")]
        public List<CADImportElementBase> CADModelList = new List<CADImportElementBase>();

        public override void Load()
        {
            CADModelList?.ForEach(model => model.initPaths(this));
        }

        /// <summary>
        /// Deletes the model files and empties the list, so the same files can be imported again.
        /// </summary>
        public override void Erase()
        {
            CADModelList?.ForEach(model => model.CADPath?.Delete());
            CADModelList?.Clear();
        }
    }
}
