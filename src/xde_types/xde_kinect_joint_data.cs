/*
 * Converts kinect_joint_data to and from a four-entry array of body id, joint id, position and
 * tracking state, each through its own field serializer. size, serialize, deserialize and the
 * stream Write and Read all walk the fields in that order, so any change to one must be made in
 * all of them. fixedSize lets list serializers size a joint list from a single element.
 */
using xde.unity.math;
using System.IO;

using System;
namespace xde_types
{
public class xde_kinect_joint_data : almedor.serialization.msgpack.ISerializer<kinect_joint_data>
{

        public static int size(ref kinect_joint_data _value)
        {
            // Header for four entries plus each field's encoded size; there are no optional parts,
            // so there are no branches.
            int size = 0 + almedor.serialization.msgpack.xsm_headers.headerSize3(4) + xde_int.size(ref _value.body_id) + xde_int.size(ref _value.joint_id) + xde_displacementf.size(ref _value.position) + xde_int.size(ref _value.tracking_state);
            return size;
        }

        /// <summary>
        /// Each field lands at offset plus the bytes written so far; the sum is returned so a
        /// caller can place the next item.
        /// </summary>
        public static int serialize(byte[] dest, kinect_joint_data value, int offset)
        {
            int size = 0;

            size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, offset + size);
            size += xde_int.serialize(dest, value.body_id, offset + size);
            size += xde_int.serialize(dest, value.joint_id, offset + size);
            size += xde_displacementf.serialize(dest, value.position, offset + size);
            size += xde_int.serialize(dest, value.tracking_state, offset + size);
            return size;
        }

        public static int deserialize(byte[] src, ref kinect_joint_data _value, int offset)
        {
            int size = 0;
            int count_ser_kinect_joint_data_serialize4 = 0;
            // Reading the header advances past it; the four fields then decode straight into
            // _value, which must be non-null.
            size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count_ser_kinect_joint_data_serialize4);
            
            size += xde_int.deserialize(src, ref _value.body_id, offset + size);
            size += xde_int.deserialize(src, ref _value.joint_id, offset + size);
            size += xde_displacementf.deserialize(src, ref _value.position, offset + size);
            size += xde_int.deserialize(src, ref _value.tracking_state, offset + size);
            return size;
        }

        public void Write(Stream dest, kinect_joint_data value)
        {
            // The stream header count must equal the four fields Write emits.
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(4, dest);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.body_id);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.joint_id);
            almedor.serialization.msgpack.Registry.Write<xde.unity.math.Displacement>(dest, value.position);
            almedor.serialization.msgpack.Registry.Write<System.Int32>(dest, value.tracking_state);
        }

        public void Read(Stream src, ref kinect_joint_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.body_id);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.joint_id);
            almedor.serialization.msgpack.Registry.Read<xde.unity.math.Displacement>(src, ref value.position);
            almedor.serialization.msgpack.Registry.Read<System.Int32>(src, ref value.tracking_state);
        }

        /// <summary>
        /// True only when every field's serializer reports a fixed length, checked once per field
        /// in declaration order; list serializers then multiply one joint's size by the count.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_int.fixedSize) return false;
                if (!xde_int.fixedSize) return false;
                if (!xde_displacementf.fixedSize) return false;
                if (!xde_int.fixedSize) return false;
                return true;
            }
        }


        public kinect_joint_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Each field takes its own serializer's default; list deserializers use this to fill new
        /// slots.
        /// </summary>
        public static kinect_joint_data default_value()
        {
            return new kinect_joint_data
            {
                body_id = xde_int.default_value(),
                joint_id = xde_int.default_value(),
                position = xde_displacementf.default_value(),
                tracking_state = xde_int.default_value()
            };
        }

        /// <summary>
        /// Each field gets an independent random value from its own serializer.
        /// </summary>
        public static kinect_joint_data random_value()
        {
            return new kinect_joint_data
            {
                body_id = xde_int.random_value(),
                joint_id = xde_int.random_value(),
                position = xde_displacementf.random_value(),
                tracking_state = xde_int.random_value()
            };
        }
}
}
