/*
 * Encodes leak_B as a two-element array. Its fields, AA and AB, are both lists of leak_A, each
 * written as an array header followed by its elements through xde_leak_A. size, serialize and
 * deserialize walk AA then AB in that order and return byte counts, using offset plus the running
 * size as the position. deserialize fills an existing leak_B in place, reusing its lists. Write
 * and Read use the same order on streams.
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
    public class xde_leak_B : ISerializer<leak_B>
    {
        public static
        Int32 size(ref leak_B _value)
        {
            Int32 size = 0;

            // Header for the two list fields. A null list adds nothing afterward, not even its own
            // header.
            size += xsm_headers.headerSize3(2);
            if (_value.AA != null)
            {
                size += xsm_headers.headerSize3(_value.AA.Count);
                if (_value.AA.Count > 0)
                {
                    // If xde_leak_A reports a fixed size, AA's total is its count times the first
                    // element's size: 5 elements of k bytes add 5*k. Otherwise each element is
                    // sized in turn.
                    if (xde_leak_A.fixedSize)
                    {
                        leak_A value = _value.AA[0];
                        size += _value.AA.Count * (Int32)xde_leak_A.size(ref value);
                    }
                    else
                    {
                        for (Int32 i = 0; i < _value.AA.Count; i++)
                        {
                            leak_A value = _value.AA[i];
                            size += xde_leak_A.size(ref value);
                        }
                    }
                }
            }
            if (_value.AB != null)
            {
                size += xsm_headers.headerSize3(_value.AB.Count);
                if (_value.AB.Count > 0)
                {
                    if (xde_leak_A.fixedSize)
                    {
                        leak_A value = _value.AB[0];
                        size += _value.AB.Count * (Int32)xde_leak_A.size(ref value);
                    }
                    else
                    {
                        for (Int32 i = 0; i < _value.AB.Count; i++)
                        {
                            leak_A value = _value.AB[i];
                            size += xde_leak_A.size(ref value);
                        }
                    }
                }
            }
            return size;
        }

        public static
        Int32 serialize(byte[] dest, leak_B value, Int32 offset)
        {
            Int32 size = 0;

            // AA's header and elements are written before AB's. deserialize depends on this order
            // to know where AB begins.
            size += xsm_headers.serializeArrayHeader(dest, 2, offset + size);
            size += xsm_headers.serializeArrayHeader(dest, value.AA.Count, offset + size);
            for (Int32 i = 0; i < value.AA.Count; i++)
            {
                size += xde_leak_A.serialize(dest, value.AA[i], offset + size);
            }
            size += xsm_headers.serializeArrayHeader(dest, value.AB.Count, offset + size);
            for (Int32 i = 0; i < value.AB.Count; i++)
            {
                size += xde_leak_A.serialize(dest, value.AB[i], offset + size);
            }
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref leak_B _value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _msg_size_len = 0;

            // The outer count goes into _msg_size_len and is not used; AA's header is read next.
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _msg_size_len);
            Int32 _list_size = 0;
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _list_size);
            // Refuses a negative count, or one above the bytes remaining, before allocating. With
            // a 30-byte buffer, offset 0 and 6 bytes read, counts up to 24 pass.
            if (_list_size < 0 || _list_size > src.Length - (offset + size))
            {
                throw new InvalidDataException("List length exceeds remaining message data.");
            }
            if (_value.AA == null)
            {
                // A new AA gets a default leak_A in every slot, so each slot holds a value before
                // it is read into by reference.
                _value.AA = new XSMList<leak_A>(_list_size);
                for (Int32 i = 0; i < _list_size; i++)
                {
                    _value.AA[i] = xde_leak_A.default_value();
                }
            }
            else if (_value.AA.Capacity < _list_size)
            {
                // Only slots from the old capacity upward receive defaults; earlier elements are
                // kept and overwritten below.
                Int32 _replication_index = _value.AA.Capacity;
                _value.AA.Capacity = _list_size;
                for (Int32 j = _replication_index; j < _list_size; j++)
                {
                    _value.AA[j] = xde_leak_A.default_value();
                }
            }

            // Count is set to the decoded length first, then each element is decoded in place
            // through Data[i].
            _value.AA.Count = _list_size;
            for (Int32 i = 0; i < _list_size; i++)
            {
                size += xde_leak_A.deserialize(src, ref _value.AA.Data[i], offset + size);
            }
            // _list_size is reused for AB's count. The same bound check and list preparation
            // repeat against the bytes still left after AA.
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _list_size);
            if (_list_size < 0 || _list_size > src.Length - (offset + size))
            {
                throw new InvalidDataException("List length exceeds remaining message data.");
            }
            if (_value.AB == null)
            {
                _value.AB = new XSMList<leak_A>(_list_size);
                for (Int32 i = 0; i < _list_size; i++)
                {
                    _value.AB[i] = xde_leak_A.default_value();
                }
            }
            else if (_value.AB.Capacity < _list_size)
            {
                Int32 _replication_index = _value.AB.Capacity;
                _value.AB.Capacity = _list_size;
                for (Int32 j = _replication_index; j < _list_size; j++)
                {
                    _value.AB[j] = xde_leak_A.default_value();
                }
            }

            // As with AA, an existing AB is cut to the new Count and its leading elements are
            // overwritten in place.
            _value.AB.Count = _list_size;
            for (Int32 i = 0; i < _list_size; i++)
            {
                size += xde_leak_A.deserialize(src, ref _value.AB.Data[i], offset + size);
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

        public static leak_B default_value()
        {
            var __value__ = new leak_B();
            __value__.AA = new XSMList<leak_A>();
            __value__.AB = new XSMList<leak_A>();
            return __value__;
        }

        public static leak_B random_value()
        {
            var __value__ = new leak_B();
            // Both lists get exactly three elements from xde_leak_A.random_value.
            Int32 _list_len220 = 3;
            __value__.AA = new XSMList<leak_A>(_list_len220);
            for (Int32 i = 0; i < _list_len220; i++)
            {
                __value__.AA.Add(xde_leak_A.random_value());
            }
            Int32 _list_len222 = 3;
            __value__.AB = new XSMList<leak_A>(_list_len222);
            for (Int32 i = 0; i < _list_len222; i++)
            {
                __value__.AB.Add(xde_leak_A.random_value());
            }
            return __value__;
        }

        public void Write(Stream dest, leak_B value)
        {
            // The stream form writes the two-field header and then AA before AB, matching the
            // buffer layout's order.
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write(dest, value.AA);
            Registry.Write(dest, value.AB);
        }

        public void Read(Stream src, ref leak_B value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.AA);
            Registry.Read(src, ref value.AB);
        }

        public leak_B DefaultValue()
        {
            return default_value();
        }
    }
}
