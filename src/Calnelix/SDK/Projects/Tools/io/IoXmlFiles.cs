/*
 * Saves and loads objects of any type parameter, as XML through XmlSerializer or as binary through
 * BinaryFormatter. Writing XML takes one of two paths: a plain StreamWriter, or, when
 * removeXmlInfo is set, an indented XmlWriter with no declaration and no namespace declarations.
 * Reading XML from a file opens it for shared read and hands the stream to ReadFromStream, which
 * does the deserialisation. The binary reader routes type resolution through a FileTypesBinder
 * built for the requested type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using System.Xml.Serialization;
using Calnelix.Serialization;


namespace Calnelix.SDK.Projects.Tools.io
{
	public class IOXmlFiles
	{
		public static void WriteTofile<T>(T iInstance, string iFilePath, bool removeXmlInfo=false)
		{
            if (removeXmlInfo)
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = removeXmlInfo;
                // Entitize writes newline characters in values as character references, so a
                // normalising reader does not rewrite them.
                settings.NewLineHandling = NewLineHandling.Entitize;

                // Remove Xml Namespaces
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add("", "");

                XmlSerializer serializer = new XmlSerializer(typeof(T));

                using (XmlWriter writer = XmlWriter.Create(iFilePath, settings))
                {
                    serializer.Serialize(writer, iInstance, ns);
                    writer.Close();
                }
            }
            else
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // A StreamWriter opened on a path overwrites any existing file.
                using (StreamWriter writer = new StreamWriter(iFilePath))
                {
                    serializer.Serialize(writer, iInstance);
                    writer.Close();
                }
            }
		}

        public static T ReadFromFile<T>(string iFilePath) where T : new()
        {

            T instance = default(T);

            // FileShare.ReadWrite lets the file be read while another handle has it open for
            // writing.
            using (FileStream fs = new FileStream(iFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    instance = ReadFromStream<T>(sr.BaseStream);
                    sr.Close();
                }
                fs.Close();
            }

            return instance;
        }

        /// <summary>
        /// The stream must hold a root element that matches T's XML mapping, or Deserialize throws
        /// InvalidOperationException.
        /// </summary>
        public static T ReadFromStream<T>(Stream iStream) where T : new()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            object instance = serializer.Deserialize(iStream);
            return (T)instance;
        }

        public static void WriteBinaryFile<T>(T iInstance, string iFilePath)
        {
            BinaryFormatter bformatter = new BinaryFormatter();

            using (FileStream fs = new FileStream(iFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                bformatter.Serialize(fs, iInstance);
                fs.Close();
            }
        }

        public static T ReadBinaryFile<T>(string iFilePath)
        {
            T instance = default(T);

            using (FileStream fs = new FileStream(iFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    BinaryFormatter bformatter = new BinaryFormatter();
                    // The binder is set before Deserialize, so every type name in the stream is
                    // resolved through it.
                    bformatter.Binder = new FileTypesBinder(typeof(T));
                    // The cast throws InvalidCastException if the stored root object is not a T.
                    instance = (T)bformatter.Deserialize(fs);
                    sr.Close();
                }
                fs.Close();
            }

            return instance;
        }
    }
}
