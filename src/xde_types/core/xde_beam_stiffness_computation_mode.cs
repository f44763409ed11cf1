/*
 * Serializes the beam_stiffness_computation_mode enum as its int value. The byte-array methods
 * delegate size, fixedSize, serialize and deserialize to xde_int, while the Stream methods use
 * Registry.WriteEnum and ReadEnum. It also supplies fixed default and sample values.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.core
{
public class xde_beam_stiffness_computation_mode : ISerializer<beam_stiffness_computation_mode>
{
    public static int size(ref beam_stiffness_computation_mode value)
    {
        int s = (int) value;
        return xde_int.size(ref s);
    }

    public static bool fixedSize
    {
        get { return xde_int.fixedSize; }
    }

    public static int serialize(byte[] dest, beam_stiffness_computation_mode value, int offset)
    {
        return xde_int.serialize(dest, (int) value, offset);
    }

    /// <summary>
    /// Reads an int and casts it unchecked, so a value with no named member is returned as is. The
    /// result is xde_int's bytes consumed.
    /// </summary>
    public static int deserialize(byte[] src, ref beam_stiffness_computation_mode value, int offset)
    {
        int s = 0;
        int l = xde_int.deserialize(src, ref s, offset);
        value = (beam_stiffness_computation_mode) s;
        return l;
    }

    public void Write(Stream dest, beam_stiffness_computation_mode value)
    {
        Registry.WriteEnum<beam_stiffness_computation_mode>(dest, value);
    }

    public void Read(Stream src, ref beam_stiffness_computation_mode value)
    {
        Registry.ReadEnum<beam_stiffness_computation_mode>(src, ref value);
    }

    public beam_stiffness_computation_mode DefaultValue()
    {
        return default_value();
    }

    /// <summary>
    /// The default is material_layers, while random_value returns user_defined_diagonal, so tests
    /// built on the two get distinct values.
    /// </summary>
    public static beam_stiffness_computation_mode default_value()
    {
        return beam_stiffness_computation_mode.material_layers;
    }

    public static beam_stiffness_computation_mode random_value()
    {
        return beam_stiffness_computation_mode.user_defined_diagonal;
    }
}
} // namespace xde_types.core
