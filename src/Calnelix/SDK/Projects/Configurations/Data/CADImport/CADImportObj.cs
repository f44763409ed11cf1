/*
 * A CAD import entry for OBJ files with no data beyond the base; both constructors forward to the
 * base.
 */
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Configurations.Data.CADImport
{
    public class CADImportObj : CADImportElementBase
    {
        public CADImportObj () : base() {}

        public CADImportObj (CalnelixPath iCadFileCalnelixPath) : base(iCadFileCalnelixPath) {}
    }
}
