/*
 * Serializes morpho_parameters_generator as a plain int. The buffer methods cast and forward to
 * xde_int, and the stream methods use Registry.WriteEnum and ReadEnum. DefaultValue returns basic
 * through the static default_value, so the interface path and the static path agree.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.human
{
    public class xde_morpho_parameters_generator : ISerializer<morpho_parameters_generator>
    {
        public static int size(ref morpho_parameters_generator value)
        {
            var _value = ((int)value); return xde_int.size(ref _value);
        }
        public static bool fixedSize
        { get { return xde_int.fixedSize; } }
        public static int serialize(byte[] dest, morpho_parameters_generator value, int offset)
        { return xde_int.serialize(dest, ((int)value), offset); }
        public static int deserialize(byte[] src, ref morpho_parameters_generator value, int offset)
        {
            int _value = 0;
            // The returned length l lets a caller reading at offset move past the integer. For
            // example, if xde_int encoded it in one byte at offset 10, the caller would continue
            // at offset 11.
            int l = xde_int.deserialize(src, ref _value, offset);
            value = ((morpho_parameters_generator)_value);
            return l;
        }

        public void Write(Stream dest, morpho_parameters_generator value)
        { Registry.WriteEnum(dest, value); }
        public void Read(Stream src, ref morpho_parameters_generator value)
        { Registry.ReadEnum(src, ref value); }

        public morpho_parameters_generator DefaultValue()
        { return default_value(); }

        public static morpho_parameters_generator default_value()
        { return morpho_parameters_generator.basic; }

        public static morpho_parameters_generator random_value()
        { return morpho_parameters_generator.intern; }
    }
}
