/*
 * Records the value chosen for one part's control, identified by PartId, with an optional list of
 * per-constraint values.
 */
using Calnelix.SDK.Projects.Configurations.Data.Controls;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Linq;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.Controls
{
    public class ControlValue
    {
        [XmlAttribute]
        public string PartId { get; set; }

        [XmlAttribute]
        public int Value { get; set; }

        /// <summary>
        /// RangeValue elements become RangeConstraintValue and EnumValue elements become
        /// EnumConstraintValue; any other ConstraintValue subtype cannot be written.
        /// </summary>
        [XmlElement(typeof(RangeConstraintValue), ElementName = "RangeValue")]
        [XmlElement(typeof(EnumConstraintValue), ElementName = "EnumValue")]
        public List<ConstraintValue> ConstraintsValues { get; set; }

        /// <summary>
        /// Leaves out the constraint elements when the list is null or empty.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public bool ShouldSerializeConstraintsValues()
        {
            return ConstraintsValues?.Any() ?? false;
        }
    }
}
