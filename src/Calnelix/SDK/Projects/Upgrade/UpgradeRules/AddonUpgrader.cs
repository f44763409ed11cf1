/*
 * Upgrade deletes the file at _addonPath, then turns each AddonBase node of _xmlDoc into an Addon
 * in the project's AddonConfigFile. Each Addon takes its Type from the xsi:type attribute.
 * HideMenu is set only when hideAddonMenuButton is exactly "true". The config file is then saved.
 * CheckUpgrade returns false, so ProjectUpgrader drops this rule.
 */
using Calnelix.SDK.Projects.Configurations;
using log4net;
using System.IO;
using System.Xml;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    class AddonUpgrader : BaseUpgrade
    {
        protected static ILog _log = LogManager.GetLogger(typeof(CleanUpUnusedAddons));

        XmlDocument _xmlDoc;

        string _addonPath;

        public override bool CheckUpgrade()
        {
            try
            {
                return false;
            }
            catch
            { }
            _log.Info("found addon upgrader upgrade on project " + _project.RootFolderName);
            return true;

        }


        public override void Upgrade()
        {
            File.Delete(_addonPath);

            var newAddons = _project.GetConfigFor<AddonConfigFile>();

            foreach (XmlElement node in _xmlDoc.SelectNodes("/AddonConfigFile/addonList/AddonBase"))
            {
                bool hide = false;

                if(node.HasAttribute("hideAddonMenuButton") && node.Attributes["hideAddonMenuButton"].Value == "true")
                {
                    hide = true;
                }
                newAddons.Addons.Add(new Addon
                {
                    Type = node.Attributes["xsi:type"].Value,
                    HideMenu = hide
                });
            }

            newAddons.Save();
        }
    }
}
