/*
 * Holds one right and one left moticon_sole and converts the pair to and from bytes. moticon_frame
 * gives value equality by comparing both soles. xde_moticon_frame encodes a frame as an array
 * header announcing two entries, followed by the right sole and then the left. Two paths exist:
 * size, serialize and deserialize work on a byte array at an offset and return byte counts, while
 * Write and Read go through Registry on a Stream. In both paths, reading must follow the same
 * field order as writing.
 */
using System;
using System.IO;
using xde_types;
using almedor.serialization.msgpack;
using UnityEngine;

namespace xde_types
{
    public class moticon_frame
{
    public moticon_sole right_sole;
    public moticon_sole left_sole;

    public override bool Equals(object x)
    {
        return x is moticon_frame && right_sole.Equals(((moticon_frame)x).right_sole) && left_sole.Equals(((moticon_frame)x).left_sole);
    }
    public override int GetHashCode()
    {
        // XOR of the two sole hashes, so a frame and its mirror image with right and left swapped
        // get the same hash code.
        return 0 
            ^ right_sole.GetHashCode()
            ^ left_sole.GetHashCode();
    }
    public static bool operator==(moticon_frame l, moticon_frame r)
    {  
        // Two null frames compare equal, and a null frame never equals a non-null one.
        if(l is null) return r is null;
        if(r is null) return false;
        return true
            && l.right_sole == r.right_sole
            && l.left_sole == r.left_sole;
    }
    public static bool operator!=(moticon_frame l, moticon_frame r)
    {  
        return !(l == r);
    }
}
    public class xde_moticon_frame: ISerializer<moticon_frame>
{
    public static int size(ref moticon_frame _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(2);
        size += xde_moticon_sole.size(ref _value.right_sole);
        size += xde_moticon_sole.size(ref _value.left_sole);
        return size;
    }

    public static int serialize(byte[] dest, moticon_frame value, int offset)
    {
        int size = 0;
        // Each step writes at offset + size, so the soles follow the header back to back and the
        // return value is the total number of bytes written. dest must already hold at least
        // size(ref value) bytes from offset.
        size += xsm_headers.serializeArrayHeader(dest, 2, offset + size);
        size += xde_moticon_sole.serialize(dest, value.right_sole, offset + size);
        size += xde_moticon_sole.serialize(dest, value.left_sole, offset + size);
        return size;
    }

    public static int deserialize(byte[] src, ref moticon_frame _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        // Both soles are decoded by ref into the frame's existing fields, so _value must not be
        // null.
        size += xde_moticon_sole.deserialize(src, ref _value.right_sole, offset + size);
        size += xde_moticon_sole.deserialize(src, ref _value.left_sole, offset + size);
        return size;
    }

    public void Write(Stream dest, moticon_frame value)
    {
        xsm_headers.WriteArrayHeader(2, dest);
        Registry.Write<moticon_sole>(dest, value.right_sole);
        Registry.Write<moticon_sole>(dest, value.left_sole);
    }

    public void Read(Stream src, ref moticon_frame value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<moticon_sole>(src, ref value.right_sole);
        Registry.Read<moticon_sole>(src, ref value.left_sole);
    }

    public static bool fixedSize
    {
        get
        {
            // Apart from the soles, the frame holds only its header, so it is fixed-size exactly
            // when the sole type is.
            if (!xde_moticon_sole.fixedSize)
                return false;
            if (!xde_moticon_sole.fixedSize)
                return false;
            return true;
        }
    }

    public moticon_frame DefaultValue()
    {
        return default_value();
    }
    public static moticon_frame default_value()
    {
        return new moticon_frame()
		{
			right_sole = xde_moticon_sole.default_value(),
			left_sole = xde_moticon_sole.default_value()
		};
    }
    public static moticon_frame random_value()
    {
        moticon_frame result = new moticon_frame();
		result.right_sole = (xde_moticon_sole.random_value());
		result.left_sole = (xde_moticon_sole.random_value());
        return result;
    }
}

}
