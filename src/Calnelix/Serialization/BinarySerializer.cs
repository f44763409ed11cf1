using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Calnelix.Serialization
{
    /// <summary>
    /// Serialize and DeSerialize objects from and to the filesystem using the BinarySerialiser framework
    /// </summary>
    public static class BinarySerializer
    {
        /// <summary>
        /// Returns not null in case of success
        /// </summary>
        /// <typeparam name="T">Type </typeparam>
        /// <param name="filepath">Path to the file</param>
        public static T Deserialize<T>(string filepath) where T: class
        {
            T obj = default(T);

            using (FileStream fs = new FileStream(filepath, FileMode.Open))
            {
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new FileTypesBinder(typeof(T));

                    obj = (formatter.Deserialize(fs)) as T;
                }
                finally
                {
                    fs.Close();
                }
            }

            return obj;
        }
        /// <summary>
        /// Serialise the object "obj" and create a file "filepath"
        /// </summary>
        /// <param name="filepath">Path to the file</param>
        /// <param name="obj">Serializable object</param>
        public static void Serialize(string filepath, object obj)
        {
            using (FileStream fs = new FileStream(filepath, FileMode.Create))
            {
                try
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fs, obj);
                }
                finally
                {
                    fs.Close();
                }
            }
        }
    }
}
