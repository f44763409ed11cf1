/*
 * A CAD import entry for DIF files with no data beyond the base; both constructors forward to the
 * base.
 */
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Configurations.Data.CADImport
{
    public class CADImportDIF : CADImportElementBase
    {
        public CADImportDIF() : base() {}

        public CADImportDIF(CalnelixPath iCadFileCalnelixPath) : base(iCadFileCalnelixPath) {}
    }
}
