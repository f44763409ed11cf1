/*
 * Serializes robot_slots, whose single member is a list of robot_slot, as an array of one that
 * holds the element array. size, serialize and deserialize all agree on that nesting. deserialize
 * decodes into the existing list where it can, creating the list when it is null and growing it
 * when its capacity is too small.
 */
using xde_types;

namespace xde_types.robots
{
    public class  xde_robot_slots : almedor.serialization.msgpack.ISerializer<robot_slots>
    {
        public static int size(ref robot_slots  _value) {
            int _size = 0;
            _size += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
            if (_value.data != null) {
                // The element array header is sized from Count, not Capacity.
                _size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
                if (_value.data.Count>0) {
                    // Fixed-size elements allow a single size call; for example, 3 slots of 30
                    // bytes each count as 90.
                    if (xde_robot_slot.fixedSize) {
                        {
                            robot_slot val=_value.data[0];
                            _size += _value.data.Count * xde_robot_slot.size(ref val);
                        }
                    } else {
                        for ( int _i0 = 0 ; _i0 < _value.data.Count ; _i0 ++ ) {
                            robot_slot val=_value.data[_i0];
                            _size += xde_robot_slot.size(ref val);
                        }
                    }
                }
            }
            return _size;
        }

        public static int serialize(byte[] dest, robot_slots  value, int offset) {
            int ioffset = 0;
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + ioffset);
            // data must be non-null here; size allows null, but this line reads Count.
            ioffset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.data.Count, offset + ioffset);
            for ( int _i0 = 0 ; _i0 < value.data.Count ; _i0 ++ ) {
                ioffset += xde_robot_slot.serialize(dest, value.data[_i0], offset + ioffset);
            }
            return ioffset;
        }

        public static int deserialize(byte[] src, ref robot_slots _value, int offset) {
            int ioffset = 0;
            int tmp_size = 0;
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + ioffset, ref tmp_size);
            int data_size = 0;
            ioffset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + ioffset, ref data_size);
            // A new list gets capacity data_size, with every slot set to a default before
            // decoding.
            if (_value.data == null) {
                _value.data = new global::XSMList<robot_slot>(data_size);
                for (int _i0 = 0; _i0 < data_size; _i0++) {
                    _value.data[_i0] = xde_robot_slot.default_value();
                }
            } else if (_value.data.Capacity < data_size) {
                int old_size = _value.data.Capacity;
                _value.data.Capacity = data_size;
                for (int _i0 = old_size; _i0 < data_size; _i0++) {
                    _value.data[_i0] = xde_robot_slot.default_value();
                }
            }
            // Count is set before decoding so the loop covers exactly data_size entries.
            _value.data.Count = data_size;
            for ( int data_index = 0 ; data_index < data_size ; data_index ++ ) {
                // Decodes by ref into Data, so each robot_slot is updated in place.
                ioffset += xde_robot_slot.deserialize(src, ref _value.data.Data[data_index], offset + ioffset);
            }
            return ioffset;
        }

        /// <summary>
        /// Always false, because the list length varies.
        /// </summary>
        public static bool fixedSize {
            get {
                return false;
            }
        }

        public static robot_slots default_value() {
            return new robot_slots()
                    { data = new global::XSMList<robot_slot>()};
        }

        /// <summary>
        /// Always builds three random slots.
        /// </summary>
        public static robot_slots random_value() {
            robot_slots value = new robot_slots();
            int value_size = 3;
            value.data = new global::XSMList<robot_slot>(value_size);
            for (int _i0 = 0; _i0 < value_size; _i0++) {
                value.data.Add(xde_robot_slot.random_value());
            }
            return value;
        }

        public void Write(System.IO.Stream dest, robot_slots value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
            // Writes the outer header of one, then the list through the registry, mirroring Read
            // below.
            almedor.serialization.msgpack.Registry.Write(dest, value.data);
        }

        public void Read(System.IO.Stream src, ref robot_slots value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read(src, ref value.data);
        }
        public robot_slots DefaultValue() {
            return default_value();
        }
    }
}
