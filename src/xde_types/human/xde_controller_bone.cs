/*
 * Encodes controller_bone as its int value through xde_int for the buffer-based size, serialize
 * and deserialize methods. The Stream Write and Read path goes through Registry's enum helpers
 * instead. Each buffer method returns a byte count that callers add to a running offset.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.human
{
    public class xde_controller_bone : ISerializer<controller_bone>
    {
        public static int size(ref controller_bone value)
        {
            var _value = ((int)value); return xde_int.size(ref _value);
        }
        public static bool fixedSize
        { get { return xde_int.fixedSize; } }
        public static int serialize(byte[] dest, controller_bone value, int offset)
        { return xde_int.serialize(dest, ((int)value), offset); }
        public static int deserialize(byte[] src, ref controller_bone value, int offset)
        {
            int _value = 0;
            // The value is read into a temporary int because the ref parameter is typed as the
            // enum. The int is then cast back without a range check, so a value outside 0..14
            // passes through as an undefined bone.
            int l = xde_int.deserialize(src, ref _value, offset);
            value = ((controller_bone)_value);
            return l;
        }

        public void Write(Stream dest, controller_bone value)
        { Registry.WriteEnum(dest, value); }
        public void Read(Stream src, ref controller_bone value)
        { Registry.ReadEnum(src, ref value); }

        public controller_bone DefaultValue()
        { return default_value(); }

        public static controller_bone default_value()
        { return controller_bone.head; }

        public static controller_bone random_value()
        { return controller_bone.right_hand; }
    }
}
