/*
 * Serializes the beam_configuration enum as its int value through xde_int for byte arrays, and
 * through Registry.WriteEnum and ReadEnum for Streams, and supplies fixed default and sample
 * values.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.core
{
public class xde_beam_configuration : ISerializer<beam_configuration>
{
    /// <summary>
    /// The length is whatever xde_int reports for the underlying int, and fixedSize likewise
    /// follows xde_int.
    /// </summary>
    public static int size(ref beam_configuration value)
    {
        int s = (int) value;
        return xde_int.size(ref s);
    }

    public static bool fixedSize
    {
        get { return xde_int.fixedSize; }
    }

    public static int serialize(byte[] dest, beam_configuration value, int offset)
    {
        return xde_int.serialize(dest, (int) value, offset);
    }

    /// <summary>
    /// Any int read is cast to the enum unchecked, and the returned count is xde_int's bytes
    /// consumed.
    /// </summary>
    public static int deserialize(byte[] src, ref beam_configuration value, int offset)
    {
        int s = 0;
        int l = xde_int.deserialize(src, ref s, offset);
        value = (beam_configuration) s;
        return l;
    }

    public void Write(Stream dest, beam_configuration value)
    {
        Registry.WriteEnum<beam_configuration>(dest, value);
    }

    public void Read(Stream src, ref beam_configuration value)
    {
        Registry.ReadEnum<beam_configuration>(src, ref value);
    }

    public beam_configuration DefaultValue()
    {
        return default_value();
    }

    /// <summary>
    /// The default is straight, while random_value returns displacements, so the two differ.
    /// </summary>
    public static beam_configuration default_value()
    {
        return beam_configuration.straight;
    }

    public static beam_configuration random_value()
    {
        return beam_configuration.displacements;
    }
}
} // namespace xde_types.core
