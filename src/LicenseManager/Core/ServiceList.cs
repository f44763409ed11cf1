using System.Collections.Generic;
using System.Xml.Serialization;

namespace LicenseManager.Core
{
    /// <summary>
    /// Centralise all licenses knowned
    /// </summary>
    [XmlRootAttribute("ZENRENIX")]
    internal class ServiceList
    {
        /// <summary>
        /// Each licence name is serialised as its own License element under the ZENRENIX root.
        /// </summary>
        [XmlElementAttribute("License")]
        public List<string> serviceInitialized = new List<string>();
    }
}
