using System.Xml.Serialization;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Controls;

namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// The job cards of a project (ModuleJobCards.xml) and the control classes their parts use.
    /// </summary>
    [RepositoryElement(@"Tools\JobCards", "ModuleJobCards.xml")]
    public class ModuleJobCardsConfigFile : ModuleConfigFileBase
    {
        [XmlElement("jobCard")]
        public JobCardXML JobCardConfig = new JobCardXML();

        [XmlElement("ControlsDefinition")]
        public ControlClassDefinition ControlsDefinition = new ControlClassDefinition();

        /// <summary>
        /// Binds the stored paths of the views and their actions to this module.
        /// </summary>
        public override void Load()
        {
            JobCardConfig?.JobCards?.ForEach(view =>
            {
                view.InfoFilePath?.init(this);
                view.PreviewFilePath?.init(this);
                view.Actions?.ForEach(action => action.CADPath?.init(this));
            });
        }

        /// <summary>
        /// Removes every job card.
        /// </summary>
        public override void Erase()
        {
            JobCardConfig?.Erase();
        }

        /// <summary>
        /// Erases the data of the job cards and keeps the cards.
        /// </summary>
        public void EraseData()
        {
            JobCardConfig?.EraseData();
        }
    }
}
