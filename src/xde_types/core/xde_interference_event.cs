/*
 * Encodes interference_event as a three-element array: body1 and body2 go through xde_ref,
 * followed by a nested array of the mesh values. size predicts the number of bytes serialize will
 * write. serialize writes at a caller-given offset in a buffer and returns the bytes used.
 * deserialize reads the same layout back into an existing instance and reuses its mesh list. Write
 * and Read repeat the order on streams via Registry.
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
    public class xde_interference_event : ISerializer<interference_event>
    {
        public static
        Int32 size(ref interference_event _value)
        {
            Int32 size = 0;

            // Starts with the outer header for three fields. Each later term adds one field's
            // length, in the order serialize writes them.
            size += xsm_headers.headerSize3(3);
            size += xde_ref.size(ref _value.body1);
            size += xde_ref.size(ref _value.body2);
            if (_value.meshes != null)
            {
                size += xsm_headers.headerSize3(_value.meshes.Count);
                if (_value.meshes.Count > 0)
                {
                    // When xde_ref reports a fixed size, the first element's size stands for every
                    // element: 4 meshes of k bytes each add 4*k without visiting the rest.
                    if (xde_ref.fixedSize)
                    {
                        Int64 value = _value.meshes[0];
                        size += _value.meshes.Count * (Int32)xde_ref.size(ref value);
                    }
                    else
                    {
                        for (Int32 i = 0; i < _value.meshes.Count; i++)
                        {
                            Int64 value = _value.meshes[i];
                            size += xde_ref.size(ref value);
                        }
                    }
                }
            }
            return size;
        }

        public static
        Int32 serialize(byte[] dest, interference_event value, Int32 offset)
        {
            // size is both the total returned and the cursor. Each write goes to offset + size, so
            // the fields land back to back.
            Int32 size = 0;

            size += xsm_headers.serializeArrayHeader(dest, 3, offset + size);
            size += xde_ref.serialize(dest, value.body1, offset + size);
            size += xde_ref.serialize(dest, value.body2, offset + size);
            size += xsm_headers.serializeArrayHeader(dest, value.meshes.Count, offset + size);
            for (Int32 i = 0; i < value.meshes.Count; i++)
            {
                size += xde_ref.serialize(dest, value.meshes[i], offset + size);
            }
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref interference_event _value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _msg_size_len = 0;

            // _value must already reference an instance, because body1, body2 and meshes are
            // written through it. The outer count goes into _msg_size_len and is not used
            // afterwards; fields are read in the fixed order serialize writes them.
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _msg_size_len);
            size += xde_ref.deserialize(src, ref _value.body1, offset + size);
            size += xde_ref.deserialize(src, ref _value.body2, offset + size);
            Int32 _list_size = 0;
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _list_size);
            // Rejects a negative count, or one larger than the bytes left after the list header,
            // before anything is allocated. With a 40-byte buffer, offset 0 and 12 bytes already
            // read, at most 28 entries pass.
            if (_list_size < 0 || _list_size > src.Length - (offset + size))
            {
                throw new InvalidDataException("List length exceeds remaining message data.");
            }
            if (_value.meshes == null)
            {
                _value.meshes = new XSMList<Int64>(_list_size);
                for (Int32 i = 0; i < _list_size; i++)
                {
                    _value.meshes[i] = xde_ref.default_value();
                }
            }
            else if (_value.meshes.Capacity < _list_size)
            {
                // Growing the list keeps the slots below the old capacity and fills only the new
                // ones with defaults. A list that already has room is reused as it is.
                Int32 _replication_index = _value.meshes.Capacity;
                _value.meshes.Capacity = _list_size;
                for (Int32 j = _replication_index; j < _list_size; j++)
                {
                    _value.meshes[j] = xde_ref.default_value();
                }
            }

            // Count is set before the loop, and each element is decoded in place through Data[i].
            // A longer list left from an earlier read is therefore cut to the new length.
            _value.meshes.Count = _list_size;
            for (Int32 i = 0; i < _list_size; i++)
            {
                size += xde_ref.deserialize(src, ref _value.meshes.Data[i], offset + size);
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

        public static interference_event default_value()
        {
            var __value__ = new interference_event();
            __value__.body1 = xde_ref.default_value();
            __value__.body2 = xde_ref.default_value();
            __value__.meshes = new XSMList<Int64>();
            return __value__;
        }

        public static interference_event random_value()
        {
            var __value__ = new interference_event();
            __value__.body1 = xde_ref.random_value();
            __value__.body2 = xde_ref.random_value();
            Int32 _list_len232 = 3;
            __value__.meshes = new XSMList<Int64>(_list_len232);
            for (Int32 i = 0; i < _list_len232; i++)
            {
                __value__.meshes.Add(xde_ref.random_value());
            }
            return __value__;
        }

        public void Write(Stream dest, interference_event value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write(dest, value.body1);
            Registry.Write(dest, value.body2);
            Registry.Write(dest, value.meshes);
        }

        public void Read(Stream src, ref interference_event value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.body1);
            Registry.Read(src, ref value.body2);
            Registry.Read(src, ref value.meshes);
        }

        public interference_event DefaultValue()
        {
            return default_value();
        }
    }
}
