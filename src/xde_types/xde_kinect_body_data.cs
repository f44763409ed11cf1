/*
 * Converts kinect_body_data to and from bytes as a two-entry array of body id and joint list,
 * passing each joint to xde_kinect_joint_data. size gives the byte count that serialize then
 * writes from an offset, so a buffer is sized with size first. deserialize reads the same layout
 * back into an existing record, reusing its joint list and joint objects. Write and Read carry the
 * same layout over streams through the Registry, and default_value and random_value build empty
 * and sample records.
 */
using System.IO;

using System;
namespace xde_types
{
public class xde_kinect_body_data : almedor.serialization.msgpack.ISerializer<kinect_body_data>
{

        public static int size(ref kinect_body_data _value)
        {
            // Counts the outer two-entry header and the encoded body id; the joint list's header
            // and entries are added below when the list exists.
            int size = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(2) + xde_int.size(ref _value.body_id);
            if (_value.joints != null)
            {
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.joints.Count);
                if (_value.joints.Count > 0)
                {
                    // When every joint encodes to one length, the first joint's size times the
                    // count replaces the loop, e.g. 3 joints of 20 bytes each add 60.
                    if (xde_kinect_joint_data.fixedSize)
                    {
                    	kinect_joint_data temp_expression_20 = _value.joints[0];
                        size += _value.joints.Count * xde_kinect_joint_data.size(ref temp_expression_20);
                    }
                    else
                    {
                        for (int i = 0; i < _value.joints.Count; i++)
                        {
                        	kinect_joint_data temp_expression_21 = _value.joints[i];
                            size += xde_kinect_joint_data.size(ref temp_expression_21);
                        }
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Returns the bytes written; dest needs room for size(value) bytes from offset because
        /// nothing here checks its length.
        /// </summary>
        public static int serialize(byte[] dest, kinect_body_data value, int offset)
        {
            int size = 0;

            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + size);
            size += xde_int.serialize(dest, value.body_id, offset + size);
            // The count precedes the joints so deserialize knows how many to read.
            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.joints.Count, offset + size);
            for (int i = 0; i < value.joints.Count; i++)
            {
                size += xde_kinect_joint_data.serialize(dest, value.joints[i], offset + size);
            }
            return size;
        }

        public static int deserialize(byte[] src, ref kinect_body_data _value, int offset)
        {
            int size = 0;
            int count_ser_kinect_body_data_serialize7 = 0;
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_kinect_body_data_serialize7);
            
            size += xde_int.deserialize(src, ref _value.body_id, offset + size);
            int count_ser_joints_serialize8 = 0;
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_joints_serialize8);
            // A count above the bytes left is rejected before any list is allocated, e.g. 10 bytes
            // left and a count of 11 throws InvalidDataException.
            if (count_ser_joints_serialize8 < 0 || count_ser_joints_serialize8 > src.Length - (offset + size))
                throw new InvalidDataException("Array length exceeds remaining buffer.");
            // Slots get default objects because the joint deserializer writes into the fields of
            // the object it is given.
            if (_value.joints == null)
            {
                _value.joints = new XSMList<kinect_joint_data>(count_ser_joints_serialize8);
                for (int i = 0; i < count_ser_joints_serialize8; i++)
                {
                    _value.joints[i] = xde_kinect_joint_data.default_value();
                }
            }
            else if (_value.joints.Capacity < count_ser_joints_serialize8)
            {
                // Only slots from the old capacity upward get defaults; joint objects already
                // below it are kept and overwritten.
                int lastCapacity = _value.joints.Capacity;
                _value.joints.Capacity = count_ser_joints_serialize8;
                for (int i = lastCapacity; i < count_ser_joints_serialize8; i++)
                {
                    _value.joints[i] = xde_kinect_joint_data.default_value();
                }
            }
            _value.joints.Count = count_ser_joints_serialize8;
            for (int i = 0; i < count_ser_joints_serialize8; i++)
            {
                // The backing-array slot goes by ref so each joint decodes into the object already
                // there.
                size += xde_kinect_joint_data.deserialize(src, ref _value.joints.Data[i], offset + size);
            }
            return size;
        }

        public void Write(Stream dest, kinect_body_data value)
        {
            // The stream form writes the same two-entry layout, each field through the Registry
            // entry for its type; Read consumes them in this order.
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.body_id);
            almedor.serialization.msgpack.Registry.Write<XSMList<kinect_joint_data>>(dest, value.joints);
        }

        public void Read(Stream src, ref kinect_body_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.body_id);
            almedor.serialization.msgpack.Registry.Read<XSMList<kinect_joint_data>>(src, ref value.joints);
        }

        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }


        public kinect_body_data DefaultValue()
        {
            return default_value();
        }

        public static kinect_body_data default_value()
        {
            return new kinect_body_data
            {
                body_id = xde_int.default_value(),
                joints = new XSMList<kinect_joint_data>()
            };
        }

        public static kinect_body_data random_value()
        {
            kinect_body_data value = new kinect_body_data();
            value.body_id = xde_int.random_value();
            int len16 = 3;
            value.joints = new XSMList<kinect_joint_data>(len16);
            for (int i = 0; i < len16; i++)
            {
                value.joints.Add(xde_kinect_joint_data.random_value());
            }
            return value;
        }
}
}
