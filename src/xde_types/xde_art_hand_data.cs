/*
 * Defines art_hand_data, a hand record with an id, position, quality, handedness, a finger count
 * and a list of finger records. xde_art_hand_data encodes it as a six-entry array, with the
 * fingers as a nested array. The byte-array methods return the bytes they cover, so callers such
 * as the frame serializer can chain them. deserialize refills an existing hand and its finger list
 * in place. num_finger is its own encoded field and is not derived from the length of fingers.
 * Write and Read do the same over a stream through Registry.
 */
using System;
using System.Linq;
using almedor.serialization.msgpack;
namespace xde_types
{
    public class art_hand_data
    {
        public int hand_id;
        public xde.unity.math.Displacement position;
        public float quality;
        public bool is_left;
        public int num_finger;
        public XSMList<art_finger_data> fingers;
        public override bool Equals(object d)
        {
            // Null or another type gives false; fingers are compared element by element with
            // SequenceEqual.
            return d is art_hand_data && this.hand_id.Equals(((art_hand_data)d).hand_id) && this.position.Equals(((art_hand_data)d).position) && this.quality.Equals(((art_hand_data)d).quality) && this.is_left.Equals(((art_hand_data)d).is_left) && this.num_finger.Equals(((art_hand_data)d).num_finger) && this.fingers.SequenceEqual(((art_hand_data)d).fingers);
        }
        public override int GetHashCode()
        {
            // Hashes fingers by Count only, so hands whose finger lists compare equal, and so have
            // equal counts, also get equal hashes.
            return 0 ^ hand_id.GetHashCode() ^ position.GetHashCode() ^ quality.GetHashCode() ^ is_left.GetHashCode() ^ num_finger.GetHashCode() ^ fingers.Count.GetHashCode();
        }
        public static bool operator==(art_hand_data l, art_hand_data r)
        {
            // Casting to object keeps these null checks from calling this operator again.
            if (l as object == null)
                return r as object == null;
            if (r as object == null)
                return false;
            // Unlike the art_frame operator, this one compares fingers element by element.
            return true && l.hand_id == r.hand_id && l.position == r.position && l.quality == r.quality && l.is_left == r.is_left && l.num_finger == r.num_finger && l.fingers.SequenceEqual(r.fingers);
        }
        public static bool operator!=(art_hand_data l, art_hand_data r)
        {
            return !(l == r);
        }
    }
    public class xde_art_hand_data : ISerializer<art_hand_data>
    {
        /// <summary>
        /// Sums the six-entry header, the five scalar fields and, when fingers is non-null, its
        /// array header and elements.
        /// </summary>
        public static int size(ref art_hand_data _value)
        {
            int d = 0;
            d += xsm_headers.headerSize3(6);
            d += xde_int.size(ref _value.hand_id);
            d += xde_displacementf.size(ref _value.position);
            d += xde_float.size(ref _value.quality);
            d += xde_bool.size(ref _value.is_left);
            d += xde_int.size(ref _value.num_finger);
            if (_value.fingers != null)
            {
                d += xsm_headers.headerSize3(_value.fingers.Count);
                if (_value.fingers.Count > 0)
                {
                    // For fixed-size finger records, the first one's size is multiplied by the
                    // count; for example, 5 fingers of 40 bytes add 200. Otherwise each finger is
                    // measured.
                    if (xde_art_finger_data.fixedSize)
                    {
                        art_finger_data _element = _value.fingers[0];
                        d += _value.fingers.Count * xde_art_finger_data.size(ref _element);
                    }
                    else
                    {
                        for (int i = 0; i < _value.fingers.Count; ++i)
                        {
                            art_finger_data _element = _value.fingers[i];
                            d += xde_art_finger_data.size(ref _element);
                        }
                    }
                }
            }
            return d;
        }
        public static int serialize(byte[] dest, art_hand_data value, int offset)
        {
            int d = 0;
            d += xsm_headers.serializeArrayHeader(dest, 6, offset+d);
            d += xde_int.serialize(dest, value.hand_id, offset+d);
            d += xde_displacementf.serialize(dest, value.position, offset+d);
            d += xde_float.serialize(dest, value.quality, offset+d);
            d += xde_bool.serialize(dest, value.is_left, offset+d);
            d += xde_int.serialize(dest, value.num_finger, offset+d);
            // fingers is read directly, so it must be non-null; its count goes into the header
            // before the elements.
            d += xsm_headers.serializeArrayHeader(dest, value.fingers.Count, offset+d);
            for (int i = 0; i < value.fingers.Count; ++i)
            {
                d += xde_art_finger_data.serialize(dest, value.fingers[i], offset+d);
            }
            return d;
        }
        /// <summary>
        /// Throws when the finger count is negative or exceeds the bytes remaining from position,
        /// before the list is sized to it.
        /// </summary>
        private static void checkLength(byte[] src, int position, int length)
        {
            if (length < 0 || length > src.Length - position)
                throw new IndexOutOfRangeException();
        }
        /// <summary>
        /// The caller's hand must be non-null; its finger list and finger objects are reused and
        /// overwritten.
        /// </summary>
        public static int deserialize(byte[] src, ref art_hand_data _value, int offset)
        {
            int d = 0;
            int arrayFields = 0;
            // arrayFields is read past but not checked against 6.
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref arrayFields);
            d += xde_int.deserialize(src, ref _value.hand_id, offset+d);
            d += xde_displacementf.deserialize(src, ref _value.position, offset+d);
            d += xde_float.deserialize(src, ref _value.quality, offset+d);
            d += xde_bool.deserialize(src, ref _value.is_left, offset+d);
            d += xde_int.deserialize(src, ref _value.num_finger, offset+d);
            int fingersLength = 0;
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref fingersLength);
            checkLength(src, offset+d, fingersLength);
            // For a new list, capacity equals the incoming count and each slot gets a default
            // finger to read into.
            if (_value.fingers == null)
            {
                _value.fingers = new XSMList<art_finger_data>(fingersLength);
                for (int i = 0; i < fingersLength; ++i)
                {
                    _value.fingers[i] = xde_art_finger_data.default_value();
                }
            }
            else if (_value.fingers.Capacity < fingersLength)
            {
                // When the existing list is too small, capacity grows, and only the slots from the
                // old capacity up to the new count get defaults. For example, capacity 3 with 5
                // incoming fills slots 3 and 4.
                int _previousSize = _value.fingers.Capacity;
                _value.fingers.Capacity = fingersLength;
                for (int i = _previousSize; i < fingersLength; ++i)
                {
                    _value.fingers[i] = xde_art_finger_data.default_value();
                }
            }
            _value.fingers.Count = fingersLength;
            for (int i = 0; i < fingersLength; ++i)
            {
                // Reads each finger by ref straight into the backing array, advancing d by its
                // encoded length.
                d += xde_art_finger_data.deserialize(src, ref _value.fingers.Data[i], offset+d);
            }
            return d;
        }
        public void Write(System.IO.Stream dest, art_hand_data value)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            Registry.Write<int>(dest, value.hand_id);
            Registry.Write<xde.unity.math.Displacement>(dest, value.position);
            Registry.Write<float>(dest, value.quality);
            Registry.Write<bool>(dest, value.is_left);
            Registry.Write<int>(dest, value.num_finger);
            Registry.Write<XSMList<art_finger_data>>(dest, value.fingers);
        }
        public void Read(System.IO.Stream src, ref art_hand_data value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.hand_id);
            Registry.Read<xde.unity.math.Displacement>(src, ref value.position);
            Registry.Read<float>(src, ref value.quality);
            Registry.Read<bool>(src, ref value.is_left);
            Registry.Read<int>(src, ref value.num_finger);
            Registry.Read<XSMList<art_finger_data>>(src, ref value.fingers);
        }
        /// <summary>
        /// False because fingers varies in length.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public art_hand_data DefaultValue()
        {
            return default_value();
        }
        public static art_hand_data default_value()
        {
            // fingers starts as an empty list, not null, so serialize can read its Count.
            return new art_hand_data{hand_id = xde_int.default_value(), position = xde_displacementf.default_value(), quality = xde_float.default_value(), is_left = xde_bool.default_value(), num_finger = xde_int.default_value(), fingers = new XSMList<art_finger_data>()};
        }
        public static art_hand_data random_value()
        {
            art_hand_data vM_ = new art_hand_data();
            vM_.hand_id = xde_int.random_value();
            vM_.position = xde_displacementf.random_value();
            vM_.quality = xde_float.random_value();
            vM_.is_left = xde_bool.random_value();
            vM_.num_finger = xde_int.random_value();
            // Random hands always get three fingers; num_finger is drawn at random on its own and
            // need not equal three.
            int fingersLength = 3;
            vM_.fingers = new XSMList<art_finger_data>(fingersLength);
            for (int i = 0; i < fingersLength; ++i)
            {
                vM_.fingers.Add(xde_art_finger_data.random_value());
            }
            return vM_;
        }
    }
}
