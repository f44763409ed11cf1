/*
 * Base for upgrade rules that change the declared type of polymorphic elements in the config file
 * of T. Upgrade loads that file as an XmlDocument and selects the elements under XmlPath whose
 * xsi:type equals OldType. It sets each one to NewType and passes it to OnUpgrade for
 * rule-specific edits, then saves the file and unloads the config of T.
 */
using System.Xml;
using log4net;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    abstract class TypeUpgrader<T> : BaseUpgrade where T : class, IConfigFile

    {
        protected static ILog _log = LogManager.GetLogger(typeof(TypeUpgrader<T>));

        protected abstract string XmlPath { get; }
        protected abstract string OldType { get; }
        protected abstract string NewType { get; }

        protected virtual void OnUpgrade(XmlElement el)
        {

        }
        public override bool CheckUpgrade()
        {
            try
            {
                return false;
            }
            catch (System.Exception e)
            {
                _log.Error("Error in upgrade rule " + GetType().Name + " for" + _project.RootFolderName, e);
            }
            _log.Info("found addon upgrader upgrade on project " + _project.RootFolderName);
            return true;
        }

        public override void Upgrade()
        {
            var projectconfigFilePath = _project.GetConfigFileFor<T>();
            var document = new XmlDocument();
            
            var nsMgr = new XmlNamespaceManager(document.NameTable);
            nsMgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            using (var reader = new XmlTextReader(projectconfigFilePath))
            {
                // With no resolver, the reader does not fetch external resources such as DTDs
                // while loading the file.
                reader.XmlResolver = null;
                reader.Read();
                document.Load(reader);
                reader.Close();
            }
            
            // For RemoveActionConformityCheck this yields
            // ".../ActionBaseXML[@xsi:type='ActionConformityCheckXML']", with the xsi prefix
            // resolved through nsMgr.
            var xmlPath = $"{XmlPath}[@xsi:type='{OldType}']";

            foreach (XmlElement el in document.SelectNodes(xmlPath, nsMgr))
            {
                // The attribute is looked up by its qualified name, so the file must write the
                // type attribute with the xsi prefix.
                el.Attributes["xsi:type"].Value = NewType;
                OnUpgrade(el);
            }
            
            document.Save(projectconfigFilePath);
            // The file is saved before the config of T is unloaded, so its next load sees the new
            // types.
            _project.UnLoadConfig<T>();
        }
    }
}
