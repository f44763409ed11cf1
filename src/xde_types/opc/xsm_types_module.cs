/*
 * Defines the opc_id_type enum, which marks an OPC id as numeric or string, and its serializer.
 * The serializer stores the enum as its int value through xde_int, so sizes and bytes match an
 * int's.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.opc
{
    public enum opc_id_type : int { NUMERIC = 0, STRING = 1 };

    public class xde_opc_id_type : ISerializer<opc_id_type>
    {
        public static int size(ref opc_id_type value) { int f = (int)value; return xde_int.size(ref f); }
        public static bool fixedSize { get { return xde_int.fixedSize; } }
        public static int serialize(byte[] dest, opc_id_type value, int offset) { return xde_int.serialize(dest, (int)value, offset); }
        /// <summary>
        /// Reads an int and casts it. A value other than 0 or 1 becomes an unnamed enum value, not
        /// an error.
        /// </summary>
        public static int deserialize(byte[] src, ref opc_id_type value, int offset) { int f = 0; int ret = xde_int.deserialize(src, ref f, offset); value = (opc_id_type)f; return ret; }
        public void Write(Stream dest, opc_id_type value) { Registry.WriteEnum(dest, value); }
        public void Read(Stream src, ref opc_id_type value) { Registry.ReadEnum(src, ref value); }
        public opc_id_type DefaultValue() { return default_value(); }
        public static opc_id_type default_value() { return opc_id_type.NUMERIC; }
        public static opc_id_type random_value()
        {
            return opc_id_type.STRING;
        }
    }
}
