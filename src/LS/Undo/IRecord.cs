using System.IO;

namespace LS.Undo
{
    /// <summary>
    /// One step of the undo history. The registered undo, redo and removal actions of its type act
    /// on it.
    /// </summary>
    public interface IRecord
    {
        void Serialize(Stream p_stream, BinaryWriter p_writer);
        void Deserialize(Stream p_stream, BinaryReader p_reader);
    }
}
