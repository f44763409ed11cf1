/*
 * Base of the CAD loading actions, holding the CAD path, the part list and a bill of materials.
 * XmlInclude registers its four subclasses, so a base-typed reference is written with xsi:type and
 * read back as the right subclass.
 */
using Calnelix.SDK.Projects.Configurations.Data.Bom;
using Calnelix.SDK.Projects.Configurations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Calnelix.SDK.Projects.Configurations.Data.Actions
{
	[XmlInclude(typeof(ActionAssetBundleLoadingXML))]
	[XmlInclude(typeof(ActionDIFLoadingXML))]
	[XmlInclude(typeof(ActionStlLoadingXML))]
	[XmlInclude(typeof(ActionObjLoadingXML))]
	public class ActionBaseXML : IErasableItem
	{
		[XmlElement("cadPath")]
        public CalnelixPath CADPath = new CalnelixPath(string.Empty);

		[XmlArray("parts")]
		public List<PartXML> Parts { get; set; } = new List<PartXML>();

		/// <summary>
		/// Omits the parts array when it is null or empty.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public Boolean ShouldSerializeParts()
        {
            return Parts?.Any() ?? false;
        }

		[XmlElement("Bom")]
		public BomXML BOM = new BomXML();

		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public bool ShouldSerializeBom()
        {
            return BOM?.BomIds?.Any() ?? false;
        }

        /// <summary>
        /// Does nothing in this class; subclasses can override it.
        /// </summary>
        public virtual void Erase()
		{
		}
	}
}
