using System.ComponentModel;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// A reference to another element by its id, written as an Id attribute
    /// (e.g. &lt;TrackingID Id="..."/&gt;).
    /// </summary>
    public class IdAttribute<T>
    {
        public IdAttribute()
        {
        }

        public IdAttribute(T id)
        {
            Id = id;
        }

        [XmlAttribute]
        public T Id { get; set; }

        /// <summary>
        /// The upgrade rules write the id as the element's text (XElement.SetElementValue), so
        /// that form is read as well.
        /// </summary>
        [XmlText]
        public string Text
        {
            get { return null; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                    Id = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim());
            }
        }

        public override string ToString()
        {
            return Id?.ToString();
        }
    }
}
