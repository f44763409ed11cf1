/*
 * Maps controller_mode to and from its int value. The buffer functions use xde_int and the streams
 * use Registry's enum helpers. fixedSize mirrors xde_int, and the default is disp (0).
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.human
{
    public class xde_controller_mode : ISerializer<controller_mode>
    {
        public static int size(ref controller_mode value)
        {
            var _value = ((int)value); return xde_int.size(ref _value);
        }
        public static bool fixedSize
        { get { return xde_int.fixedSize; } }
        public static int serialize(byte[] dest, controller_mode value, int offset)
        { return xde_int.serialize(dest, ((int)value), offset); }
        public static int deserialize(byte[] src, ref controller_mode value, int offset)
        {
            int _value = 0;
            // deserialize returns the byte count from xde_int, not the mode. The decoded int is
            // cast to controller_mode without range checking, so for example 7 yields an undefined
            // mode value.
            int l = xde_int.deserialize(src, ref _value, offset);
            value = ((controller_mode)_value);
            return l;
        }

        public void Write(Stream dest, controller_mode value)
        { Registry.WriteEnum(dest, value); }
        public void Read(Stream src, ref controller_mode value)
        { Registry.ReadEnum(src, ref value); }

        public controller_mode DefaultValue()
        { return default_value(); }

        public static controller_mode default_value()
        { return controller_mode.disp; }

        public static controller_mode random_value()
        { return controller_mode.pos; }
    }
}
