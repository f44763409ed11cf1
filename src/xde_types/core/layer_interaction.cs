/*
 * Describes how a pair of layers interacts. Each layer is given by an Int32 index, and the pair
 * has a collision_mode and a monitoring_mode. Equality covers all four fields. The == and !=
 * operators compare those fields directly once null operands are dealt with.
 */
using System;
using almedor.serialization;
using almedor.serialization.msgpack;
using uint64_t = System.UInt64;
using byte_t = System.Byte;
using String = System.String;
using verb_t = System.Byte;

namespace xde_types.core
{
    public class layer_interaction
    {
        public Int32 layerA;
        public Int32 layerB;
        public collision_mode mode;
        public monitoring_mode monitoring;
        public override Boolean Equals(object v)
        {
            return v is layer_interaction && layerA.Equals(((layer_interaction)v).layerA) && layerB.Equals(((layer_interaction)v).layerB) && mode.Equals(((layer_interaction)v).mode) && monitoring.Equals(((layer_interaction)v).monitoring);
        }

        public override Int32 GetHashCode()
        {
            // The four field hashes are XORed together, and an Int32 hashes to its own value. So
            // layerA 2 with layerB 7 hashes the same as layerA 7 with layerB 2, and two equal
            // layer indices cancel each other out.
            Int32 hash = 0;
            hash = hash ^ layerA.GetHashCode();
            hash = hash ^ layerB.GetHashCode();
            hash = hash ^ mode.GetHashCode();
            hash = hash ^ monitoring.GetHashCode();
            return hash;
        }

        public static Boolean operator==(layer_interaction l, layer_interaction r)
        {
            if ((Object)l == null)
            {
                return (Object)r == null;
            }
            else if ((Object)r == null)
            {
                return false;
            }
            return true && l.layerA == r.layerA && l.layerB == r.layerB && l.mode == r.mode && l.monitoring == r.monitoring;
        }

        public static Boolean operator!=(layer_interaction l, layer_interaction r)
        {
            return !(l == r);
        }
    }
}
