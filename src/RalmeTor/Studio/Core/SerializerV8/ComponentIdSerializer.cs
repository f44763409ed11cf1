using UnityEngine;
using xde_types;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// A reference to a component, written as the instance id of its GameObject (-1 for none) and
    /// read back through SceneSerializer.oldUidToNewGO, so the object it names must have been read.
    /// </summary>
    public static class ComponentIdSerializer
    {
        static int Id(Component value)
        {
            return value != null ? value.gameObject.GetInstanceID() : -1;
        }

        public static int Size<T>(T value) where T : Component
        {
            int id = Id(value);
            return xde_int.size(ref id);
        }

        public static int Serialize<T>(byte[] dest, T value, int offset) where T : Component
        {
            return xde_int.serialize(dest, Id(value), offset);
        }

        /// <summary>
        /// -1 sets the reference to none. An id of no object read, or of an object without the
        /// component, leaves the reference as it is and logs missingMessage unless it is null.
        /// </summary>
        public static int Deserialize<T>(byte[] src, ref T value, int offset, string missingMessage = "") where T : Component
        {
            int id = -1;
            int read = xde_int.deserialize(src, ref id, offset);
            if (id == -1)
            {
                value = null;
                return read;
            }
            GameObject go;
            T found = SceneSerializer.oldUidToNewGO.TryGetValue(id, out go) && go != null ? go.GetComponent<T>() : null;
            if (found != null)
                value = found;
            else if (missingMessage != null)
                Debug.LogWarning((missingMessage.Length > 0 ? missingMessage : "Missing reference") + ": no " + typeof(T).Name + " for id " + id);
            return read;
        }
    }
}
