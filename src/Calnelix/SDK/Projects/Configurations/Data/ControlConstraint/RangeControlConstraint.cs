/*
 * A range-type constraint defined by its Min and Max attributes, both doubles.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.ControlConstraint
{
    public class RangeControlConstraint : ControlConstraint<double>
    {
        [XmlAttribute("Min")]
        public double Min { get; set; }

        [XmlAttribute("Max")]
        public double Max { get; set; }
    }
}
