/*
 * Helpers for XML documents: reading with defaults, and moving child-element values into
 * attributes, for both XmlNode and XElement.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class XMLDocumentExtensions
    {
        public static XElement CheckIfNull(this XElement root, string name, string defaultValue)
        {
            var element = root.Element(name);

            if (element == null)
            {
                // The fallback element is detached; it is not added to root, so the document is
                // left unchanged.
                element = new XElement(name);
                element.Value = defaultValue;
            }

            return element;
        }

        public static XAttribute CheckIfNullAttribute(this XElement root, string name, string defaultValue)
        {
            var attribute = root.Attribute(name);

            if (attribute == null)
            {
                attribute = new XAttribute(name, defaultValue);
            }

            return attribute;
        }

        public static void MovePropertyToAtribute(this XmlNode node, string property, string targetAttribute = null)
        {
            if (targetAttribute == null)
                targetAttribute = property;

            var subNode = node[property];

            // Does nothing if the attribute already exists or the child is missing. Otherwise the
            // child's text becomes the attribute and the child is removed.
            if (node.Attributes[targetAttribute] == null && subNode != null)
            {
                XmlAttribute attribute = node.OwnerDocument.CreateAttribute(targetAttribute);
                attribute.Value = subNode.InnerText;
                node.Attributes.Append(attribute);
                node.RemoveChild(subNode);
            }
        }

        public static void MovePropertyToAttribute(this XElement element, string property, string targetAttribute = null)
        {
            if (targetAttribute == null)
                targetAttribute = property;

            var subNode = element.Element(property);

            if (element.Attribute(XName.Get(targetAttribute)) == null && subNode != null)
            {
                // Unlike the XmlNode version, the child element is kept, so the value ends up in
                // both places.
                element.SetAttributeValue(targetAttribute, subNode.Value);
            }
        }

        public static void SetOrAddAttribute(this XmlNode node, string name, string value)
        {
            var attribute = node?.Attributes?[name];

            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(name);
                node.Attributes.Append(attribute);
            }
            // A null or empty value leaves the attribute as it is, so a newly created attribute
            // stays empty.
            if (!value.IsNullOrEmpty())
                attribute.Value = value;
        }
    }
}
