/*
 * Converts every action in the job cards configuration file from separate assetBundlePath and
 * catiaViewPath child elements to a single cadPath child. Upgrade works in two passes over one
 * XmlDocument. The first pass adds a cadPath to each ActionBaseXML and copies type and path into
 * it from assetBundlePath, or from catiaViewPath when assetBundlePath is absent. The second pass
 * deletes both old elements. The root is then marked Version "2", the file is saved to the path it
 * came from and UnLoadConfig is called. CheckUpgrade always returns false.
 */
using System.Linq;
using System.Xml;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using log4net;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    /// <summary>
    /// Classe mettant à jour les paths d'actions après la refacto du fichier contenant l'ensemble des fichiers catias switchés après action. Le but de cette règle est de remplacer les attributs "type" des nodes "assetBundlePath" et "catiaViewPath" par des node conteneurs "cadPath". 
    /// </summary>
    public class UpgradeActionsPaths : BaseUpgrade
    {
        public override bool CheckUpgrade()
        {
            return false;
        }

        public override void Upgrade()
        {
            var jobCardsConfigFilePath = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();
            System.Xml.XmlDocument jobCardsConfigFileDoc = new XmlDocument();

            using (XmlTextReader xmlReader = new XmlTextReader(jobCardsConfigFilePath))
            {
                // Leaving the resolver null keeps DTDs and external entities referenced by the
                // file from being fetched.
                xmlReader.XmlResolver = null;
                xmlReader.Read();
                jobCardsConfigFileDoc.Load(xmlReader);
                xmlReader.Close();
            }

            foreach (XmlElement xmlActions in jobCardsConfigFileDoc.SelectNodes("/ModuleJobCardsConfigFile/jobCard/views/JobCardViewXML/actions/ActionBaseXML"))
            {
                // A cadPath is appended to every action, so an action that has neither old child
                // still ends up with an empty cadPath.
                XmlNode cadPath = jobCardsConfigFileDoc.CreateNode(XmlNodeType.Element, "cadPath", jobCardsConfigFileDoc.NamespaceURI);
                xmlActions.AppendChild(cadPath);

                // SingleOrDefault throws if an action has more than one child with the same name,
                // and returns null when there is none.
                var noeudassetBundlePath = xmlActions.ChildNodes.Cast<XmlNode>().Where(n => n.Name == "assetBundlePath").SingleOrDefault();
                var noeudcatiaViewPath = xmlActions.ChildNodes.Cast<XmlNode>().Where(n => n.Name == "catiaViewPath").SingleOrDefault();
                
                // assetBundlePath takes precedence: catiaViewPath is consulted only when the
                // action has no assetBundlePath child.
                if (noeudassetBundlePath != null)
                {
                    cadPath.SetOrAddAttribute("type", ((XmlElement) noeudassetBundlePath).GetAttribute("type"));
                    cadPath.SetOrAddAttribute("path", ((XmlElement) noeudassetBundlePath).GetAttribute("path"));
                }
                else if (noeudcatiaViewPath != null)
                {
                    cadPath.SetOrAddAttribute("type", ((XmlElement) noeudcatiaViewPath).GetAttribute("type"));
                    cadPath.SetOrAddAttribute("path", ((XmlElement) noeudcatiaViewPath).GetAttribute("path"));
                }
            }

            // The old elements are deleted in a separate pass, only after every action has copied
            // their attributes into its cadPath.
            foreach (XmlElement oldNode in jobCardsConfigFileDoc.SelectNodes("/ModuleJobCardsConfigFile/jobCard/views/JobCardViewXML/actions/ActionBaseXML/assetBundlePath"))
            {
                oldNode.ParentNode.RemoveChild(oldNode);
            }
            foreach (XmlElement oldNode in jobCardsConfigFileDoc.SelectNodes("/ModuleJobCardsConfigFile/jobCard/views/JobCardViewXML/actions/ActionBaseXML/catiaViewPath"))
            {
                oldNode.ParentNode.RemoveChild(oldNode);
            }

            // The Version "2" stamp on the root is written before the document is saved over the
            // same path.
            jobCardsConfigFileDoc.SelectSingleNode("/ModuleJobCardsConfigFile").SetOrAddAttribute("Version", "2");
            jobCardsConfigFileDoc.Save(jobCardsConfigFilePath);

            _project.UnLoadConfig<ModuleJobCardsConfigFile>();
        }
    }
}
