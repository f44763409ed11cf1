/*
 * Declares the CAD-import XML path and the element type name CADImportCatiaComposer, which the
 * TypeUpgrader base replaces with CADImportDIF.
 */
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    class CADImportCatiaComposerToCafDifImport : TypeUpgrader<ModuleCADImportConfigFile>
    {
        protected override string XmlPath
        {
            get { return "/ModuleCADImportConfigFile/cadModelList/CADImportElementBase"; }
        }

        protected override string OldType
        {
            get { return "CADImportCatiaComposer"; }
        }

        protected override string NewType
        {
            get { return "CADImportDIF"; }
        }
    }
}
