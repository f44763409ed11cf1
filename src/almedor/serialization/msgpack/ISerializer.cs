using System.IO;

namespace almedor.serialization.msgpack
{
    /// <summary>
    /// Stream form of a msgpack serializer, as Registry keeps one per type: Write encodes a value,
    /// Read decodes into an existing one, DefaultValue gives the value a read starts from.
    /// </summary>
    public interface ISerializer<T>
    {
        void Write(Stream dest, T value);
        void Read(Stream src, ref T value);
        T DefaultValue();
    }
}
