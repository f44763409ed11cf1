/*
 * Holds the array of per-part control values; each entry is written as a Control element with no
 * wrapper.
 */
using Calnelix.SDK.Projects.ConfigurationItem.Data.References;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.Controls
{
    public class ConformitiesData
    {
        /// <summary>
        /// This is a public field with no initializer, so it is null on a fresh instance until
        /// something assigns it or the XML supplies it.
        /// </summary>
        [XmlElement("Control")]        
        public ControlValue[] Controls;

        public bool IsEmpty()
        {
            return Controls?.Any() ?? false;
        }

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public Boolean ShouldSerializeConformities()
        {
            return Controls?.Any() ?? false;
        }
    }
}
