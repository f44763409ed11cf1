/*
 * Holds one service's server, port and mode under a tag serialized as the XML "name" attribute;
 * the constructor leaves server and port empty, so isValid fails until both are set.
 */
using System.Xml;
using UnityEngine;

namespace LicenseManager.Core
{
    internal struct ServiceSettings
    {
        [System.Xml.Serialization.XmlAttribute("name")]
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
