using System;
using System.IO;

using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;

namespace xde_types.haptic
{
public enum button_mode {
    NONE = 0, DEFAULT = 1, ADVANCED = 2
}

    
/// <summary>
/// Encodes the enum as its int value, e.g. ADVANCED travels as 2.
/// </summary>
public class xde_button_mode : ISerializer <button_mode>
{
    /// return the computed size of the data
    public static System.Int32 size(ref button_mode value)
    {
        System.Int32 value_int = (System.Int32)value;
        return (System.Int32)xde_int.size(ref value_int);
    }
    /// get if the size of the data is the same as a it's not a dynamic type (string...)
    public static bool fixedSize { get { return xde_int.fixedSize; } }

    /// write data to the dest
    public static System.Int32 serialize(System.Byte[] dest, button_mode value, System.Int32 offset)
    {
        return (System.Int32)xde_int.serialize(dest, (System.Int32)value, offset);
    }
    /// read data from the src
    public static System.Int32 deserialize(System.Byte[] src, ref button_mode value, System.Int32 offset)
    {
        System.Int32 valuetmp = 0;
        System.Int32 n_index = (System.Int32)xde_int.deserialize(src, ref valuetmp, offset);
        // Any int is accepted by the cast, including values outside the declared members.
        value = (button_mode)valuetmp;
        return n_index;
    }

    public void Write (System.IO.Stream dest, button_mode value)
    {
        Registry.WriteEnum<button_mode>(dest, value);
    }
    public void Read (System.IO.Stream src, ref button_mode value)
    {
        Registry.ReadEnum<button_mode>(src, ref value);
    }

    public button_mode DefaultValue()
    {
        return default_value();
    }
    /// <summary>
    /// NONE, value 0, matches the enum's default(button_mode).
    /// </summary>
    public static button_mode default_value()
    {
        return button_mode.NONE;
    }
    public static button_mode random_value()
    {
        return button_mode.DEFAULT;
    }
}

}
