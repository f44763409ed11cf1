/*
 * Rewrites the snapshot configuration file so that each snapshot transform's position and rotation
 * data is moved through MovePropertyToAtribute. It handles x, y and z for position, plus w for
 * rotation, and empties each element afterwards. Upgrade then deletes every toto element under
 * xTransform and stamps the root with Version "2". It saves to the same path before calling
 * UnLoadConfig, and CheckUpgrade always returns false.
 */
using System;
using System.Xml;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using log4net;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    /// <summary>
    /// Classe mettant à jour les vecteurs et quaternions dans le fichier de snapshot version 1.0.0 to 1.1.0.
    /// </summary>
    public class UpdateVectorQuaternionInSnapshot : BaseUpgrade
    {
        protected static ILog _log = LogManager.GetLogger(typeof(UpdateVectorQuaternionInSnapshot));

        public override bool CheckUpgrade()
        {
            return false;
        }

        /// <summary>
        /// Methode de mise à jour.
        /// </summary>
        public override void Upgrade()
        {
            var pathSnap = _project.GetConfigFileFor<ModuleSnapshotsConfigFile>();
            System.Xml.XmlDocument docSnap = new XmlDocument();
            using (XmlTextReader xmlReader = new XmlTextReader(pathSnap))
            {
                // A null resolver stops DTDs or external entities named in the file from being
                // fetched during parsing.
                xmlReader.XmlResolver = null;
                xmlReader.Read();
                docSnap.Load(xmlReader);
                xmlReader.Close();
            }

            // Only position elements directly under SnapshotXML/xTransform in the snapshots list
            // are matched, and elements elsewhere are left as they are.
            foreach (XmlElement nodeElementPosition in docSnap.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/xTransform/position"))
            {
                nodeElementPosition.MovePropertyToAtribute("x");
                nodeElementPosition.MovePropertyToAtribute("y");
                nodeElementPosition.MovePropertyToAtribute("z");
                // Setting IsEmpty to true deletes every child node left in the element, and the
                // element is then saved as a short empty tag.
                nodeElementPosition.IsEmpty = true;
            }

            foreach (XmlElement nodeElementPosition in docSnap.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/xTransform/rotation"))
            {
                nodeElementPosition.MovePropertyToAtribute("x");
                nodeElementPosition.MovePropertyToAtribute("y");
                nodeElementPosition.MovePropertyToAtribute("z");
                // A rotation has a fourth component, w, which position does not have.
                nodeElementPosition.MovePropertyToAtribute("w");
                nodeElementPosition.IsEmpty = true;
            }

            // Every toto element under each xTransform is removed from its parent.
            foreach (XmlElement oldValue in docSnap.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/xTransform/toto"))
            {
                oldValue.ParentNode.RemoveChild(oldValue);
            }

            docSnap.SelectSingleNode("/ModuleSnapshotsConfigFile").SetOrAddAttribute("Version", "2");

            docSnap.Save(pathSnap);
            _log.Info("Upgrade applied on project " + _project.RootFolderName);
            _project.UnLoadConfig<ModuleSnapshotsConfigFile>();
        }
    }
}
