/*
 * Loads and saves objects of any type as XML files through XmlSerializer. LoadXml reads with DTD
 * processing prohibited and no resolver, so a document containing a DTD throws instead of being
 * parsed. SaveXml creates or overwrites the file at the given path.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LicenseManager.Data
{
    public class DataAccess
    {
        public T LoadXml<T>(string p_filePath)
        {
            // generic serializer
            XmlSerializer x = new XmlSerializer(typeof(T));
            T rawInst;
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (StreamReader sr = new StreamReader(p_filePath))
            using (XmlReader reader = XmlReader.Create(sr, settings))
            {
                rawInst = (T)x.Deserialize(reader);
            }
            return rawInst;
        }

        public void SaveXml<T>(T p_rawObj, string p_filePath)
        {
            // generic serializer
            XmlSerializer x = new XmlSerializer(typeof(T));
            using (StreamWriter sw = new StreamWriter(p_filePath))
            {
                x.Serialize(sw, p_rawObj);
            }
        }
    }
}
