/*
 * Describes one view of a job card for XML serialization: ids, title and description, two file
 * references held as CalnelixPath, an HTML info file name, a list of actions and two flags. The
 * ShouldSerialize methods follow the XmlSerializer naming pattern, so the actions list and the two
 * path elements are written only when they carry data and are left out of the file otherwise.
 * Erase hands the actions list to EraseItems.
 */
using Calnelix.SDK.Projects.Configurations.Data.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    public class JobCardViewXML : IErasableItem
    {
        [XmlAttribute("id")]
        public Guid ID = Guid.NewGuid();

        [XmlElement("TrackingID")]
        public IdAttribute<Guid> Tracking { get; set; } = new IdAttribute<Guid>(Guid.Empty);

        [System.ComponentModel.DefaultValue("")]
        [XmlElement("title")]
        public string Title { get; set; }

        [System.ComponentModel.DefaultValue("")]
        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("previewFilePath")]
        public CalnelixPath PreviewFilePath= new CalnelixPath(string.Empty);

        [System.ComponentModel.DefaultValue("")]
        [XmlElement("htmlInfoFile")]
        public string HTMLInfoFilePath { get; set; }

        [XmlElement("infoFilePath")]
        public CalnelixPath InfoFilePath = new CalnelixPath(string.Empty);

        [System.ComponentModel.DefaultValue(false)]
        [XmlElement("useHtmlInfo")]
        public bool EnableHTMLInfo;

        [XmlArray("actions")]
        public List<ActionBaseXML> Actions = new List<ActionBaseXML>();

        [System.ComponentModel.DefaultValue(false)]
        [XmlElement("customLights")]
        public bool DisableGlobalLight;

        public JobCardViewXML()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public bool ShouldSerializeActions()
        {
            var listOfActions = this.Actions;
            // Returns false for a null list and for an empty one, so neither case writes an empty
            // actions element.
            return listOfActions?.Any() ?? false;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public bool ShouldSerializePreviewFilePath()
        {
            return PreviewFilePath?.IsValid ?? false;
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [System.ComponentModel.Browsable(false)]
        public bool ShouldSerializeInfoFilePath()
        {
            return InfoFilePath?.IsValid ?? false;
        }

        public void Erase()
        {
            Actions.EraseItems();
        }
    }
}
