/*
 * Serializes robot_slot as a two-element MessagePack array, name followed by position, with the
 * position encoded by xde_displacementd. The byte-array methods return byte counts measured from
 * offset, and the stream methods go through the registry. Every path relies on that same field
 * order.
 */
using xde_types;

namespace xde_types.robots
{
    public class  xde_robot_slot : almedor.serialization.msgpack.ISerializer<robot_slot>
    {
        public static int size(ref robot_slot  _value) {
            int _size = 0;
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
            _size += xde_string.size(ref _value.name);
            _size += xde_displacementd.size(ref _value.position);
            return _size;
        }

        public static int serialize(byte[] dest, robot_slot  value, int offset) {
            int ioffset = 0;
            // The header count of 2 must match the number of fields written below and counted in
            // size.
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + ioffset);
            ioffset += xde_string.serialize(dest, value.name, offset + ioffset);
            ioffset += xde_displacementd.serialize(dest, value.position, offset + ioffset);
            return ioffset;
        }

        public static int deserialize(byte[] src, ref robot_slot _value, int offset) {
            int ioffset = 0;
            int tmp_size = 0;
            // The count read into tmp_size is not checked; exactly two fields are read.
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + ioffset, ref tmp_size);
            ioffset += xde_string.deserialize(src, ref _value.name, offset + ioffset);
            ioffset += xde_displacementd.deserialize(src, ref _value.position, offset + ioffset);
            return ioffset;
        }

        /// <summary>
        /// Fixed size only when both the name and the position serializers are fixed size.
        /// </summary>
        public static bool fixedSize {
            get {
                if (!xde_string.fixedSize) {
                    return false;
                }
                if (!xde_displacementd.fixedSize) {
                    return false;
                }
                return true;
            }
        }

        public static robot_slot default_value() {
            return new robot_slot()
                    { name = xde_string.default_value(), position = xde_displacementd.default_value() };
        }

        public static robot_slot random_value() {
            return new robot_slot()
                    { name = xde_string.random_value(), position = xde_displacementd.random_value() };
        }

        public void Write(System.IO.Stream dest, robot_slot value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
            almedor.serialization.msgpack.Registry.Write(dest, value.name);
            almedor.serialization.msgpack.Registry.Write(dest, value.position);
        }

        /// <summary>
        /// Reads into the fields of value in place; the header count is discarded.
        /// </summary>
        public void Read(System.IO.Stream src, ref robot_slot value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read(src, ref value.name);
            almedor.serialization.msgpack.Registry.Read(src, ref value.position);
        }
        /// <summary>
        /// Instance wrapper that exposes the static default through the interface.
        /// </summary>
        public robot_slot DefaultValue() {
            return default_value();
        }
    }
}
