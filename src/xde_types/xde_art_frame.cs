/*
 * Defines art_frame, which holds a frame number and four lists: bodies, model bodies, flysticks
 * and hands. xde_art_frame encodes it as a five-entry array: frame_id followed by each list as its
 * own array header and elements. size, serialize and deserialize work on a byte array and return
 * the bytes covered. deserialize refills the lists of an existing frame in place, creating or
 * growing them only when needed. Each list element goes to its own type's serializer, so the
 * nesting runs from the frame to the per-item types to their fields. Write and Read give the same
 * layout over a stream through Registry.
 */
using System;
using System.Linq;
using almedor.serialization.msgpack;
namespace xde_types
{
    /// <summary>
    /// Mutable container for one frame; Equals and the == operator compare field values rather than
    /// references.
    /// </summary>
    public class art_frame
    {
        public int frame_id;
        public XSMList<art_body_data> bodies;
        public XSMList<art_model_body_data> model_bodies;
        public XSMList<art_flystick_data> flysticks;
        public XSMList<art_hand_data> hands;
        public override bool Equals(object d)
        {
            // Null or a different type gives false; the lists are compared element by element with
            // SequenceEqual, which uses each element's own Equals.
            return d is art_frame && this.frame_id.Equals(((art_frame)d).frame_id) && this.bodies.SequenceEqual(((art_frame)d).bodies) && this.model_bodies.SequenceEqual(((art_frame)d).model_bodies) && this.flysticks.SequenceEqual(((art_frame)d).flysticks) && this.hands.SequenceEqual(((art_frame)d).hands);
        }
        public override int GetHashCode()
        {
            return 0 ^ frame_id.GetHashCode() ^ bodies.GetHashCode() ^ model_bodies.GetHashCode() ^ flysticks.GetHashCode() ^ hands.GetHashCode();
        }
        public static bool operator==(art_frame l, art_frame r)
        {
            // The casts to object make these null checks plain reference tests, so they do not
            // call this operator again. Two nulls are equal; one null against a non-null frame is
            // not.
            if (l as object == null)
                return r as object == null;
            if (r as object == null)
                return false;
            // Here the four lists are compared with ==, whereas Equals compares their elements
            // with SequenceEqual.
            return true && l.frame_id == r.frame_id && l.bodies == r.bodies && l.model_bodies == r.model_bodies && l.flysticks == r.flysticks && l.hands == r.hands;
        }
        public static bool operator!=(art_frame l, art_frame r)
        {
            return !(l == r);
        }
    }
    /// <summary>
    /// Has no fields. The instance methods Write, Read and DefaultValue implement ISerializer,
    /// while other serializers call the static methods directly.
    /// </summary>
    public class xde_art_frame : ISerializer<art_frame>
    {
        /// <summary>
        /// Counts bytes as serialize lays them out: the five-entry header, frame_id, then a header
        /// and elements for each non-null list. A null list adds nothing to the total.
        /// </summary>
        public static int size(ref art_frame _value)
        {
            int d = 0;
            d += xsm_headers.headerSize3(5);
            d += xde_int.size(ref _value.frame_id);
            if (_value.bodies != null)
            {
                d += xsm_headers.headerSize3(_value.bodies.Count);
                if (_value.bodies.Count > 0)
                {
                    // When every body encodes to the same length, the first element's size times
                    // Count replaces a walk over the list; for example, 4 bodies of 30 bytes each
                    // add 120.
                    if (xde_art_body_data.fixedSize)
                    {
                        art_body_data _element = _value.bodies[0];
                        d += _value.bodies.Count * xde_art_body_data.size(ref _element);
                    }
                    else
                    {
                        for (int i = 0; i < _value.bodies.Count; ++i)
                        {
                            art_body_data _element = _value.bodies[i];
                            d += xde_art_body_data.size(ref _element);
                        }
                    }
                }
            }
            // The same header-plus-elements sum follows for model_bodies, flysticks and hands.
            if (_value.model_bodies != null)
            {
                d += xsm_headers.headerSize3(_value.model_bodies.Count);
                if (_value.model_bodies.Count > 0)
                {
                    if (xde_art_model_body_data.fixedSize)
                    {
                        art_model_body_data _element = _value.model_bodies[0];
                        d += _value.model_bodies.Count * xde_art_model_body_data.size(ref _element);
                    }
                    else
                    {
                        for (int i = 0; i < _value.model_bodies.Count; ++i)
                        {
                            art_model_body_data _element = _value.model_bodies[i];
                            d += xde_art_model_body_data.size(ref _element);
                        }
                    }
                }
            }
            if (_value.flysticks != null)
            {
                d += xsm_headers.headerSize3(_value.flysticks.Count);
                if (_value.flysticks.Count > 0)
                {
                    if (xde_art_flystick_data.fixedSize)
                    {
                        art_flystick_data _element = _value.flysticks[0];
                        d += _value.flysticks.Count * xde_art_flystick_data.size(ref _element);
                    }
                    else
                    {
                        for (int i = 0; i < _value.flysticks.Count; ++i)
                        {
                            art_flystick_data _element = _value.flysticks[i];
                            d += xde_art_flystick_data.size(ref _element);
                        }
                    }
                }
            }
            if (_value.hands != null)
            {
                d += xsm_headers.headerSize3(_value.hands.Count);
                if (_value.hands.Count > 0)
                {
                    if (xde_art_hand_data.fixedSize)
                    {
                        art_hand_data _element = _value.hands[0];
                        d += _value.hands.Count * xde_art_hand_data.size(ref _element);
                    }
                    else
                    {
                        for (int i = 0; i < _value.hands.Count; ++i)
                        {
                            art_hand_data _element = _value.hands[i];
                            d += xde_art_hand_data.size(ref _element);
                        }
                    }
                }
            }
            return d;
        }
        public static int serialize(byte[] dest, art_frame value, int offset)
        {
            int d = 0;
            // The 5 must equal the number of values that follow: frame_id and the four lists.
            d += xsm_headers.serializeArrayHeader(dest, 5, offset+d);
            d += xde_int.serialize(dest, value.frame_id, offset+d);
            // Each list is written as a count header followed by its elements. The lists are read
            // from the fields directly, so they must be non-null; default_value supplies empty
            // lists.
            d += xsm_headers.serializeArrayHeader(dest, value.bodies.Count, offset+d);
            for (int i = 0; i < value.bodies.Count; ++i)
            {
                d += xde_art_body_data.serialize(dest, value.bodies[i], offset+d);
            }
            d += xsm_headers.serializeArrayHeader(dest, value.model_bodies.Count, offset+d);
            for (int i = 0; i < value.model_bodies.Count; ++i)
            {
                d += xde_art_model_body_data.serialize(dest, value.model_bodies[i], offset+d);
            }
            d += xsm_headers.serializeArrayHeader(dest, value.flysticks.Count, offset+d);
            for (int i = 0; i < value.flysticks.Count; ++i)
            {
                d += xde_art_flystick_data.serialize(dest, value.flysticks[i], offset+d);
            }
            d += xsm_headers.serializeArrayHeader(dest, value.hands.Count, offset+d);
            for (int i = 0; i < value.hands.Count; ++i)
            {
                d += xde_art_hand_data.serialize(dest, value.hands[i], offset+d);
            }
            return d;
        }
        /// <summary>
        /// Rejects a list count that is negative or exceeds the bytes left from position, before
        /// any list is created or grown to that size. For example, with a 100-byte buffer and
        /// position 90, a count of 11 throws IndexOutOfRangeException.
        /// </summary>
        private static void checkLength(byte[] src, int position, int length)
        {
            if (length < 0 || length > src.Length - position)
                throw new IndexOutOfRangeException();
        }
        /// <summary>
        /// Reads into the caller's frame, which must be non-null because its fields are written
        /// through ref. Lists and element objects from an earlier read are kept and overwritten
        /// rather than replaced.
        /// </summary>
        public static int deserialize(byte[] src, ref art_frame _value, int offset)
        {
            int d = 0;
            int arrayFields = 0;
            // The header's field count lands in arrayFields but is not used; the fields are read
            // in fixed order.
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref arrayFields);
            d += xde_int.deserialize(src, ref _value.frame_id, offset+d);
            // bodiesLength serves as the count for all four lists below, each time set from the
            // header just read.
            int bodiesLength = 0;
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref bodiesLength);
            checkLength(src, offset+d, bodiesLength);
            // A missing list is created with the incoming count as its capacity, and each slot
            // gets a default element so that the in-place reads below have an object to write
            // into.
            if (_value.bodies == null)
            {
                _value.bodies = new XSMList<art_body_data>(bodiesLength);
                for (int i = 0; i < bodiesLength; ++i)
                {
                    _value.bodies[i] = xde_art_body_data.default_value();
                }
            }
            else if (_value.bodies.Capacity < bodiesLength)
            {
                // Growing keeps the existing elements and fills only the new slots. For example,
                // capacity 2 with 5 incoming sets capacity to 5 and gives slots 2 to 4 defaults,
                // while a count of 1 against capacity 4 grows nothing.
                int _previousSize = _value.bodies.Capacity;
                _value.bodies.Capacity = bodiesLength;
                for (int i = _previousSize; i < bodiesLength; ++i)
                {
                    _value.bodies[i] = xde_art_body_data.default_value();
                }
            }
            // Count is set only once capacity covers the incoming length.
            _value.bodies.Count = bodiesLength;
            for (int i = 0; i < bodiesLength; ++i)
            {
                // Each element is read by ref through Data, directly into the list's storage, and
                // d advances by the bytes it used.
                d += xde_art_body_data.deserialize(src, ref _value.bodies.Data[i], offset+d);
            }
            // The same check, create-or-grow step and in-place read repeat for model_bodies, then
            // for flysticks and hands.
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref bodiesLength);
            checkLength(src, offset+d, bodiesLength);
            if (_value.model_bodies == null)
            {
                _value.model_bodies = new XSMList<art_model_body_data>(bodiesLength);
                for (int i = 0; i < bodiesLength; ++i)
                {
                    _value.model_bodies[i] = xde_art_model_body_data.default_value();
                }
            }
            else if (_value.model_bodies.Capacity < bodiesLength)
            {
                int _previousSize = _value.model_bodies.Capacity;
                _value.model_bodies.Capacity = bodiesLength;
                for (int i = _previousSize; i < bodiesLength; ++i)
                {
                    _value.model_bodies[i] = xde_art_model_body_data.default_value();
                }
            }
            _value.model_bodies.Count = bodiesLength;
            for (int i = 0; i < bodiesLength; ++i)
            {
                d += xde_art_model_body_data.deserialize(src, ref _value.model_bodies.Data[i], offset+d);
            }
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref bodiesLength);
            checkLength(src, offset+d, bodiesLength);
            if (_value.flysticks == null)
            {
                _value.flysticks = new XSMList<art_flystick_data>(bodiesLength);
                for (int i = 0; i < bodiesLength; ++i)
                {
                    _value.flysticks[i] = xde_art_flystick_data.default_value();
                }
            }
            else if (_value.flysticks.Capacity < bodiesLength)
            {
                int _previousSize = _value.flysticks.Capacity;
                _value.flysticks.Capacity = bodiesLength;
                for (int i = _previousSize; i < bodiesLength; ++i)
                {
                    _value.flysticks[i] = xde_art_flystick_data.default_value();
                }
            }
            _value.flysticks.Count = bodiesLength;
            for (int i = 0; i < bodiesLength; ++i)
            {
                d += xde_art_flystick_data.deserialize(src, ref _value.flysticks.Data[i], offset+d);
            }
            d += xsm_headers.deserializeArrayHeader(src, offset+d, ref bodiesLength);
            checkLength(src, offset+d, bodiesLength);
            if (_value.hands == null)
            {
                _value.hands = new XSMList<art_hand_data>(bodiesLength);
                for (int i = 0; i < bodiesLength; ++i)
                {
                    _value.hands[i] = xde_art_hand_data.default_value();
                }
            }
            else if (_value.hands.Capacity < bodiesLength)
            {
                int _previousSize = _value.hands.Capacity;
                _value.hands.Capacity = bodiesLength;
                for (int i = _previousSize; i < bodiesLength; ++i)
                {
                    _value.hands[i] = xde_art_hand_data.default_value();
                }
            }
            _value.hands.Count = bodiesLength;
            for (int i = 0; i < bodiesLength; ++i)
            {
                d += xde_art_hand_data.deserialize(src, ref _value.hands.Data[i], offset+d);
            }
            return d;
        }
        /// <summary>
        /// Stream form of serialize with the same five-entry header and field order; each list goes
        /// to Registry as a whole.
        /// </summary>
        public void Write(System.IO.Stream dest, art_frame value)
        {
            xsm_headers.WriteArrayHeader(5, dest);
            Registry.Write<int>(dest, value.frame_id);
            Registry.Write<XSMList<art_body_data>>(dest, value.bodies);
            Registry.Write<XSMList<art_model_body_data>>(dest, value.model_bodies);
            Registry.Write<XSMList<art_flystick_data>>(dest, value.flysticks);
            Registry.Write<XSMList<art_hand_data>>(dest, value.hands);
        }
        public void Read(System.IO.Stream src, ref art_frame value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<int>(src, ref value.frame_id);
            Registry.Read<XSMList<art_body_data>>(src, ref value.bodies);
            Registry.Read<XSMList<art_model_body_data>>(src, ref value.model_bodies);
            Registry.Read<XSMList<art_flystick_data>>(src, ref value.flysticks);
            Registry.Read<XSMList<art_hand_data>>(src, ref value.hands);
        }
        /// <summary>
        /// Always false because the four lists vary in length, so no single frame's size stands for
        /// all frames.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }
        public art_frame DefaultValue()
        {
            return default_value();
        }
        /// <summary>
        /// The lists start empty rather than null, which serialize and SequenceEqual both need.
        /// </summary>
        public static art_frame default_value()
        {
            return new art_frame{frame_id = xde_int.default_value(), bodies = new XSMList<art_body_data>(), model_bodies = new XSMList<art_model_body_data>(), flysticks = new XSMList<art_flystick_data>(), hands = new XSMList<art_hand_data>()};
        }
        /// <summary>
        /// Builds a frame with a random id and three random elements in each list; each list is
        /// created with capacity 3 and filled with Add.
        /// </summary>
        public static art_frame random_value()
        {
            art_frame vM_ = new art_frame();
            vM_.frame_id = xde_int.random_value();
            int bodiesLength = 3;
            vM_.bodies = new XSMList<art_body_data>(bodiesLength);
            for (int i = 0; i < bodiesLength; ++i)
            {
                vM_.bodies.Add(xde_art_body_data.random_value());
            }
            bodiesLength = 3;
            vM_.model_bodies = new XSMList<art_model_body_data>(bodiesLength);
            for (int i = 0; i < bodiesLength; ++i)
            {
                vM_.model_bodies.Add(xde_art_model_body_data.random_value());
            }
            bodiesLength = 3;
            vM_.flysticks = new XSMList<art_flystick_data>(bodiesLength);
            for (int i = 0; i < bodiesLength; ++i)
            {
                vM_.flysticks.Add(xde_art_flystick_data.random_value());
            }
            bodiesLength = 3;
            vM_.hands = new XSMList<art_hand_data>(bodiesLength);
            for (int i = 0; i < bodiesLength; ++i)
            {
                vM_.hands.Add(xde_art_hand_data.random_value());
            }
            return vM_;
        }
    }
}
