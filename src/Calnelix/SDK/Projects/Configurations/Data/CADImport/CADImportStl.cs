/*
 * A CAD import entry for STL files with no data beyond the base; both constructors forward to the
 * base.
 */
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Configurations.Data.CADImport
{
    public class CADImportStl : CADImportElementBase
    {
        public CADImportStl () : base() {}

        public CADImportStl (CalnelixPath iCadFileCalnelixPath) : base(iCadFileCalnelixPath) {}
    }
}
