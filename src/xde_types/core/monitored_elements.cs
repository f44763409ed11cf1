/*
 * Holds four lists of ints and converts them to and from a byte array or a stream as a
 * four-element array whose entries are int arrays, always in the order groups, bodies, group
 * pairs, body pairs. size walks the lists to get the byte count for serialize, so a caller can
 * allocate dest before calling serialize with a starting offset. serialize and deserialize each
 * return the bytes they handled, adding every header and element length to a running total that
 * also moves the position forward. deserialize fills an existing instance in place, creating or
 * growing its lists as needed, while Write and Read use the same layout on a stream through
 * Registry. Equality comes in two strengths: content comparison in Equals and list identity in
 * operator ==.
 */
using System.Linq;
using almedor.serialization.msgpack; 
using System.IO; 
namespace xde_types.core
{
    ///<summary>
    ///  This type describes all elements tracked by the engine.
    ///</summary>
    public class monitored_elements
    {
        /// <summary>
        /// Equals, GetHashCode and serialize each need all four lists to be non-null; default_value
        /// and random_value both supply four non-null lists, and deserialize creates any list that
        /// is null.
        /// </summary>
        public XSMList<int> trackedGroups;
        public XSMList<int> trackedBodies;
        public XSMList<int> trackedGroupPairs;
        public XSMList<int> trackedBodyPairs;
        /// <summary>
        /// Equals compares list contents element by element, while operator == compares list
        /// references. Two objects with equal but distinct lists are Equals but not ==.
        /// </summary>
        public override bool Equals(object d)
        {
            // A null argument or one of another type makes the as-cast yield null, so the result
            // is false; SequenceEqual throws when this instance's own list is null, and the &&
            // chain stops at the first list that differs.
            return
            d as monitored_elements != null && trackedGroups.SequenceEqual(((monitored_elements)d).trackedGroups) && trackedBodies.SequenceEqual(((monitored_elements)d).trackedBodies) && trackedGroupPairs.SequenceEqual(((monitored_elements)d).trackedGroupPairs) && trackedBodyPairs.SequenceEqual(((monitored_elements)d).trackedBodyPairs);
        }
        /// <summary>
        /// Hashes the list contents, so equal-by-content instances hash alike, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // Each list is folded from its own seed as h*31+x with wrapping overflow, and the four
            // results are XORed. Example: trackedGroups [1,2] gives 17*31+1 = 528, then 528*31+2 =
            // 16370. With all four lists empty only the seeds remain, 17^19^23^29 = 8. Because the
            // seeds differ, two lists with the same contents fold to different values and do not
            // cancel to zero under XOR. A null list makes Aggregate throw.
            return 0 ^ trackedGroups.Aggregate(17, (h, x) => unchecked(h * 31 + x)) ^ trackedBodies.Aggregate(19, (h, x) => unchecked(h * 31 + x)) ^ trackedGroupPairs.Aggregate(23, (h, x) => unchecked(h * 31 + x)) ^ trackedBodyPairs.Aggregate(29, (h, x) => unchecked(h * 31 + x));
        }
        public static bool operator ==(monitored_elements l, monitored_elements r)
        {
            // The casts to object keep these checks from calling this overloaded operator again;
            // two null references compare equal.
            if ((object)l == null) { return (object)r == null; }
            if ((object)r == null) { return false; }
            // Reference comparison on each list: true only when both sides share the very same
            // list instances.
            return true &&  (System.Object) l.trackedGroups == (System.Object) r.trackedGroups&& (System.Object) l.trackedBodies == (System.Object) r.trackedBodies&& (System.Object) l.trackedGroupPairs == (System.Object) r.trackedGroupPairs&& (System.Object) l.trackedBodyPairs == (System.Object) r.trackedBodyPairs;
        }
        /// <summary>
        /// Defined as the negation of ==, so it too compares list references rather than contents.
        /// </summary>
        public static bool operator !=(monitored_elements l, monitored_elements r)
        {
            return !(l == r);
        }
    }
    /// <summary>
    /// Serializer for monitored_elements: a four-element array, each element itself an int array.
    /// </summary>
    public class xde_monitored_elements : ISerializer<monitored_elements>
    {
        /// <summary>
        /// A null list adds no bytes here, yet serialize reads Count on every list. The size is
        /// only valid when all four lists are non-null.
        /// </summary>
        public static int size(ref monitored_elements _value)
        {
            // Running total of bytes; each header and element size is added in the same order
            // serialize writes them.
            int __ret = 0;
            {
                const int __count = 4;

                // Outer header for the four list fields.
                __ret += xsm_headers.headerSize3(__count);
                if (_value.trackedGroups != null)
                {
                    // An empty list still costs its own header, since the header is added before
                    // the Count > 0 check; only the element bytes are skipped.
                    __ret += xsm_headers.headerSize3(_value.trackedGroups.Count);
                    if (_value.trackedGroups.Count > 0)
                    {
                        // When ints have a fixed encoded size, one element's size times Count is
                        // used instead of a loop. Example: 3 ints of 5 bytes each give 15.
                        if (xde_int.fixedSize)
                        {
                            // Only the encoded length of this sample matters when the size is
                            // fixed, so the first element stands in for all of them.
                            var _val = _value.trackedGroups[0];
                            __ret += _value.trackedGroups.Count * xde_int.size(ref _val);
                        }
                        else
                        {
                            // Variable-size encoding: every element has to be measured.
                            for (var __index = 0; __index < _value.trackedGroups.Count; __index++)
                            {
                                var _val = _value.trackedGroups[__index];
                                __ret += xde_int.size(ref _val);
                            }
                        }
                    }
                }
                // The same header-then-elements measurement repeats for trackedBodies and then the
                // two pair lists, each block adding to the same total.
                if (_value.trackedBodies != null)
                {
                    __ret += xsm_headers.headerSize3(_value.trackedBodies.Count);
                    if (_value.trackedBodies.Count > 0)
                    {
                        if (xde_int.fixedSize)
                        {
                            var _val = _value.trackedBodies[0];
                            __ret += _value.trackedBodies.Count * xde_int.size(ref _val);
                        }
                        else
                        {
                            for (var __index = 0; __index < _value.trackedBodies.Count; __index++)
                            {
                                var _val = _value.trackedBodies[__index];
                                __ret += xde_int.size(ref _val);
                            }
                        }
                    }
                }
                if (_value.trackedGroupPairs != null)
                {
                    __ret += xsm_headers.headerSize3(_value.trackedGroupPairs.Count);
                    if (_value.trackedGroupPairs.Count > 0)
                    {
                        if (xde_int.fixedSize)
                        {
                            var _val = _value.trackedGroupPairs[0];
                            __ret += _value.trackedGroupPairs.Count * xde_int.size(ref _val);
                        }
                        else
                        {
                            for (var __index = 0; __index < _value.trackedGroupPairs.Count; __index++)
                            {
                                var _val = _value.trackedGroupPairs[__index];
                                __ret += xde_int.size(ref _val);
                            }
                        }
                    }
                }
                if (_value.trackedBodyPairs != null)
                {
                    __ret += xsm_headers.headerSize3(_value.trackedBodyPairs.Count);
                    if (_value.trackedBodyPairs.Count > 0)
                    {
                        if (xde_int.fixedSize)
                        {
                            var _val = _value.trackedBodyPairs[0];
                            __ret += _value.trackedBodyPairs.Count * xde_int.size(ref _val);
                        }
                        else
                        {
                            for (var __index = 0; __index < _value.trackedBodyPairs.Count; __index++)
                            {
                                var _val = _value.trackedBodyPairs[__index];
                                __ret += xde_int.size(ref _val);
                            }
                        }
                    }
                }
            }
            // The sum covers the outer header and, for every non-null list, its header and
            // elements.
            return __ret;
        }
        /// <summary>
        /// Writes the four lists in the order groups, bodies, group pairs, body pairs. deserialize
        /// reads them back in this exact order.
        /// </summary>
        public static int serialize(byte[] dest, monitored_elements value, int offset)
        {
            // Bytes written so far; offset + __ret is always the next free position in dest, so
            // each helper writes right after the previous one.
            int __ret = 0;
            {
                const int __count = 4;

                // dest must have room from offset onward for the whole value; size can be used to
                // get the length needed.
                var header_size = xsm_headers.serializeArrayHeader(dest, __count, offset + __ret);
                __ret += header_size;
                {
                    // Each list gets its own array header with its element count, followed by the
                    // elements.
                    var list_header_size = xsm_headers.serializeArrayHeader(dest, value.trackedGroups.Count, offset + __ret);
                    __ret += list_header_size;
                    // Elements are written in list order, index 0 first, which is the order
                    // deserialize stores them back from index 0 upward.
                    for (var __index = 0; __index < value.trackedGroups.Count; __index++)
                    {
                        __ret += xde_int.serialize(dest, value.trackedGroups[__index], offset + __ret);
                    }
                }
                {
                    var list_header_size = xsm_headers.serializeArrayHeader(dest, value.trackedBodies.Count, offset + __ret);
                    __ret += list_header_size;
                    for (var __index = 0; __index < value.trackedBodies.Count; __index++)
                    {
                        __ret += xde_int.serialize(dest, value.trackedBodies[__index], offset + __ret);
                    }
                }
                {
                    var list_header_size = xsm_headers.serializeArrayHeader(dest, value.trackedGroupPairs.Count, offset + __ret);
                    __ret += list_header_size;
                    for (var __index = 0; __index < value.trackedGroupPairs.Count; __index++)
                    {
                        __ret += xde_int.serialize(dest, value.trackedGroupPairs[__index], offset + __ret);
                    }
                }
                {
                    var list_header_size = xsm_headers.serializeArrayHeader(dest, value.trackedBodyPairs.Count, offset + __ret);
                    __ret += list_header_size;
                    for (var __index = 0; __index < value.trackedBodyPairs.Count; __index++)
                    {
                        __ret += xde_int.serialize(dest, value.trackedBodyPairs[__index], offset + __ret);
                    }
                }
            }
            // Returns the total bytes written, so a caller placing several values in one buffer
            // can add it to offset for the next one.
            return __ret;
        }
        /// <summary>
        /// Fills the given instance in place, reusing existing lists where their capacity allows.
        /// </summary>
        public static int deserialize(byte[] src, ref monitored_elements _value, int offset)
        {
            // Bytes consumed so far; offset + __ret is the read position for each next header or
            // element.
            int __ret = 0;
            {
                var __temp_count = 0;
                // The outer count lands in __temp_count and is not used afterward; the header is
                // read only to move past it, and the four lists are then read in their fixed
                // order.
                var header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __temp_count);
                __ret += header_size;
                {
                    var __count = 0;
                    // __count is the element count for trackedGroups, taken from that list's own
                    // header.
                    var list_header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __count);
                    __ret += list_header_size;
                    // No list yet: create one with room for the incoming count and fill the slots
                    // with defaults before reading.
                    if (_value.trackedGroups == null)
                    {
                        // The constructor gets the incoming count, and the loop then writes each
                        // of the __count slots through the indexer before Count is set below.
                        _value.trackedGroups = new XSMList<int>(__count);
                        for (var __index = 0; __index < __count; ++__index)
                        {
                            _value.trackedGroups[__index] = xde_int.default_value();
                        }
                    }
                    else if (_value.trackedGroups.Capacity < __count)
                    {
                        // Example: an existing list with capacity 2 receiving 5 elements grows to
                        // capacity 5, slots 2 to 4 get default ints, then Count becomes 5 and all
                        // five are overwritten from src. If capacity already suffices, say 8 with
                        // 3 incoming, no slots are filled here and Count simply becomes 3.
                        var capacity = _value.trackedGroups.Capacity;
                        _value.trackedGroups.Capacity = __count;
                        for (var __index = capacity; __index < __count; ++__index)
                        {
                            _value.trackedGroups[__index] = xde_int.default_value();
                        }
                    }
                    // Count is set explicitly, which also shrinks a longer existing list to the
                    // number read.
                    _value.trackedGroups.Count = __count;
                    // Each read replaces index __index, so after the loop positions 0 to __count-1
                    // hold exactly the values from src in written order.
                    for (var __index = 0; __index < __count; ++__index)
                    {
                        // Reads straight into the backing array by reference, so no temporary copy
                        // of each element is made.
                        __ret += xde_int.deserialize(src, ref _value.trackedGroups.Data[__index], offset + __ret);
                    }
                }
                {
                    // trackedBodies follows the same pattern with its own header count; the read
                    // position carries on from where trackedGroups ended.
                    var __count = 0;
                    var list_header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __count);
                    __ret += list_header_size;
                    if (_value.trackedBodies == null)
                    {
                        _value.trackedBodies = new XSMList<int>(__count);
                        for (var __index = 0; __index < __count; ++__index)
                        {
                            _value.trackedBodies[__index] = xde_int.default_value();
                        }
                    }
                    else if (_value.trackedBodies.Capacity < __count)
                    {
                        var capacity = _value.trackedBodies.Capacity;
                        _value.trackedBodies.Capacity = __count;
                        for (var __index = capacity; __index < __count; ++__index)
                        {
                            _value.trackedBodies[__index] = xde_int.default_value();
                        }
                    }
                    _value.trackedBodies.Count = __count;
                    for (var __index = 0; __index < __count; ++__index)
                    {
                        __ret += xde_int.deserialize(src, ref _value.trackedBodies.Data[__index], offset + __ret);
                    }
                }
                {
                    // trackedGroupPairs is third, matching its place in serialize and Write.
                    var __count = 0;
                    var list_header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __count);
                    __ret += list_header_size;
                    if (_value.trackedGroupPairs == null)
                    {
                        _value.trackedGroupPairs = new XSMList<int>(__count);
                        for (var __index = 0; __index < __count; ++__index)
                        {
                            _value.trackedGroupPairs[__index] = xde_int.default_value();
                        }
                    }
                    else if (_value.trackedGroupPairs.Capacity < __count)
                    {
                        var capacity = _value.trackedGroupPairs.Capacity;
                        _value.trackedGroupPairs.Capacity = __count;
                        for (var __index = capacity; __index < __count; ++__index)
                        {
                            _value.trackedGroupPairs[__index] = xde_int.default_value();
                        }
                    }
                    _value.trackedGroupPairs.Count = __count;
                    for (var __index = 0; __index < __count; ++__index)
                    {
                        __ret += xde_int.deserialize(src, ref _value.trackedGroupPairs.Data[__index], offset + __ret);
                    }
                }
                {
                    // trackedBodyPairs must stay fourth, matching serialize, Write and Read.
                    var __count = 0;
                    var list_header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __count);
                    __ret += list_header_size;
                    if (_value.trackedBodyPairs == null)
                    {
                        _value.trackedBodyPairs = new XSMList<int>(__count);
                        for (var __index = 0; __index < __count; ++__index)
                        {
                            _value.trackedBodyPairs[__index] = xde_int.default_value();
                        }
                    }
                    else if (_value.trackedBodyPairs.Capacity < __count)
                    {
                        var capacity = _value.trackedBodyPairs.Capacity;
                        _value.trackedBodyPairs.Capacity = __count;
                        for (var __index = capacity; __index < __count; ++__index)
                        {
                            _value.trackedBodyPairs[__index] = xde_int.default_value();
                        }
                    }
                    _value.trackedBodyPairs.Count = __count;
                    for (var __index = 0; __index < __count; ++__index)
                    {
                        __ret += xde_int.deserialize(src, ref _value.trackedBodyPairs.Data[__index], offset + __ret);
                    }
                }
            }
            // Returns the bytes consumed across the outer header and all four lists, so the caller
            // can advance past this value.
            return __ret;
        }
        /// <summary>
        /// Reported as not fixed size, since the list lengths vary.
        /// </summary>
        public static bool fixedSize { get { return false; } }
        /// <summary>
        /// All four lists are empty but non-null, which is what size and serialize need.
        /// </summary>
        public static monitored_elements default_value()
        {
            return new monitored_elements{ trackedGroups = new XSMList<int>(), trackedBodies = new XSMList<int>(), trackedGroupPairs = new XSMList<int>(), trackedBodyPairs = new XSMList<int>() };
        }
        public static monitored_elements random_value()
        {
            // A new instance has all four lists null, so each block below assigns a fresh list
            // before adding to it.
            var __ret = new monitored_elements();
            {
                // Random instances always carry three elements per list.
                const int __count = 3;

                // The list is filled with Add rather than through the indexer and Count as
                // deserialize does.
                __ret.trackedGroups = new XSMList<int>(__count);
                for (var __index = 0; __index < __count; __index++)
                {
                    __ret.trackedGroups.Add(xde_int.random_value());
                }
            }
            {
                const int __count = 3;

                __ret.trackedBodies = new XSMList<int>(__count);
                for (var __index = 0; __index < __count; __index++)
                {
                    __ret.trackedBodies.Add(xde_int.random_value());
                }
            }
            {
                const int __count = 3;

                __ret.trackedGroupPairs = new XSMList<int>(__count);
                for (var __index = 0; __index < __count; __index++)
                {
                    __ret.trackedGroupPairs.Add(xde_int.random_value());
                }
            }
            {
                const int __count = 3;

                __ret.trackedBodyPairs = new XSMList<int>(__count);
                for (var __index = 0; __index < __count; __index++)
                {
                    __ret.trackedBodyPairs.Add(xde_int.random_value());
                }
            }
            // The result has all four lists populated, so it can go straight into size, serialize
            // or Write.
            return __ret;
        }

        /// <summary>
        /// Stream format mirrors the byte-array one: header of 4, then the lists in the same order.
        /// </summary>
        public void Write(Stream dest, monitored_elements value)
        {
            // The header count of 4 must equal the number of Registry.Write calls below and the
            // number of lists Read consumes.
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write(dest, value.trackedGroups);
            Registry.Write(dest, value.trackedBodies);
            Registry.Write(dest, value.trackedGroupPairs);
            Registry.Write(dest, value.trackedBodyPairs);
        }

        public void Read(Stream src, ref monitored_elements value)
        {
            // The header count is read and discarded; the lists are then read by reference into
            // the given instance's fields, in the same order Write used.
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.trackedGroups);
            Registry.Read(src, ref value.trackedBodies);
            Registry.Read(src, ref value.trackedGroupPairs);
            Registry.Read(src, ref value.trackedBodyPairs);
        }
        /// <summary>
        /// Instance form of default_value for the ISerializer&lt;monitored_elements&gt; interface,
        /// so each call gets four fresh empty lists.
        /// </summary>
        public monitored_elements DefaultValue()=> default_value();
    }
}
