/*
 * Defines optitrack_frame, which holds a frame id, a timestamp and a list of bodies.
 * xde_optitrack_frame encodes it as a three-entry array ending in a nested array of bodies,
 * handing each body to xde_optitrack_body_data. The byte-array methods return the bytes covered,
 * so offsets chain. deserialize fills an existing frame in place, creating or growing its body
 * list only when needed and reusing the body objects already in it. Write and Read give the same
 * layout over a stream through Registry.
 */
using System;
using System.Linq;
using almedor.serialization.msgpack;
namespace xde_types
{
    public class optitrack_frame
    {
        public int frame_id;
        public float timestamp;
        public XSMList<optitrack_body_data> bodies;
        public override bool Equals(object d)
        {
            // Null or another type gives false; bodies are compared element by element with
            // SequenceEqual.
            return d is optitrack_frame && this.frame_id.Equals(((optitrack_frame)d).frame_id) && this.timestamp.Equals(((optitrack_frame)d).timestamp) && this.bodies.SequenceEqual(((optitrack_frame)d).bodies);
        }
        public override int GetHashCode()
        {
            // XOR of the hash codes of frame_id, timestamp and the bodies list itself.
            return 0 ^ frame_id.GetHashCode() ^ timestamp.GetHashCode() ^ bodies.GetHashCode();
        }
        public static bool operator==(optitrack_frame l, optitrack_frame r)
        {
            if (l as object == null)
                return r as object == null;
            if (r as object == null)
                return false;
            // The same list object, or two null lists, count as equal, and one null list does not;
            // otherwise the bodies are compared element by element.
            return true && l.frame_id == r.frame_id && l.timestamp == r.timestamp && (l.bodies == r.bodies || (l.bodies != null && r.bodies != null && l.bodies.SequenceEqual(r.bodies)));
        }
        public static bool operator!=(optitrack_frame l, optitrack_frame r)
        {
            return !(l == r);
        }
    }
    public class xde_optitrack_frame : ISerializer<optitrack_frame>
    {
        /// <summary>
        /// A header of three, both scalars, then the bodies array header and the bodies; a null
        /// list adds nothing.
        /// </summary>
        public static int size(ref optitrack_frame _value)
        {
            int d = 0;
            d += xsm_headers.headerSize3(3);
            d += xde_int.size(ref _value.frame_id);
            d += xde_float.size(ref _value.timestamp);
            if (_value.bodies != null)
            {
                d += xsm_headers.headerSize3(_value.bodies.Count);
                if (_value.bodies.Count > 0)
                {
                    // When bodies are fixed-size, Count times the first body's size is used; for
                    // example, 3 bodies of 25 bytes add 75.
                    if (xde_optitrack_body_data.fixedSize)
                    {
                        optitrack_body_data _element = _value.bodies[0];
                        d += _value.bodies.Count * xde_optitrack_body_data.size(ref _element);
                    }
                    else
                    {
                        for (int i = 0; i < _value.bodies.Count; ++i)
                        {
                            optitrack_body_data _element = _value.bodies[i];
                            d += xde_optitrack_body_data.size(ref _element);
                        }
                    }
                }
            }
            return d;
        }
        public static int serialize(byte[] dest, optitrack_frame value, int offset)
        {
            int d = 0;
            d += xsm_headers.serializeArrayHeader(dest, 3, offset+d);
            d += xde_int.serialize(dest, value.frame_id, offset+d);
            d += xde_float.serialize(dest, value.timestamp, offset+d);
            // bodies is read directly, so it must be non-null; default_value supplies an empty
            // list.
            d += xsm_headers.serializeArrayHeader(dest, value.bodies.Count, offset+d);
            for (int i = 0; i < value.bodies.Count; ++i)
            {
                d += xde_optitrack_body_data.serialize(dest, value.bodies[i], offset+d);
            }
            return d;
        }
        /// <summary>
        /// Rejects a negative body count, or one larger than the bytes left from position, before
        /// the list is created or grown.
        /// </summary>
        private static void checkLength(byte[] src, int position, int length)
        {
            if (length < 0 || length > src.Length - position)
                throw new IndexOutOfRangeException();
        }
        public static int deserialize(byte[] src, ref optitrack_frame _value, int offset)
        {
            int d = 0;
            int arrayFields = 0;
            // arrayFields is only read past, not compared with 3.
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref arrayFields);
            d += xde_int.deserialize(src, ref _value.frame_id, offset+d);
            d += xde_float.deserialize(src, ref _value.timestamp, offset+d);
            int bodiesLength = 0;
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref bodiesLength);
            checkLength(src, offset+d, bodiesLength);
            // A new list gets the incoming count as its capacity, and each slot gets a default
            // body for the in-place reads.
            if (_value.bodies == null)
            {
                _value.bodies = new XSMList<optitrack_body_data>(bodiesLength);
                for (int i = 0; i < bodiesLength; ++i)
                {
                    _value.bodies[i] = xde_optitrack_body_data.default_value();
                }
            }
            else if (_value.bodies.Capacity < bodiesLength)
            {
                // Growth keeps the existing bodies; for example, capacity 2 with 4 incoming gives
                // slots 2 and 3 defaults. A smaller count leaves capacity as it is.
                int _previousSize = _value.bodies.Capacity;
                _value.bodies.Capacity = bodiesLength;
                for (int i = _previousSize; i < bodiesLength; ++i)
                {
                    _value.bodies[i] = xde_optitrack_body_data.default_value();
                }
            }
            // Count is set to the incoming length only after capacity covers it.
            _value.bodies.Count = bodiesLength;
            for (int i = 0; i < bodiesLength; ++i)
            {
                // Each body is read by ref into Data, and d advances by its encoded length.
                d += xde_optitrack_body_data.deserialize(src, ref _value.bodies.Data[i], offset+d);
            }
            return d;
        }
        public void Write(System.IO.Stream dest, optitrack_frame value)
        {
            // Same header count and field order as serialize; the body list goes to Registry
            // whole.
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<int>(dest, value.frame_id);
            Registry.Write<float>(dest, value.timestamp);
            Registry.Write<XSMList<optitrack_body_data>>(dest, value.bodies);
        }
        public void Read(System.IO.Stream src, ref optitrack_frame value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.frame_id);
            Registry.Read<float>(src, ref value.timestamp);
            Registry.Read<XSMList<optitrack_body_data>>(src, ref value.bodies);
        }
        /// <summary>
        /// False because the body list varies in length.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public optitrack_frame DefaultValue()
        {
            return default_value();
        }
        public static optitrack_frame default_value()
        {
            return new optitrack_frame{frame_id = xde_int.default_value(), timestamp = xde_float.default_value(), bodies = new XSMList<optitrack_body_data>()};
        }
        public static optitrack_frame random_value()
        {
            optitrack_frame vM_ = new optitrack_frame();
            vM_.frame_id = xde_int.random_value();
            vM_.timestamp = xde_float.random_value();
            // Random frames always hold three random bodies, added to a list created with capacity
            // 3.
            int bodiesLength = 3;
            vM_.bodies = new XSMList<optitrack_body_data>(bodiesLength);
            for (int i = 0; i < bodiesLength; ++i)
            {
                vM_.bodies.Add(xde_optitrack_body_data.random_value());
            }
            return vM_;
        }
    }
}
