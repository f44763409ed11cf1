using UnityEngine;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// Reads and writes one component type as a record of the scene file or of a frame: Size gives
    /// the bytes Serialize writes, and Serialize and Deserialize return the bytes they go through.
    /// </summary>
    public abstract class ComponentSerializer<T> : IComponentSerializer where T : Component
    {
        public abstract int Size(T value);
        public abstract int Serialize(byte[] dest, T value, int offset);
        public abstract int Deserialize(byte[] src, T value, int offset);

        public virtual bool IsSingleton()
        {
            return false;
        }

        /// <summary>
        /// Adds the component unless the object already has one (a component that another one
        /// requires is there already); reads nothing.
        /// </summary>
        public virtual int Create(byte[] src, GameObject value, int offset)
        {
            if (value.GetComponent<T>() == null)
                value.AddComponent<T>();
            return 0;
        }

        public System.Type Type()
        {
            return typeof(T);
        }

        int IComponentSerializer.Size(Component value) { return Size((T)value); }
        int IComponentSerializer.Serialize(byte[] dest, Component value, int offset) { return Serialize(dest, (T)value, offset); }
        int IComponentSerializer.Deserialize(byte[] src, Component value, int offset) { return Deserialize(src, (T)value, offset); }
    }
}
