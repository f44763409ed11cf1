/*
 * Retypes conformity-check job card actions as asset-bundle-loading actions and flags each one so
 * it still reads as a conformity check.
 */
using Calnelix.SDK.Projects.Configurations;
using System.Xml;
using Calnelix.SDK.Projects.Tools.Extensions;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{

    class RemoveActionConformityCheck : TypeUpgrader<ModuleJobCardsConfigFile> 
	{
	    protected override string XmlPath
	    {
	        get { return "/ModuleJobCardsConfigFile/jobCard/views/JobCardViewXML/actions/ActionBaseXML"; }
	    }

	    protected override string OldType
	    {
	        get { return "ActionConformityCheckXML"; }
	    }

	    protected override string NewType
	    {
	        get { return "ActionAssetBundleLoadingXML"; }
	    }

	    protected override void OnUpgrade(XmlElement el)
	    {
	        base.OnUpgrade(el);
	        // Runs after the base upgrader has already changed the xsi:type.
	        el.SetOrAddAttribute("isConformityCheckAction", "true");
	    }
	}
}
