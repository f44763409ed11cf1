/*
 * Defines a control class: its ID and name, the IDs of its default, valid, invalid and unknown
 * values, the list of possible values, helper settings and linked constraint IDs.
 */
using Calnelix.Serialization.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Controls
{
    public class ControlClass
    {
        [XmlAttribute]
        public Int32 Id { get; set; }

        /// <summary>
        /// With these DefaultValue attributes, XmlSerializer skips writing any attribute whose
        /// value equals the given default.
        /// </summary>
        [DefaultValue("")]
        [XmlAttribute]
        public String Name { get; set; }

        [DefaultValue(0)]
        [XmlAttribute]
        public Int32 DefaultValueId { get; set; }

        [DefaultValue(0)]
        [XmlAttribute]
        public Int32 ValidValueId { get; set; }

        [DefaultValue(0)]
        [XmlAttribute]
        public Int32 InvalidValueId { get; set; }

        [DefaultValue(0)]
        [XmlAttribute]
        public Int32 UnknownValueId { get; set; }

        [XmlArray("ClassValues")]
        [XmlArrayItem("Value")]
        public List<ControlClassValue> Values { get; set; } = new List<ControlClassValue>();

        [DefaultValue("")]
        [XmlAttribute]
        public String AutoControlClass { get; set; }

        [DefaultValue(false)]
        [XmlAttribute]
        public Boolean EnableHelping { get; set; }

        [XmlArray("ConstraintIds")]
        [XmlArrayItem("Constraint")]
        public List<int> ConstraintIds { get; set; } = new List<int>();

        /// <summary>
        /// Leaves out the ConstraintIds array when it is null or empty.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public Boolean ShouldSerializeConstraintIds()
        {
            return ConstraintIds?.Any() ?? false;
        }

        /// <summary>
        /// Finds the value whose Id equals DefaultValueId. Single throws InvalidOperationException
        /// when no value matches or several do, for example when Values is empty.
        /// </summary>
        public ControlClassValue DefaultValue => Values.Single(x => x.Id == DefaultValueId);
    }
}
