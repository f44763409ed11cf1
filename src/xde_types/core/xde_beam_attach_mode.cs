/*
 * Serializes the beam_attach_mode enum as its int value through xde_int, both to a byte array at
 * an offset and to a Stream through the Registry, and supplies a default and a sample value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.core
{
public class xde_beam_attach_mode : ISerializer<beam_attach_mode>
{
    public static int size(ref beam_attach_mode value)
    {
        int s = (int) value;
        return xde_int.size(ref s);
    }

    public static bool fixedSize
    {
        get { return xde_int.fixedSize; }
    }

    public static int serialize(byte[] dest, beam_attach_mode value, int offset)
    {
        return xde_int.serialize(dest, (int) value, offset);
    }

    /// <summary>
    /// Casts whatever int is read, so an int with no named member still comes back without error.
    /// Returns the byte count reported by xde_int.
    /// </summary>
    public static int deserialize(byte[] src, ref beam_attach_mode value, int offset)
    {
        int s = 0;
        int l = xde_int.deserialize(src, ref s, offset);
        value = (beam_attach_mode) s;
        return l;
    }

    public void Write(Stream dest, beam_attach_mode value)
    {
        Registry.WriteEnum<beam_attach_mode>(dest, value);
    }

    public void Read(Stream src, ref beam_attach_mode value)
    {
        Registry.ReadEnum<beam_attach_mode>(src, ref value);
    }

    public beam_attach_mode DefaultValue()
    {
        return default_value();
    }

    public static beam_attach_mode default_value()
    {
        return beam_attach_mode.start_node;
    }

    /// <summary>
    /// Returns the fixed member end_node, which differs from the default start_node.
    /// </summary>
    public static beam_attach_mode random_value()
    {
        return beam_attach_mode.end_node;
    }
}
} // namespace xde_types.core
