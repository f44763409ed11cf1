/*
 * Holds a list of contact laws and serializes it as a one-element array whose single item is the
 * list. The list is written as its own array header followed by each law. size walks the list the
 * same way serialize does, but uses a single multiplication when the element serializer reports a
 * fixed size. deserialize reuses the existing list and its element objects where it can, growing
 * capacity and filling new slots with defaults before reading each law in place.
 */
using System.Linq;
using almedor.serialization.msgpack; 
using System.IO; 
namespace xde_types.core
{
    ///<summary>
    ///  This type describes a vector of advanced contact laws.
    ///</summary>
    public class contact_law_vector
    {
        public XSMList<advanced_contact_law> laws;
        /// <summary>
        /// Equality is element-wise over laws via SequenceEqual, using advanced_contact_law.Equals
        /// for each pair.
        /// </summary>
        public override bool Equals(object d)
        {
            return
            d as contact_law_vector != null && laws.SequenceEqual(((contact_law_vector)d).laws);
        }
        public override int GetHashCode()
        {
            return 0 ^ laws.GetHashCode();
        }
        public static bool operator ==(contact_law_vector l, contact_law_vector r)
        {
            if ((object)l == null) { return (object)r == null; }
            if ((object)r == null) { return false; }
            // Unlike Equals, this only checks whether both instances hold the same list object.
            return (System.Object) l.laws == (System.Object) r.laws;
        }
        public static bool operator !=(contact_law_vector l, contact_law_vector r)
        {
            return !(l == r);
        }
    }
    public class xde_contact_law_vector : ISerializer<contact_law_vector>
    {
        /// <summary>
        /// Counts the outer one-field header, then the list header and the laws, matching the
        /// layout serialize writes.
        /// </summary>
        public static int size(ref contact_law_vector _value)
        {
            int __ret = 0;
            {
                const int __count = 1;

                __ret += xsm_headers.headerSize3(__count);
                // A null list adds nothing beyond the outer header.
                if (_value.laws != null)
                {
                    __ret += xsm_headers.headerSize3(_value.laws.Count);
                    if (_value.laws.Count > 0)
                    {
                        // With a fixed element size, one measured element stands for all: for
                        // example, 4 laws of s bytes each add 4*s.
                        if (xde_advanced_contact_law.fixedSize)
                        {
                            var _val = _value.laws[0];
                            __ret += _value.laws.Count * xde_advanced_contact_law.size(ref _val);
                        }
                        else
                        {
                            // Otherwise each law is sized on its own, since string lengths and
                            // other variable fields can differ between elements.
                            for (var __index = 0; __index < _value.laws.Count; __index++)
                            {
                                var _val = _value.laws[__index];
                                __ret += xde_advanced_contact_law.size(ref _val);
                            }
                        }
                    }
                }
            }
            return __ret;
        }
        public static int serialize(byte[] dest, contact_law_vector value, int offset)
        {
            int __ret = 0;
            {
                const int __count = 1;

                var header_size = xsm_headers.serializeArrayHeader(dest, __count, offset + __ret);
                __ret += header_size;
                {
                    // The list header carries the element count so deserialize knows how many laws
                    // follow. laws is dereferenced here, so it must be non-null.
                    var list_header_size = xsm_headers.serializeArrayHeader(dest, value.laws.Count, offset + __ret);
                    __ret += list_header_size;
                    for (var __index = 0; __index < value.laws.Count; __index++)
                    {
                        __ret += xde_advanced_contact_law.serialize(dest, value.laws[__index], offset + __ret);
                    }
                }
            }
            return __ret;
        }
        public static int deserialize(byte[] src, ref contact_law_vector _value, int offset)
        {
            int __ret = 0;
            {
                var __temp_count = 0;
                var header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __temp_count);
                __ret += header_size;
                {
                    var __count = 0;
                    var list_header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __count);
                    __ret += list_header_size;
                    // Elements are read in place by xde_advanced_contact_law.deserialize, which
                    // writes into their fields, so they must be non-null. A new list is therefore
                    // filled with defaults up to the incoming count.
                    if (_value.laws == null)
                    {
                        _value.laws = new XSMList<advanced_contact_law>(__count);
                        for (var __index = 0; __index < __count; ++__index)
                        {
                            _value.laws[__index] = xde_advanced_contact_law.default_value();
                        }
                    }
                    else if (_value.laws.Capacity < __count)
                    {
                        var capacity = _value.laws.Capacity;
                        _value.laws.Capacity = __count;
                        for (var __index = capacity; __index < __count; ++__index)
                        {
                            _value.laws[__index] = xde_advanced_contact_law.default_value();
                        }
                    }
                    // Count is set before the reads so the list reports exactly the incoming
                    // number of laws, whether it shrank or grew.
                    _value.laws.Count = __count;
                    for (var __index = 0; __index < __count; ++__index)
                    {
                        // Passing Data[index] by ref lets the element deserializer fill that
                        // slot's object directly.
                        __ret += xde_advanced_contact_law.deserialize(src, ref _value.laws.Data[__index], offset + __ret);
                    }
                }
            }
            return __ret;
        }
        /// <summary>
        /// Always false, because the encoded size depends on the list length.
        /// </summary>
        public static bool fixedSize { get { return false; } }
        public static contact_law_vector default_value()
        {
            // Starts with an empty list rather than null, so serialize can read laws.Count.
            return new contact_law_vector{ laws = new XSMList<advanced_contact_law>() };
        }
        public static contact_law_vector random_value()
        {
            var __ret = new contact_law_vector();
            {
                // A random value always holds exactly three random laws.
                const int __count = 3;

                __ret.laws = new XSMList<advanced_contact_law>(__count);
                for (var __index = 0; __index < __count; __index++)
                {
                    __ret.laws.Add(xde_advanced_contact_law.random_value());
                }
            }
            return __ret;
        }

        /// <summary>
        /// Writes a 1-count header, then hands the whole list to Registry, following the same outer
        /// layout as serialize.
        /// </summary>
        public void Write(Stream dest, contact_law_vector value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write(dest, value.laws);
        }

        public void Read(Stream src, ref contact_law_vector value)
        {
            xsm_headers.ReadArrayHeader(src);
            // Reads into value.laws by ref, so value itself must be non-null.
            Registry.Read(src, ref value.laws);
        }
        public contact_law_vector DefaultValue()=> default_value();
    }
}
