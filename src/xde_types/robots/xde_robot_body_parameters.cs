/*
 * Serializes robot_body_parameters, whose only member is a list of robot_body_parameter, as a
 * one-element array that holds the element array. Each element is encoded by
 * xde_robot_body_parameter. deserialize decodes into the existing list and its elements in place
 * where it can, creating the list when it is null and growing its capacity only when the incoming
 * count exceeds it.
 */
using xde_types;

namespace xde_types.robots
{
    public class  xde_robot_body_parameters : almedor.serialization.msgpack.ISerializer<robot_body_parameters>
    {
        public static int size(ref robot_body_parameters  _value) {
            int _size = 0;
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            // A null list adds nothing beyond the outer header.
            if (_value.data != null) {
                _size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count>0) {
                    // For fixed-size elements, the first element's size times the count stands for
                    // the whole array; for example, 4 elements of 12 bytes give 48.
                    if (xde_robot_body_parameter.fixedSize) {
                        {
                            robot_body_parameter val=_value.data[0];
                            _size += _value.data.Count * xde_robot_body_parameter.size(ref val);
                        }
                    } else {
                        for ( int _i0 = 0 ; _i0 < _value.data.Count ; _i0 ++ ) {
                            robot_body_parameter val=_value.data[_i0];
                            _size += xde_robot_body_parameter.size(ref val);
                        }
                    }
                }
            }
            return _size;
        }

        public static int serialize(byte[] dest, robot_body_parameters  value, int offset) {
            int ioffset = 0;
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + ioffset);
            // Reads value.data.Count directly, so data must be non-null here even though size
            // allows null.
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset + ioffset);
            for ( int _i0 = 0 ; _i0 < value.data.Count ; _i0 ++ ) {
                ioffset += xde_robot_body_parameter.serialize(dest, value.data[_i0], offset + ioffset);
            }
            return ioffset;
        }

        public static int deserialize(byte[] src, ref robot_body_parameters _value, int offset) {
            int ioffset = 0;
            int tmp_size = 0;
            // Outer one-element header; its count is read but not used.
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + ioffset, ref tmp_size);
            int data_size = 0;
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + ioffset, ref data_size);
            // A missing list is created with capacity data_size and every slot set to a default,
            // so each element exists before it is deserialized by reference.
            if (_value.data == null) {
                _value.data = new global::XSMList<robot_body_parameter>(data_size);
                for (int _i0 = 0; _i0 < data_size; _i0++) {
                    _value.data[_i0] = xde_robot_body_parameter.default_value();
                }
            } else if (_value.data.Capacity < data_size) {
                int old_size = _value.data.Capacity;
                _value.data.Capacity = data_size;
                for (int _i0 = old_size; _i0 < data_size; _i0++) {
                    _value.data[_i0] = xde_robot_body_parameter.default_value();
                }
            }
            // No branch lowers Capacity, so a shorter incoming list only lowers Count.
            _value.data.Count = data_size;
            for ( int data_index = 0 ; data_index < data_size ; data_index ++ ) {
                // Deserializes straight into the backing Data array by ref, so elements are
                // updated in place rather than copied.
                ioffset += xde_robot_body_parameter.deserialize(src, ref _value.data.Data[data_index], offset + ioffset);
            }
            return ioffset;
        }

        /// <summary>
        /// Always false, because the element count varies.
        /// </summary>
        public static bool fixedSize {
            get {
                return false;
            }
        }

        public static robot_body_parameters default_value() {
            return new robot_body_parameters()
                    { data = new global::XSMList<robot_body_parameter>()};
        }

        /// <summary>
        /// Always builds exactly three random elements.
        /// </summary>
        public static robot_body_parameters random_value() {
            robot_body_parameters value = new robot_body_parameters();
            int value_size = 3;
            value.data = new global::XSMList<robot_body_parameter>(value_size);
            for (int _i0 = 0; _i0 < value_size; _i0++) {
                value.data.Add(xde_robot_body_parameter.random_value());
            }
            return value;
        }

        /// <summary>
        /// Writes an outer header of one, then the whole list through the registry.
        /// </summary>
        public void Write(System.IO.Stream dest, robot_body_parameters value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
            almedor.serialization.msgpack.Registry.Write(dest, value.data);
        }

        public void Read(System.IO.Stream src, ref robot_body_parameters value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read(src, ref value.data);
        }
        public robot_body_parameters DefaultValue() {
            return default_value();
        }
    }
}
