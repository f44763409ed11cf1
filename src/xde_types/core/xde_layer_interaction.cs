/*
 * Encodes layer_interaction as a four-element array: layerA and layerB through xde_int, then mode
 * and monitoring through their enum serializers. size, serialize and deserialize all visit the
 * fields in this same order and return byte counts, with offset plus the running size as the
 * cursor. Write and Read follow the order on streams via Registry. Unlike the list-bearing types,
 * its size may be fixed, depending on the field serializers.
 */
using System;
using System.IO;
using almedor.serialization;
using almedor.serialization.msgpack;
using uint64_t = System.UInt64;
using byte_t = System.Byte;
using String = System.String;
using verb_t = System.Byte;

namespace xde_types.core
{
    public class xde_layer_interaction : ISerializer<layer_interaction>
    {
        public static
        Int32 size(ref layer_interaction _value)
        {
            Int32 size = 0;

            // The four-field header plus each field's length. There is no list here, so no
            // per-element loop is needed.
            size += xsm_headers.headerSize3(4);
            size += xde_int.size(ref _value.layerA);
            size += xde_int.size(ref _value.layerB);
            size += xde_collision_mode.size(ref _value.mode);
            size += xde_monitoring_mode.size(ref _value.monitoring);
            return size;
        }

        public static
        Int32 serialize(byte[] dest, layer_interaction value, Int32 offset)
        {
            Int32 size = 0;

            size += xsm_headers.serializeArrayHeader(dest, 4, offset + size);
            size += xde_int.serialize(dest, value.layerA, offset + size);
            size += xde_int.serialize(dest, value.layerB, offset + size);
            size += xde_collision_mode.serialize(dest, value.mode, offset + size);
            size += xde_monitoring_mode.serialize(dest, value.monitoring, offset + size);
            return size;
        }

        public static
        Int32 deserialize(byte[] src, ref layer_interaction _value, Int32 offset)
        {
            Int32 size = 0;
            Int32 _msg_size_len = 0;

            // _value must already be an instance, since its fields are assigned in place. The
            // header count read into _msg_size_len is left unused.
            size += xsm_headers.deserializeArrayHeader(src, offset + size, ref _msg_size_len);
            size += xde_int.deserialize(src, ref _value.layerA, offset + size);
            size += xde_int.deserialize(src, ref _value.layerB, offset + size);
            size += xde_collision_mode.deserialize(src, ref _value.mode, offset + size);
            size += xde_monitoring_mode.deserialize(src, ref _value.monitoring, offset + size);
            return size;
        }

        public static Boolean fixedSize
        {
            get
            {
                // One check per field, in declaration order, so xde_int is tested twice: once for
                // layerA and once for layerB. The type counts as fixed-size only if all four pass.
                if (!xde_int.fixedSize)
                    return false;
                if (!xde_int.fixedSize)
                    return false;
                if (!xde_collision_mode.fixedSize)
                    return false;
                if (!xde_monitoring_mode.fixedSize)
                    return false;
                return true;
            }
        }

        public static layer_interaction default_value()
        {
            var __value__ = new layer_interaction();
            // Each field takes its serializer's default, so mode starts as NONE and monitoring as
            // NO_MONITORING.
            __value__.layerA = xde_int.default_value();
            __value__.layerB = xde_int.default_value();
            __value__.mode = xde_collision_mode.default_value();
            __value__.monitoring = xde_monitoring_mode.default_value();
            return __value__;
        }

        public static layer_interaction random_value()
        {
            var __value__ = new layer_interaction();
            __value__.layerA = xde_int.random_value();
            __value__.layerB = xde_int.random_value();
            // mode becomes CONTACT and monitoring ACTIVE_MONITORING, the fixed test values of
            // those serializers.
            __value__.mode = xde_collision_mode.random_value();
            __value__.monitoring = xde_monitoring_mode.random_value();
            return __value__;
        }

        public void Write(Stream dest, layer_interaction value)
        {
            // The stream form uses the same four-field header count and field order as serialize.
            xsm_headers.WriteArrayHeader(4, dest);
            Registry.Write(dest, value.layerA);
            Registry.Write(dest, value.layerB);
            Registry.Write(dest, value.mode);
            Registry.Write(dest, value.monitoring);
        }

        public void Read(Stream src, ref layer_interaction value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.layerA);
            Registry.Read(src, ref value.layerB);
            Registry.Read(src, ref value.mode);
            Registry.Read(src, ref value.monitoring);
        }

        public layer_interaction DefaultValue()
        {
            return default_value();
        }
    }
}
