/*
 * Wraps one value of type T so that XmlSerializer writes it as an XML attribute named Value
 * instead of a child element.
 */
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
	public class ValueAttribute<T>
	{
		public ValueAttribute() { }

		public ValueAttribute(T val)
		{
			this.Value = val;
		}

		[XmlAttribute]
		public T Value { get; set; }

		public override string ToString()
		{
			return this.Value.ToString();
		}
	}
}
