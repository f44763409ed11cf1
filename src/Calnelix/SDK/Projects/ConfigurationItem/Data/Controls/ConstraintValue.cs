/*
 * Models the value a control takes for one constraint. A non-generic base carries ConstraintId, a
 * generic layer adds a typed Value attribute, and the concrete variants hold a double (range) or a
 * string (enum). ControlValue maps these by element name, so only the concrete classes appear in
 * XML.
 */
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.Controls
{
    public abstract class ConstraintValue
    {
        protected ConstraintValue()
        {
        }

        [XmlAttribute("ConstraintId")]
        public int ConstraintId { get; set; }
    }

    /// <summary>
    /// This abstract class is only defined to be used with the XmlInclude attribute, also for 
    /// its inheriting classes. As such it should not be instanciated.
    /// </summary>
    public abstract class ConstraintValue<ValueType> : ConstraintValue
    {
        public ConstraintValue()
        {
        }

        /// <summary>
        /// The concrete classes do not chain to this constructor; they set both members themselves.
        /// </summary>
        public ConstraintValue(int constraintId, ValueType val)
        {
            ConstraintId = constraintId;
            Value = val;
        }

        [XmlAttribute("Value")]
        public virtual ValueType Value { get; set; }
    }

    public class RangeConstraintValue : ConstraintValue<double>
    {
        public RangeConstraintValue() :
            base()
        {
        }

        /// <summary>
        /// The parameterless base constructor runs implicitly, then both members are assigned. The
        /// result matches what the two-argument base constructor would produce.
        /// </summary>
        public RangeConstraintValue(int constraintId, double val)
        {
            ConstraintId = constraintId;
            Value = val;
        }
    }

    public class EnumConstraintValue : ConstraintValue<String>
    {
        public EnumConstraintValue() :
            base()
        {
        }

        public EnumConstraintValue(int constraintId, string val)
        {
            ConstraintId = constraintId;
            Value = val;
        }
    }
}
