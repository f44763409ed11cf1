/*
 * Serializes robot_body_parameter as a five-element MessagePack array of frozen, initialPosition,
 * locked_joint, segment and trimmed, in that fixed order. The static size, serialize and
 * deserialize work on byte arrays at an offset and return byte counts, while the instance Write
 * and Read work on streams through the registry. All of these must keep the same field order,
 * because fields are matched by position only. default_value and random_value build a value field
 * by field from each member's own serializer.
 */
using xde_types;

namespace xde_types.robots
{
    public class  xde_robot_body_parameter : almedor.serialization.msgpack.ISerializer<robot_body_parameter>
    {
        /// <summary>
        /// The header for five elements plus each field's encoded size; serialize writes exactly
        /// this many bytes.
        /// </summary>
        public static int size(ref robot_body_parameter  _value) {
            int _size = 0;
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(5);
            _size += xde_bool.size(ref _value.frozen);
            _size += xde_vector_double.size(ref _value.initialPosition);
            _size += xde_bool.size(ref _value.locked_joint);
            _size += xde_string.size(ref _value.segment);
            _size += xde_bool.size(ref _value.trimmed);
            return _size;
        }

        public static int serialize(byte[] dest, robot_body_parameter  value, int offset) {
            // ioffset is relative to offset, so the value returned is the number of bytes written.
            int ioffset = 0;
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 5, offset + ioffset);
            ioffset += xde_bool.serialize(dest, value.frozen, offset + ioffset);
            ioffset += xde_vector_double.serialize(dest, value.initialPosition, offset + ioffset);
            ioffset += xde_bool.serialize(dest, value.locked_joint, offset + ioffset);
            ioffset += xde_string.serialize(dest, value.segment, offset + ioffset);
            ioffset += xde_bool.serialize(dest, value.trimmed, offset + ioffset);
            return ioffset;
        }

        public static int deserialize(byte[] src, ref robot_body_parameter _value, int offset) {
            int ioffset = 0;
            int tmp_size = 0;
            // The element count read into tmp_size is not compared with five; five fields are read
            // regardless.
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + ioffset, ref tmp_size);
            ioffset += xde_bool.deserialize(src, ref _value.frozen, offset + ioffset);
            ioffset += xde_vector_double.deserialize(src, ref _value.initialPosition, offset + ioffset);
            ioffset += xde_bool.deserialize(src, ref _value.locked_joint, offset + ioffset);
            ioffset += xde_string.deserialize(src, ref _value.segment, offset + ioffset);
            ioffset += xde_bool.deserialize(src, ref _value.trimmed, offset + ioffset);
            return ioffset;
        }

        /// <summary>
        /// True only if every field's serializer reports a fixed size; a single variable-size
        /// member makes the whole struct variable. xde_bool is tested once for each bool field.
        /// </summary>
        public static bool fixedSize {
            get {
                if (!xde_bool.fixedSize) {
                    return false;
                }
                if (!xde_vector_double.fixedSize) {
                    return false;
                }
                if (!xde_bool.fixedSize) {
                    return false;
                }
                if (!xde_string.fixedSize) {
                    return false;
                }
                if (!xde_bool.fixedSize) {
                    return false;
                }
                return true;
            }
        }

        public static robot_body_parameter default_value() {
            return new robot_body_parameter()
                    { frozen = xde_bool.default_value(), initialPosition = xde_vector_double.default_value(), locked_joint = xde_bool.default_value(), segment = xde_string.default_value(), trimmed = xde_bool.default_value() };
        }

        public static robot_body_parameter random_value() {
            return new robot_body_parameter()
                    { frozen = xde_bool.random_value(), initialPosition = xde_vector_double.random_value(), locked_joint = xde_bool.random_value(), segment = xde_string.random_value(), trimmed = xde_bool.random_value() };
        }

        /// <summary>
        /// Stream counterpart of serialize: the array header, then each field dispatched through
        /// the registry by its type.
        /// </summary>
        public void Write(System.IO.Stream dest, robot_body_parameter value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(5, dest);
            almedor.serialization.msgpack.Registry.Write(dest, value.frozen);
            almedor.serialization.msgpack.Registry.Write(dest, value.initialPosition);
            almedor.serialization.msgpack.Registry.Write(dest, value.locked_joint);
            almedor.serialization.msgpack.Registry.Write(dest, value.segment);
            almedor.serialization.msgpack.Registry.Write(dest, value.trimmed);
        }

        /// <summary>
        /// Reads fields into value in place; the count in the array header is discarded.
        /// </summary>
        public void Read(System.IO.Stream src, ref robot_body_parameter value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read(src, ref value.frozen);
            almedor.serialization.msgpack.Registry.Read(src, ref value.initialPosition);
            almedor.serialization.msgpack.Registry.Read(src, ref value.locked_joint);
            almedor.serialization.msgpack.Registry.Read(src, ref value.segment);
            almedor.serialization.msgpack.Registry.Read(src, ref value.trimmed);
        }
        /// <summary>
        /// Instance wrapper that lets the serializer interface reach the static default.
        /// </summary>
        public robot_body_parameter DefaultValue() {
            return default_value();
        }
    }
}
