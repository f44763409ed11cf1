using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data.ControlConstraint
{
    /// <summary>
    /// Every concrete constraint type must be listed here so a list of the base type can serialize
    /// it.
    /// </summary>
    [XmlInclude(typeof(RangeControlConstraint))]
    [XmlInclude(typeof(EnumControlConstraint))]
    public abstract class ControlConstraint
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Id")]
        public int Id { get; set; }

        protected ControlConstraint()
        {
        }
    }

    /// <summary>
    /// This abstract class is only defined to be used with the XmlInclude attribute on the parent
    /// class. It should not be instanciated.
    /// </summary>
    public abstract class ControlConstraint<T> : ControlConstraint
    {
        protected ControlConstraint():base()
        {
        }
    }
}
