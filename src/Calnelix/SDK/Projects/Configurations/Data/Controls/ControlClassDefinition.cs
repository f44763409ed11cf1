/*
 * Top-level container for control classes and constraint definitions; each list is left out of the
 * XML when it is empty.
 */
using Calnelix.SDK.Projects.Configurations.Data.ControlConstraint;
using Calnelix.Serialization.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.Controls
{
    public class ControlClassDefinition
    {
        [XmlArray("ControlClassList")]
        public List<ControlClass> ControlsClass { get; set; } = new List<ControlClass>();

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable (false)]
        public bool ShouldSerializeControlsClass()
        {
            return ControlsClass?.Any() ?? false;
        }

        /// <summary>
        /// Typed as the abstract ControlConstraint, whose XmlInclude lets range and enum
        /// constraints be written with xsi:type. The type name is qualified because its namespace
        /// has the same name.
        /// </summary>
        public List<ControlConstraint.ControlConstraint> ConstraintsClass { get; set; } = new List<ControlConstraint.ControlConstraint> ();

        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public bool ShouldSerializeConstraintsClass()
        {
            return ConstraintsClass?.Any() ?? false;
        }
    }
}
