/*
 * Encodes interference_list as a one-element array whose single field is the events list. That
 * list is written as an array header followed by each event through xde_interference_event. size,
 * serialize and deserialize share this layout and return byte counts, using offset plus the
 * running size as the position. deserialize refills an existing instance in place. Write and Read
 * send the same shape through Registry on streams.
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
    public class xde_interference_list : ISerializer<interference_list>
    {
        public static
        Int32 size(ref interference_list _value)
        {
            Int32 size = 0;

            size += xsm_headers.headerSize3(1);
            if (_value.events != null)
            {
                size += xsm_headers.headerSize3(_value.events.Count);
                if (_value.events.Count > 0)
                {
                    // xde_interference_event.fixedSize is false, so each event is sized
                    // individually in the loop below; the multiply branch runs only if that flag
                    // changes.
                    if (xde_interference_event.fixedSize)
                    {
                        interference_event value = _value.events[0];
                        size += _value.events.Count * (Int32)xde_interference_event.size(ref value);
                    }
                    else
                    {
                        for (Int32 i = 0; i < _value.events.Count; i++)
                        {
                            interference_event value = _value.events[i];
                            size += xde_interference_event.size(ref value);
                        }
                    }
                }
            }
            return size;
        }

        public static
        Int32 serialize(byte[] dest, interference_list value, Int32 offset)
        {
            Int32 size = 0;

            // Writes the one-field outer header, then the events header, then each event back to
            // back, with offset + size as the cursor.
            size += xsm_headers.serializeArrayHeader(dest, 1, offset + size);
            size += xsm_headers.serializeArrayHeader(dest, value.events.Count, offset + size);
            for (Int32 i = 0; i < value.events.Count; i++)
            {
                size += xde_interference_event.serialize(dest, value.events[i], offset + size);
            }
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref interference_list _value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _msg_size_len = 0;

            // The one-field outer count is read and left unused; the events array header follows
            // directly.
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _msg_size_len);
            Int32 _list_size = 0;
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _list_size);
            // Refuses a negative count, or a count greater than the bytes remaining after the
            // header, before creating or resizing the list.
            if (_list_size < 0 || _list_size > src.Length - (offset + size))
            {
                throw new InvalidDataException("List length exceeds remaining message data.");
            }
            if (_value.events == null)
            {
                // Every new slot receives a default_value instance. This is needed because
                // xde_interference_event.deserialize writes through the event it is given and
                // cannot fill a null slot. Events already present in the list are kept and
                // overwritten field by field.
                _value.events = new XSMList<interference_event>(_list_size);
                for (Int32 i = 0; i < _list_size; i++)
                {
                    _value.events[i] = xde_interference_event.default_value();
                }
            }
            else if (_value.events.Capacity < _list_size)
            {
                Int32 _replication_index = _value.events.Capacity;
                _value.events.Capacity = _list_size;
                for (Int32 j = _replication_index; j < _list_size; j++)
                {
                    _value.events[j] = xde_interference_event.default_value();
                }
            }

            // Count becomes the decoded length before reading, and each event is decoded in place
            // through Data[i].
            _value.events.Count = _list_size;
            for (Int32 i = 0; i < _list_size; i++)
            {
                size += xde_interference_event.deserialize(src, ref _value.events.Data[i], offset + size);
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

        public static interference_list default_value()
        {
            var __value__ = new interference_list();
            __value__.events = new XSMList<interference_event>();
            return __value__;
        }

        public static interference_list random_value()
        {
            var __value__ = new interference_list();
            // Builds exactly three events, each from xde_interference_event.random_value.
            Int32 _list_len233 = 3;
            __value__.events = new XSMList<interference_event>(_list_len233);
            for (Int32 i = 0; i < _list_len233; i++)
            {
                __value__.events.Add(xde_interference_event.random_value());
            }
            return __value__;
        }

        public void Write(Stream dest, interference_list value)
        {
            // The stream form keeps the same one-field header and hands the events list to
            // Registry.
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write(dest, value.events);
        }

        public void Read(Stream src, ref interference_list value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.events);
        }

        public interference_list DefaultValue()
        {
            return default_value();
        }
    }
}
