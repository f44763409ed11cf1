/*
 * Defines sample_type, a named record with a list of pair_int_Displacementd entries and a list of
 * string ids, along with value equality and serialization. The encoding is a three-entry array
 * header, the name, then the pos list and the ids list, each written as a count header followed by
 * its elements. deserialize decodes into an existing value, reusing each list and its stored
 * elements when capacity allows, and creating or growing the list otherwise. Write and Read follow
 * the same order through Registry on a Stream.
 */
using System;
using System.Linq;
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class sample_type
{
    public String name;
    public XSMList<pair_int_Displacementd> pos;
    public XSMList<String> ids;

    public override bool Equals(object x)
    {
        // name is compared with string.Equals, which checks content, and both lists are compared
        // element by element in order; all three fields must be non-null on this instance.
        return x is sample_type && name.Equals(((sample_type)x).name) && pos.SequenceEqual(((sample_type)x).pos) && ids.SequenceEqual(((sample_type)x).ids);
    }
    public override int GetHashCode()
    {
        return 0 
            ^ name.GetHashCode()
            ^ pos.GetHashCode()
            ^ ids.GetHashCode();
    }
    public static bool operator==(sample_type l, sample_type r)
    {  
        if(l is null) return r is null;
        if(r is null) return false;
        // name uses string ==, which compares content and treats two null names as equal.
        return true
            && l.name == r.name
            && l.pos == r.pos
            && l.ids == r.ids;
    }
    public static bool operator!=(sample_type l, sample_type r)
    {  
        return !(l == r);
    }
}

    public class xde_sample_type: ISerializer<sample_type>
{
    public static int size(ref sample_type _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(3);
        size += xde_string.size(ref _value.name);
        // A null pos list adds no header and no elements to the size.
        if (_value.pos != null)
        {
            size += xsm_headers.headerSize3(_value.pos.Count);
            if (_value.pos.Count > 0)
            {
                if (xde_pair_int_Displacementd.fixedSize)
                {
                    pair_int_Displacementd tmp_0 = _value.pos[0];
                    size += _value.pos.Count * xde_pair_int_Displacementd.size(ref tmp_0);
                }
                else
                {
                    for (int i0 = 0; i0 < _value.pos.Count; i0++)
                    {
                        pair_int_Displacementd tmp_0 = _value.pos[i0];
                        size += xde_pair_int_Displacementd.size(ref tmp_0);
                    }
                }
            }
        }
        if (_value.ids != null)
        {
            size += xsm_headers.headerSize3(_value.ids.Count);
            if (_value.ids.Count > 0)
            {
                // Strings go through the same constant-length check as other elements; when it
                // fails, the encoded size of each id is summed individually.
                if (xde_string.fixedSize)
                {
                    String tmp_0 = _value.ids[0];
                    size += _value.ids.Count * xde_string.size(ref tmp_0);
                }
                else
                {
                    for (int i0 = 0; i0 < _value.ids.Count; i0++)
                    {
                        String tmp_0 = _value.ids[i0];
                        size += xde_string.size(ref tmp_0);
                    }
                }
            }
        }
        return size;
    }

