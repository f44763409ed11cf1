/*
 * Wraps a list of xde.unity.math.Vector3d positions with null-aware value equality. It serializes
 * like the other list wrappers: a one-entry outer header, an inner header with the element count,
 * then each vector through xde_vector3d. Decoding into an existing value reuses its list and grows
 * capacity only as needed.
 */
using System;
using System.Linq;
using System.IO;
using xde_types;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class vector_vector3d
{
    public XSMList<xde.unity.math.Vector3d> positions;

    public override bool Equals(object x)
    {
        // Unlike ==, this calls SequenceEqual on positions directly, so this instance needs a
        // non-null list.
        return x is vector_vector3d && positions.SequenceEqual(((vector_vector3d)x).positions);
    }
    public override int GetHashCode()
    {
        return 0 
            ^ positions.GetHashCode();
    }
    public static bool operator==(vector_vector3d l, vector_vector3d r)
    {  
        // Two null wrappers are equal, and a single null one is not. Otherwise the lists are equal
        // when they are the same reference, including both null, or when both are non-null with
        // equal elements in the same order.
        if(l is null) return r is null;
        if(r is null) return false;
        return true
            && (l.positions == r.positions || l.positions != null && r.positions != null && l.positions.SequenceEqual(r.positions));
    }
    public static bool operator!=(vector_vector3d l, vector_vector3d r)
    {  
        return !(l == r);
    }
}
    public class xde_vector_vector3d: ISerializer<vector_vector3d>
{
    public static int size(ref vector_vector3d _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(1);
        // A null list contributes only the outer header to the size.
        if (_value.positions != null)
        {
            size += xsm_headers.headerSize3(_value.positions.Count);
            if (_value.positions.Count > 0)
            {
                // If each Vector3d encodes to a constant length, the first element's size times
                // Count is used; for example, 5 vectors of 30 bytes add 150 bytes.
                if (xde_vector3d.fixedSize)
                {
                    xde.unity.math.Vector3d tmp_0 = _value.positions[0];
                    size += _value.positions.Count * xde_vector3d.size(ref tmp_0);
                }
                else
                {
                    for (int i0 = 0; i0 < _value.positions.Count; i0++)
                    {
                        xde.unity.math.Vector3d tmp_0 = _value.positions[i0];
                        size += xde_vector3d.size(ref tmp_0);
                    }
                }
            }
        }
        return size;
    }

    public static int serialize(byte[] dest, vector_vector3d value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 1, offset + size);
        // Reads positions.Count directly, so positions must not be null here, even though size
        // tolerates null.
        size += xsm_headers.serializeArrayHeader(dest, value.positions.Count, offset + size);
        for (int i0 = 0; i0 < value.positions.Count; i0++)
        {
            size += xde_vector3d.serialize(dest, value.positions[i0], offset + size);
        }
        return size;
    }

    public static int deserialize(byte[] src, ref vector_vector3d _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        int len1 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len1);
        // Creates a list of capacity len1, pre-filled with default vectors, when none exists.
        if (_value.positions == null)
        {
            _value.positions = new XSMList<xde.unity.math.Vector3d>(len1);
            for (int i1 = 0; i1 < len1; i1++) {
                _value.positions[i1] = xde_vector3d.default_value();
            }
        }
        else if (_value.positions.Capacity < len1)
        {
            // Keeps the vectors already stored below the old capacity and gives default values
            // only to the newly added slots.
            int _tmpCapacity_27 = _value.positions.Capacity;
            _value.positions.Capacity = len1;
            for (int i1 = _tmpCapacity_27; i1 < len1; i1++) {
                _value.positions[i1] = xde_vector3d.default_value();
            }
        }
        _value.positions.Count = len1;
        for (int i1 = 0; i1 < len1; i1++)
        {
            // Decodes each vector by ref into its slot in the backing Data array.
            size += xde_vector3d.deserialize(src, ref _value.positions.Data[i1], offset + size);
        }
        return size;
    }

    public void Write(Stream dest, vector_vector3d value)
    {
        xsm_headers.WriteArrayHeader(1, dest);
        Registry.Write<XSMList<xde.unity.math.Vector3d>>(dest, value.positions);
    }

    public void Read(Stream src, ref vector_vector3d value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<XSMList<xde.unity.math.Vector3d>>(src, ref value.positions);
    }

    /// <summary>
    /// False, since the list length varies.
    /// </summary>
    public static bool fixedSize   {   get { return  false; } }

    public vector_vector3d DefaultValue()
    {
        return default_value();
    }
    public static vector_vector3d default_value()
    {
        return new vector_vector3d()
		{
			positions = new XSMList<xde.unity.math.Vector3d>()
		};
    }
    public static vector_vector3d random_value()
    {
        vector_vector3d result = new vector_vector3d();
		int positionsLen = 3;
		result.positions = new XSMList<xde.unity.math.Vector3d>(positionsLen);
		for (int i = 0; i < positionsLen; i++) {
			result.positions.Add(xde_vector3d.random_value());
		}
        return result;
    }
}

}
