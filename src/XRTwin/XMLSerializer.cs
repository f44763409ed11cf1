/*
 * Serializes any object to an XML string through XmlSerializer and StringWriterANSI, so the
 * declaration names ISO-8859-1; Serialize and Serialise do the same work.
 */
using System.Linq;
using System.Xml.Serialization;

namespace XRTwin
{
    internal static class XMLSerializer
    {
        public static string Serialize<T>(T pFile)
        {
            using (var stringWriter = new StringWriterANSI())
            {
                var reqserializer = new XmlSerializer(typeof(T));
                reqserializer.Serialize(stringWriter, pFile);
                return stringWriter.ToString();
            }
        }

        public static string Serialise<T>(T pFile)
        {
            using (var stringWriter = new StringWriterANSI())
            {
                var reqserializer = new XmlSerializer(typeof(T));
                reqserializer.Serialize(stringWriter, pFile);
                return stringWriter.ToString();
            }
        }

        public static string[] RemoveAt(string[] pStrtab, int pIndex)
        {
            // Returns a new array without the element at pIndex, e.g. [a,b,c] with 1 gives [a,c];
            // an out-of-range index gives an equal copy.
            return pStrtab = pStrtab.Where((pStr, i) => i != pIndex).ToArray();
        }
    }
}