    public static int serialize(byte[] dest, sample_type value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 3, offset + size);
        size += xde_string.serialize(dest, value.name, offset + size);
        // pos and ids are read without null checks, so both must be non-null; default_value gives
        // empty lists.
        size += xsm_headers.serializeArrayHeader(dest, value.pos.Count, offset + size);
        for (int i0 = 0; i0 < value.pos.Count; i0++)
        {
            size += xde_pair_int_Displacementd.serialize(dest, value.pos[i0], offset + size);
        }
        size += xsm_headers.serializeArrayHeader(dest, value.ids.Count, offset + size);
        for (int i0 = 0; i0 < value.ids.Count; i0++)
        {
            size += xde_string.serialize(dest, value.ids[i0], offset + size);
        }
        return size;
    }

    public static int deserialize(byte[] src, ref sample_type _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        // The name slot is updated by ref, since a string decoder has to assign a new string.
        size += xde_string.deserialize(src, ref _value.name, offset + size);
        int len1 = 0;
        // len1 first carries the pos count.
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len1);
        if (_value.pos == null)
        {
            _value.pos = new XSMList<pair_int_Displacementd>(len1);
            for (int i1 = 0; i1 < len1; i1++) {
                _value.pos[i1] = xde_pair_int_Displacementd.default_value();
            }
        }
        else if (_value.pos.Capacity < len1)
        {
            // Slots below the old capacity keep their existing entries, and only the slots beyond
            // it up to len1 get defaults; for example, capacity 1 and len1 3 fill slots 1 and 2.
            int _tmpCapacity_25 = _value.pos.Capacity;
            _value.pos.Capacity = len1;
            for (int i1 = _tmpCapacity_25; i1 < len1; i1++) {
                _value.pos[i1] = xde_pair_int_Displacementd.default_value();
            }
        }
        _value.pos.Count = len1;
        for (int i1 = 0; i1 < len1; i1++)
        {
            size += xde_pair_int_Displacementd.deserialize(src, ref _value.pos.Data[i1], offset + size);
        }
        // len1 is reused for the ids count, which works because the pos loop above has already
        // finished with it.
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len1);
        if (_value.ids == null)
        {
            // A new ids list of capacity len1 is filled with default strings before decoding.
            _value.ids = new XSMList<String>(len1);
            for (int i1 = 0; i1 < len1; i1++) {
                _value.ids[i1] = xde_string.default_value();
            }
        }
        else if (_value.ids.Capacity < len1)
        {
            int _tmpCapacity_26 = _value.ids.Capacity;
            _value.ids.Capacity = len1;
            for (int i1 = _tmpCapacity_26; i1 < len1; i1++) {
                _value.ids[i1] = xde_string.default_value();
            }
        }
        _value.ids.Count = len1;
        for (int i1 = 0; i1 < len1; i1++)
        {
            // Passing Data[i1] by ref lets the string decoder store a new string in the slot,
            // because strings cannot be changed in place.
            size += xde_string.deserialize(src, ref _value.ids.Data[i1], offset + size);
        }
        return size;
    }

    public void Write(Stream dest, sample_type value)
    {
        xsm_headers.WriteArrayHeader(3, dest);
        Registry.Write<String>(dest, value.name);
        Registry.Write<XSMList<pair_int_Displacementd>>(dest, value.pos);
        // ids follow pos, matching serialize and Read.
        Registry.Write<XSMList<String>>(dest, value.ids);
    }

    public void Read(Stream src, ref sample_type value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<String>(src, ref value.name);
        Registry.Read<XSMList<pair_int_Displacementd>>(src, ref value.pos);
        Registry.Read<XSMList<String>>(src, ref value.ids);
    }

    /// <summary>
    /// False, since the name and both lists vary in length.
    /// </summary>
    public static bool fixedSize   {   get { return  false; } }

    public sample_type DefaultValue()
    {
        return default_value();
    }
    public static sample_type default_value()
    {
        return new sample_type()
		{
			name = xde_string.default_value(),
			pos = new XSMList<pair_int_Displacementd>(),
			ids = new XSMList<String>()
		};
    }
    public static sample_type random_value()
    {
        sample_type result = new sample_type();
		result.name = (xde_string.random_value());
		// Random samples always hold three pos entries and three ids.
		int posLen = 3;
		result.pos = new XSMList<pair_int_Displacementd>(posLen);
		for (int i = 0; i < posLen; i++) {
			result.pos.Add(xde_pair_int_Displacementd.random_value());
		}
		int idsLen = 3;
		result.ids = new XSMList<String>(idsLen);
		for (int i = 0; i < idsLen; i++) {
			result.ids.Add(xde_string.random_value());
		}
        return result;
    }
}

}
