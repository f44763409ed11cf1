/*
 * Removes from the project's addon configuration file every AddonBase element whose xsi:type
 * matches no concrete AddonBase type returned by TypesHelper, then writes the file back to the
 * same path. Upgrade loads the XML, tests each addon through getTypeByName, deletes the unmatched
 * ones and saves, and only then calls UnLoadConfig.
 */
using System.Linq;
using System.Xml;
using Calnelix.SDK.Projects.Addons;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using log4net;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    /// <summary>
    /// Classe supprimant du fichier d'addons les addons dont le type n'est plus présent dans les assemblies.
    /// </summary>
    internal class CleanUpUnusedAddons : BaseUpgrade
    {
        protected static ILog _log = LogManager.GetLogger(typeof(CleanUpUnusedAddons));


        /// <summary>
        /// Returns false from inside the try block, so no upgrade is reported.
        /// </summary>
        public override bool CheckUpgrade()
        {
            try
            {
                return false;
            }
            catch
            { }
            _log.Info("found upgrade on project " + _project.RootFolderName);
            return true;
        }

        /// <summary>
        /// Methode de mise à jour.
        /// </summary>
        public override void Upgrade()
        {
            var pathAddons = _project.GetConfigFileFor<AddonConfigFile>();
            System.Xml.XmlDocument docAddons = new XmlDocument();

            using (XmlTextReader xmlReader = new XmlTextReader(pathAddons))
            {
                // With no resolver, DTDs or external entities referenced by the file are not
                // fetched while it is parsed.
                xmlReader.XmlResolver = null;
                xmlReader.Read();
                docAddons.Load(xmlReader);
                xmlReader.Close();
            }

            // ToList copies the live XmlNodeList returned by GetElementsByTagName; without it,
            // removing an element during the loop would shift the list and skip the following
            // addon.
            foreach (XmlNode addon in docAddons.GetElementsByTagName("AddonBase").Cast<XmlNode>().ToList())
            {
                // An AddonBase element with no xsi:type attribute gives null from the indexer, so
                // reading Value throws.
                var attr = addon.Attributes["xsi:type"].Value;
                if (!getTypeByName(attr))
                {
                    addon.ParentNode.RemoveChild(addon);
                    _log.Warn("RemoveUnavailableAddons : Cannot load addon " + attr + ". Not found into the assemblies.");
                }
            }

            docAddons.Save(pathAddons);
            _log.Info("Upgrade applied on project " + _project.RootFolderName);
            _project.UnLoadConfig<AddonConfigFile>();
        }


        /// <summary>
        /// Compares the value with the simple type Name, which has no namespace and is
        /// case-sensitive. For example, an element with xsi:type "FooAddon" is kept only when some
        /// concrete AddonBase implementation is named exactly FooAddon.
        /// </summary>
        public static bool getTypeByName(string className)
        {
            return TypesHelper.ImplementsConcrete<AddonBase>().Any(t => t.Name == className);
        }
        
    }
}
