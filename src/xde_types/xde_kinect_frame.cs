/*
 * Converts kinect_frame to and from bytes as a two-entry array of frame id and body list, with
 * each body handled by xde_kinect_body_data and, below it, each joint by xde_kinect_joint_data.
 * size, serialize and deserialize walk the same layout, so a buffer sized by size fits what
 * serialize writes at that offset. deserialize refills an existing frame and reuses its body
 * objects. Write and Read are the stream counterparts through the Registry.
 */
using System.IO;

using System;
namespace xde_types
{
public class xde_kinect_frame : almedor.serialization.msgpack.ISerializer<kinect_frame>
{

        public static int size(ref kinect_frame _value)
        {
            int size = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(2) + xde_int.size(ref _value.frame_id);
            if (_value.bodies != null)
            {
                size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.bodies.Count);
                if (_value.bodies.Count > 0)
                {
                    if (xde_kinect_body_data.fixedSize)
                    {
                    	kinect_body_data temp_expression_30 = _value.bodies[0];
                        size += _value.bodies.Count * xde_kinect_body_data.size(ref temp_expression_30);
                    }
                    else
                    {
                        // Each body is sized on its own because bodies can differ in joint count,
                        // e.g. bodies with 2 and 5 joints give different sizes.
                        for (int i = 0; i < _value.bodies.Count; i++)
                        {
                        	kinect_body_data temp_expression_31 = _value.bodies[i];
                            size += xde_kinect_body_data.size(ref temp_expression_31);
                        }
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// dest must already hold size(value) bytes past offset; nothing here checks the buffer
        /// length.
        /// </summary>
        public static int serialize(byte[] dest, kinect_frame value, int offset)
        {
            int size = 0;

            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + size);
            size += xde_int.serialize(dest, value.frame_id, offset + size);
            // Each body is then written with its own header, id and joint list, so frame bytes
            // nest three levels of arrays.
            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.bodies.Count, offset + size);
            for (int i = 0; i < value.bodies.Count; i++)
            {
                size += xde_kinect_body_data.serialize(dest, value.bodies[i], offset + size);
            }
            return size;
        }

        public static int deserialize(byte[] src, ref kinect_frame _value, int offset)
        {
            int size = 0;
            int count_ser_xde_kinect_frame_t3730 = 0;
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_xde_kinect_frame_t3730);
            
            size += xde_int.deserialize(src, ref _value.frame_id, offset + size);
            int count_ser_bodies_serialize36 = 0;
            // Reads the body count that serialize placed after the frame id.
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_bodies_serialize36);
            // Rejects a count that could not fit in the remaining bytes before growing any list;
            // e.g. offset + size = 40 in a 50-byte buffer allows at most 10 bodies.
            if (count_ser_bodies_serialize36 < 0 || count_ser_bodies_serialize36 > src.Length - (offset + size))
                throw new InvalidDataException("Array length exceeds remaining buffer.");
            // A missing list is created with one default body per slot so the body deserializer
            // has objects to fill.
            if (_value.bodies == null)
            {
                _value.bodies = new XSMList<kinect_body_data>(count_ser_bodies_serialize36);
                for (int i = 0; i < count_ser_bodies_serialize36; i++)
                {
                    _value.bodies[i] = xde_kinect_body_data.default_value();
                }
            }
            else if (_value.bodies.Capacity < count_ser_bodies_serialize36)
            {
                // The old capacity is kept so only newly added slots receive default bodies;
                // existing bodies keep their objects, including their joint lists for reuse.
                int lastCapacity = _value.bodies.Capacity;
                _value.bodies.Capacity = count_ser_bodies_serialize36;
                for (int i = lastCapacity; i < count_ser_bodies_serialize36; i++)
                {
                    _value.bodies[i] = xde_kinect_body_data.default_value();
                }
            }
            _value.bodies.Count = count_ser_bodies_serialize36;
            for (int i = 0; i < count_ser_bodies_serialize36; i++)
            {
                // Each body decodes in place, and its own deserialize reuses that body's joint
                // list the same way.
                size += xde_kinect_body_data.deserialize(src, ref _value.bodies.Data[i], offset + size);
            }
            return size;
        }

        public void Write(Stream dest, kinect_frame value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.frame_id);
            almedor.serialization.msgpack.Registry.Write<XSMList<kinect_body_data>>(dest, value.bodies);
        }

        public void Read(Stream src, ref kinect_frame value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.frame_id);
            almedor.serialization.msgpack.Registry.Read<XSMList<kinect_body_data>>(src, ref value.bodies);
        }

        /// <summary>
        /// False because the body count varies per frame.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return false;
            }
        }


        public kinect_frame DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Starts with an empty body list, not null, so a default frame can be sized and
        /// serialized.
        /// </summary>
        public static kinect_frame default_value()
        {
            return new kinect_frame
            {
                frame_id = xde_int.default_value(),
                bodies = new XSMList<kinect_body_data>()
            };
        }

        /// <summary>
        /// Sample frame with 3 random bodies, each holding 3 random joints.
        /// </summary>
        public static kinect_frame random_value()
        {
            kinect_frame value = new kinect_frame();
            value.frame_id = xde_int.random_value();
            int len33 = 3;
            value.bodies = new XSMList<kinect_body_data>(len33);
            for (int i = 0; i < len33; i++)
            {
                value.bodies.Add(xde_kinect_body_data.random_value());
            }
            return value;
        }
}
}
