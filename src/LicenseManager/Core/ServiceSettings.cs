/*
 * XML-serializable license service settings: tag maps to the name attribute, mode defaults to -1
 * (Undefined), and isValid requires server and port to differ from empty.
 */
using System.Xml.Serialization;

namespace LicenseManager.Core
{
    public struct ServiceSettings
    {
        [XmlAttribute("name")]
        public string tag;
        public string server;
        public string port;
        public int mode;

        public ServiceSettings(string p_tag)
        {
            tag = p_tag;
            server = string.Empty;
            port = string.Empty;
            mode = -1;
        }

        public bool isValid()
        {
            return server != string.Empty && port != string.Empty;
        }
    }
}
