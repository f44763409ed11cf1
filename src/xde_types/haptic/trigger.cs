using System;
using System.IO;

using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;

namespace xde_types.haptic
{
public enum trigger_input {
    ADDITIONAL_AXIS = 0, ANALOGIC_INPUT = 1, ADC_INPUT = 2
}

    
/// <summary>
/// Encodes the enum as its plain int value, e.g. ADC_INPUT travels as 2.
/// </summary>
public class xde_trigger_input : ISerializer <trigger_input>
{
    /// return the computed size of the data
    public static System.Int32 size(ref trigger_input value)
    {
        System.Int32 value_int = (System.Int32)value;
        return (System.Int32)xde_int.size(ref value_int);
    }
    /// get if the size of the data is the same as a it's not a dynamic type (string...)
    public static bool fixedSize { get { return xde_int.fixedSize; } }

    /// write data to the dest
    public static System.Int32 serialize(System.Byte[] dest, trigger_input value, System.Int32 offset)
    {
        return (System.Int32)xde_int.serialize(dest, (System.Int32)value, offset);
    }
    /// read data from the src
    public static System.Int32 deserialize(System.Byte[] src, ref trigger_input value, System.Int32 offset)
    {
        System.Int32 valuetmp = 0;
        System.Int32 n_index = (System.Int32)xde_int.deserialize(src, ref valuetmp, offset);
        // The cast does not check range, so an unknown int yields an undefined enum value.
        value = (trigger_input)valuetmp;
        return n_index;
    }

    public void Write (System.IO.Stream dest, trigger_input value)
    {
        Registry.WriteEnum<trigger_input>(dest, value);
    }
    public void Read (System.IO.Stream src, ref trigger_input value)
    {
        Registry.ReadEnum<trigger_input>(src, ref value);
    }

    public trigger_input DefaultValue()
    {
        return default_value();
    }
    public static trigger_input default_value()
    {
        return trigger_input.ADDITIONAL_AXIS;
    }
    public static trigger_input random_value()
    {
        return trigger_input.ANALOGIC_INPUT;
    }
}

}
