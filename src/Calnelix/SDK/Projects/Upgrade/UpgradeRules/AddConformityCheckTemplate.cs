/*
 * Rewrites the job-cards config file as raw XML. Each PartXML node gets a Name attribute moved
 * from its gameObjectName property and an ID copied from partName. Each also gets ControlClassId
 * and Value set to "0", and loses checkStatus. A ControlsDefinition block with one default control
 * class and four values is then appended to the root. The file is saved and the cached config
 * object is unloaded. CheckUpgrade returns false, so ProjectUpgrader never keeps this rule.
 */
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using System.Xml;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
	public class AddConformityCheckTemplate : BaseUpgrade
	{
		public override bool CheckUpgrade()
		{
			return false;
		}

		public override void Upgrade()
		{
			var file = _project.GetConfigFileFor<ModuleJobCardsConfigFile>();
			var xml = new XmlDocument();
			// A null XmlResolver stops the reader from resolving external resources referenced by
			// the file.
			using (var xmlTextReader = new XmlTextReader(file) { XmlResolver = null }) {
				xmlTextReader.Read();
				xml.Load(xmlTextReader);
				xmlTextReader.Close();
			}

			// The leading // matches PartXML elements at any depth.
			var xmlnodes = xml.SelectNodes(@"//PartXML");
			foreach (XmlNode xmlNode in xmlnodes) {
				xmlNode.MovePropertyToAtribute("gameObjectName", "Name");
				xmlNode.SetOrAddAttribute("ID", ((XmlElement)xmlNode).GetAttribute("partName"));
			}

			foreach (XmlNode xmlNode in xmlnodes) {
				xmlNode.SetOrAddAttribute("ControlClassId", "0");
				xmlNode.SetOrAddAttribute("Value", "0");
				xmlNode.Attributes.RemoveNamedItem("checkStatus");
			}

			// Added as the last child of the root element.
			xml.DocumentElement.AppendChild(CreateControlsDefinition(xml));
			xml.Save(file);
            _project.UnLoadConfig<ModuleJobCardsConfigFile>();
		}

		private XmlNode CreateControlsDefinition(XmlDocument xmlDoc)
		{
			XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "ControlsDefinition", xmlDoc.NamespaceURI);
			node.AppendChild(
				CreateDefaultControlClassList(xmlDoc));
			return node;
		}

		private XmlNode CreateDefaultControlClassList(XmlDocument xmlDoc)
		{
			XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "ControlClassList", xmlDoc.NamespaceURI);
			node.AppendChild(CreateDefaultControlClass(xmlDoc));
			return node;
		}
		private XmlNode CreateDefaultControlClass(XmlDocument xmlDoc)
		{
			XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "ControlClass", xmlDoc.NamespaceURI);
			node.SetOrAddAttribute("Id", "0");
			node.SetOrAddAttribute("Name", "Standard Control");
			node.SetOrAddAttribute("DefaultValueId", "0");
			// These ids point into ClassValues: 0 is UNCHECKED, 3 is VALID and 2 is MISTAKE.
			node.SetOrAddAttribute("ValidValueId", "3");
			node.SetOrAddAttribute("InvalidValueId", "2");
			node.SetOrAddAttribute("AutoControlClass", "");
			node.AppendChild(CreateDefaultControlClassValues(xmlDoc));
			return node;

		}

		private XmlNode CreateDefaultControlClassValues(XmlDocument xmlDoc)
		{
			XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "ClassValues", xmlDoc.NamespaceURI);
			node.AppendChild(CreateDefaultControlClassValue(xmlDoc, "0", "UNCHECKED", "#ffffffff"));
			node.AppendChild(CreateDefaultControlClassValue(xmlDoc, "1", "MISSING", "#36acefff"));
			node.AppendChild(CreateDefaultControlClassValue(xmlDoc, "2", "MISTAKE", "#ef6236ff"));
			node.AppendChild(CreateDefaultControlClassValue(xmlDoc, "3", "VALID", "#b4ef36ff"));
			return node;
		}

		private XmlNode CreateDefaultControlClassValue(XmlDocument xmlDoc, string id, string name, string color)
		{
			XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "Value", xmlDoc.NamespaceURI);
			node.SetOrAddAttribute("Id", id);
			node.SetOrAddAttribute("Name", name);
			node.SetOrAddAttribute("HexaColor", color);
			return node;
		}
	}
}
