/*
 * Declares the job-cards XML path and the action type name ActionCatiaComposerLoadingXML, which
 * the TypeUpgrader base replaces with ActionDIFLoadingXML.
 */
using Calnelix.SDK.Projects.Configurations;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    class ActionCatiaComposerLoadingXMLToActionDIFLoadingXML :
        TypeUpgrader<ModuleJobCardsConfigFile>
    {
        protected override string XmlPath
        {
            get { return "/ModuleJobCardsConfigFile/jobCard/views/JobCardViewXML/actions/ActionBaseXML"; }
        }

        protected override string OldType
        {
            get { return "ActionCatiaComposerLoadingXML"; }
        }

        protected override string NewType
        {
            get { return "ActionDIFLoadingXML"; }
        }
    }
}
