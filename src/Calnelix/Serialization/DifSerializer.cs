using System.IO;

namespace Calnelix.Serialization
{
    /// <summary>
    /// Serialize and DeSerialize objects from and to the filesystem using the Google Protobuf framework
    /// </summary>
    public class DifSerializer
    {
        /// <summary>
        /// Serialize an object to the file fileName
        /// </summary>
        /// <param name="src">Object to be serialized</param>
        /// <param name="fileName">Path to save the file to</param>
        public static void Serialize(object src, string fileName)
        {
            // File.Create overwrites an existing file of the same name.
            using (var f = File.Create(fileName))
            {
                ProtoBuf.Serializer.Serialize(f, src);
            }
        }

        /// <summary>
        /// De-serialize a file to an object or type T
        /// </summary>
        /// <param name="fileName">Path to file to be loaded/deserialized</param>
        /// <returns>De-serialized object</returns>
        public static T Deserialize<T>(string fileName)
        {
            using (var f = File.OpenRead(fileName))
            {
                // File.OpenRead throws if the file is missing. The whole file is read as one
                // message of type T, matching what Serialize writes, with no length prefix.
                return ProtoBuf.Serializer.Deserialize<T>(f);
            }
        }
    }
}
