using UnityEngine;

namespace RalmeTor.Studio.SerializerV8
{
    /// <summary>
    /// A component serializer as the scene serializer and the recorder call it, whatever the type
    /// of the component it reads and writes (see ComponentSerializer&lt;T&gt;).
    /// </summary>
    public interface IComponentSerializer
    {
        /// <summary>The type of the component this serializer reads and writes.</summary>
        System.Type Type();
        /// <summary>True when one instance of the component stands for the whole scene.</summary>
        bool IsSingleton();
        int Size(Component value);
        int Serialize(byte[] dest, Component value, int offset);
        /// <summary>Puts the component on the object before it is read; returns the bytes read.</summary>
        int Create(byte[] src, GameObject value, int offset);
        int Deserialize(byte[] src, Component value, int offset);
    }
}
