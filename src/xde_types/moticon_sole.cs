/*
 * Stores a Vector2 cop and a float force, compares them by value, and converts them to and from
 * bytes. xde_moticon_sole writes an array header announcing two entries, then cop through the
 * Vector2 serializer and force through the float serializer, on either a byte array or a Stream.
 * Reads follow the same order. The frame serializer calls into this one for each of its two soles.
 */
using System;
using System.IO;
using UnityEngine;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class moticon_sole
{
    public Vector2 cop;
    public float force;

    public override bool Equals(object x)
    {
        // Vector2.Equals and float.Equals are exact, and float.Equals treats a NaN force as equal
        // to itself.
        return x is moticon_sole && cop.Equals(((moticon_sole)x).cop) && force.Equals(((moticon_sole)x).force);
    }
    public override int GetHashCode()
    {
        return 0 
            ^ cop.GetHashCode()
            ^ force.GetHashCode();
    }
    public static bool operator==(moticon_sole l, moticon_sole r)
    {  
        if(l is null) return r is null;
        if(r is null) return false;
        // Unity's Vector2 == treats vectors within a tiny distance as equal, and float == makes
        // NaN unequal to itself. So this operator and Equals can disagree on near-equal cop values
        // or on a NaN force.
        return true
            && l.cop == r.cop
            && l.force == r.force;
    }
    public static bool operator!=(moticon_sole l, moticon_sole r)
    {  
        return !(l == r);
    }
}

    public class xde_moticon_sole: ISerializer<moticon_sole>
{
    public static int size(ref moticon_sole _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(2);
        size += xde_vector2f.size(ref _value.cop);
        size += xde_float.size(ref _value.force);
        return size;
    }

    public static int serialize(byte[] dest, moticon_sole value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 2, offset + size);
        size += xde_vector2f.serialize(dest, value.cop, offset + size);
        size += xde_float.serialize(dest, value.force, offset + size);
        return size;
    }

    public static int deserialize(byte[] src, ref moticon_sole _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        size += xde_vector2f.deserialize(src, ref _value.cop, offset + size);
        size += xde_float.deserialize(src, ref _value.force, offset + size);
        return size;
    }

    public void Write(Stream dest, moticon_sole value)
    {
        xsm_headers.WriteArrayHeader(2, dest);
        Registry.Write<Vector2>(dest, value.cop);
        Registry.Write<float>(dest, value.force);
    }

    public void Read(Stream src, ref moticon_sole value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<Vector2>(src, ref value.cop);
        Registry.Read<float>(src, ref value.force);
    }

    public static bool fixedSize
    {
        get
        {
            // The sole is fixed-size only when both the Vector2 and float encodings have a
            // constant length, which lets list serializers multiply one element's size by the
            // count.
            if (!xde_vector2f.fixedSize)
                return false;
            if (!xde_float.fixedSize)
                return false;
            return true;
        }
    }

    public moticon_sole DefaultValue()
    {
        return default_value();
    }
    public static moticon_sole default_value()
    {
        return new moticon_sole()
		{
			cop = xde_vector2f.default_value(),
			force = xde_float.default_value()
		};
    }
    public static moticon_sole random_value()
    {
        moticon_sole result = new moticon_sole();
		result.cop = (xde_vector2f.random_value());
		result.force = (xde_float.random_value());
        return result;
    }
}

}
