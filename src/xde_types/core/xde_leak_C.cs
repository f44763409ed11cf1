/*
 * Encodes leak_C as a one-element array holding the BB list. That list is written as an array
 * header followed by each leak_B through xde_leak_B. size, serialize and deserialize share this
 * layout, return byte counts and advance by offset plus the running size. deserialize refills an
 * existing instance and reuses its list and elements. Write and Read carry the same shape on
 * streams through Registry.
 */
using System;
using System.IO;
using System.Linq;
using almedor.serialization;
using almedor.serialization.msgpack;
using uint64_t = System.UInt64;
using byte_t = System.Byte;
using String = System.String;
using verb_t = System.Byte;

namespace xde_types.core
{
    public class xde_leak_C : ISerializer<leak_C>
    {
        public static
        Int32 size(ref leak_C _value)
        {
            Int32 size = 0;

            size += xsm_headers.headerSize3(1);
            if (_value.BB != null)
            {
                size += xsm_headers.headerSize3(_value.BB.Count);
                if (_value.BB.Count > 0)
                {
                    // xde_leak_B.fixedSize is false, so the loop sizes each leak_B on its own,
                    // including both of its inner lists.
                    if (xde_leak_B.fixedSize)
                    {
                        leak_B value = _value.BB[0];
                        size += _value.BB.Count * (Int32)xde_leak_B.size(ref value);
                    }
                    else
                    {
                        for (Int32 i = 0; i < _value.BB.Count; i++)
                        {
                            leak_B value = _value.BB[i];
                            size += xde_leak_B.size(ref value);
                        }
                    }
                }
            }
            return size;
        }

        public static
        Int32 serialize(byte[] dest, leak_C value, Int32 offset)
        {
            Int32 size = 0;

            // The one-field header, then BB's header, then each leak_B back to back, with offset +
            // size as the cursor.
            size += xsm_headers.serializeArrayHeader(dest, 1, offset + size);
            size += xsm_headers.serializeArrayHeader(dest, value.BB.Count, offset + size);
            for (Int32 i = 0; i < value.BB.Count; i++)
            {
                size += xde_leak_B.serialize(dest, value.BB[i], offset + size);
            }
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref leak_C _value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _msg_size_len = 0;

            // The outer count is read and not used; BB's array header follows immediately.
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _msg_size_len);
            Int32 _list_size = 0;
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _list_size);
            // Refuses a negative count, or one larger than the bytes left after the header, before
            // any list is created or grown.
            if (_list_size < 0 || _list_size > src.Length - (offset + size))
            {
                throw new InvalidDataException("List length exceeds remaining message data.");
            }
            if (_value.BB == null)
            {
                _value.BB = new XSMList<leak_B>(_list_size);
                for (Int32 i = 0; i < _list_size; i++)
                {
                    // Every new slot gets a default leak_B with empty AA and AB lists. This is
                    // needed because xde_leak_B.deserialize writes through the instance it
                    // receives. Existing elements keep their lists, which are reused in turn.
                    _value.BB[i] = xde_leak_B.default_value();
                }
            }
            else if (_value.BB.Capacity < _list_size)
            {
                Int32 _replication_index = _value.BB.Capacity;
                _value.BB.Capacity = _list_size;
                for (Int32 j = _replication_index; j < _list_size; j++)
                {
                    _value.BB[j] = xde_leak_B.default_value();
                }
            }

            // Count becomes the decoded length before reading, and each leak_B is decoded in place
            // through Data[i].
            _value.BB.Count = _list_size;
            for (Int32 i = 0; i < _list_size; i++)
            {
                size += xde_leak_B.deserialize(src, ref _value.BB.Data[i], offset + size);
            }
            return size;
        }

        public static Boolean fixedSize
        {
            get
            {
                return false;
            }
        }

        public static leak_C default_value()
        {
            var __value__ = new leak_C();
            __value__.BB = new XSMList<leak_B>();
            return __value__;
        }

        public static leak_C random_value()
        {
            var __value__ = new leak_C();
            // Builds three leak_B values, each with three-element AA and AB lists, nine leak_A
            // values per leak_B.
            Int32 _list_len231 = 3;
            __value__.BB = new XSMList<leak_B>(_list_len231);
            for (Int32 i = 0; i < _list_len231; i++)
            {
                __value__.BB.Add(xde_leak_B.random_value());
            }
            return __value__;
        }

        public void Write(Stream dest, leak_C value)
        {
            // The stream form writes the one-field header and passes BB to Registry.
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write(dest, value.BB);
        }

        public void Read(Stream src, ref leak_C value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.BB);
        }

        public leak_C DefaultValue()
        {
            return default_value();
        }
    }
}
