/*
 * Pairs an integer id with a position_data record, gathers such pairs into a list, and serializes
 * both. xde_position_sensor_data encodes one pair as a two-entry array header, the id, then the
 * data. xde_vector_position_sensor_data wraps the list in a one-entry outer header, writes an
 * inner header holding the element count, then writes each element through the pair serializer.
 * Its deserialize reuses an existing list and its element objects where it can, growing capacity
 * only when the incoming count exceeds it, so one object can be decoded into repeatedly.
 */
using System;
using System.Linq;
using System.IO;
using xde_types;
using almedor.serialization.msgpack;

namespace xde_types
{
    public class position_sensor_data
{
    public Int32 id;
    public position_data data;

    public override bool Equals(object x)
    {
        return x is position_sensor_data && id.Equals(((position_sensor_data)x).id) && data.Equals(((position_sensor_data)x).data);
    }
    public override int GetHashCode()
    {
        return 0 
            ^ id.GetHashCode()
            ^ data.GetHashCode();
    }
    public static bool operator==(position_sensor_data l, position_sensor_data r)
    {  
        if(l is null) return r is null;
        if(r is null) return false;
        return true
            && l.id == r.id
            && l.data == r.data;
    }
    public static bool operator!=(position_sensor_data l, position_sensor_data r)
    {  
        return !(l == r);
    }
}
    public class xde_position_sensor_data: ISerializer<position_sensor_data>
{
    public static int size(ref position_sensor_data _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(2);
        size += xde_int.size(ref _value.id);
        size += xde_position_data.size(ref _value.data);
        return size;
    }

    public static int serialize(byte[] dest, position_sensor_data value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 2, offset + size);
        // id precedes data; deserialize, Write and Read rely on the same order.
        size += xde_int.serialize(dest, value.id, offset + size);
        size += xde_position_data.serialize(dest, value.data, offset + size);
        return size;
    }

    public static int deserialize(byte[] src, ref position_sensor_data _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        size += xde_int.deserialize(src, ref _value.id, offset + size);
        size += xde_position_data.deserialize(src, ref _value.data, offset + size);
        return size;
    }

    public void Write(Stream dest, position_sensor_data value)
    {
        xsm_headers.WriteArrayHeader(2, dest);
        Registry.Write<Int32>(dest, value.id);
        Registry.Write<position_data>(dest, value.data);
    }

    public void Read(Stream src, ref position_sensor_data value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<Int32>(src, ref value.id);
        Registry.Read<position_data>(src, ref value.data);
    }

    public static bool fixedSize
    {
        get
        {
            if (!xde_int.fixedSize)
                return false;
            if (!xde_position_data.fixedSize)
                return false;
            return true;
        }
    }

    public position_sensor_data DefaultValue()
    {
        return default_value();
    }
    public static position_sensor_data default_value()
    {
        return new position_sensor_data()
		{
			id = xde_int.default_value(),
			data = xde_position_data.default_value()
		};
    }
    public static position_sensor_data random_value()
    {
        position_sensor_data result = new position_sensor_data();
		result.id = (xde_int.random_value());
		result.data = (xde_position_data.random_value());
        return result;
    }
}

    public class vector_position_sensor_data
{
    public XSMList<position_sensor_data> sensors;

    public override bool Equals(object x)
    {
        // Compares elements in list order using position_sensor_data.Equals, so lists holding the
        // same items in another order are unequal.
        return x is vector_position_sensor_data && sensors.SequenceEqual(((vector_position_sensor_data)x).sensors);
    }
    public override int GetHashCode()
    {
        return 0 
            ^ sensors.GetHashCode();
    }
    public static bool operator==(vector_position_sensor_data l, vector_position_sensor_data r)
    {  
        if(l is null) return r is null;
        if(r is null) return false;
        return true
            && l.sensors == r.sensors;
    }
    public static bool operator!=(vector_position_sensor_data l, vector_position_sensor_data r)
    {  
        return !(l == r);
    }
}
    public class xde_vector_position_sensor_data: ISerializer<vector_position_sensor_data>
{
    public static int size(ref vector_position_sensor_data _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(1);
        // A null list adds nothing beyond the outer header, while an empty list adds its own
        // header for a count of zero.
        if (_value.sensors != null)
        {
            size += xsm_headers.headerSize3(_value.sensors.Count);
            if (_value.sensors.Count > 0)
            {
                // When every element encodes to the same length, one element's size times Count
                // gives the total without visiting each element; for example, 4 elements of 12
                // bytes each add 48 bytes.
                if (xde_position_sensor_data.fixedSize)
                {
                    position_sensor_data tmp_0 = _value.sensors[0];
                    size += _value.sensors.Count * xde_position_sensor_data.size(ref tmp_0);
                }
                else
                {
                    for (int i0 = 0; i0 < _value.sensors.Count; i0++)
                    {
                        position_sensor_data tmp_0 = _value.sensors[i0];
                        size += xde_position_sensor_data.size(ref tmp_0);
                    }
                }
            }
        }
        return size;
    }

    public static int serialize(byte[] dest, vector_position_sensor_data value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 1, offset + size);
        // Unlike size, this reads sensors.Count directly, so sensors must not be null;
        // default_value provides an empty list.
        size += xsm_headers.serializeArrayHeader(dest, value.sensors.Count, offset + size);
        for (int i0 = 0; i0 < value.sensors.Count; i0++)
        {
            size += xde_position_sensor_data.serialize(dest, value.sensors[i0], offset + size);
        }
        return size;
    }

    public static int deserialize(byte[] src, ref vector_position_sensor_data _value, int offset)
    {
        int size = 0;
        int len0 = 0;
        // Reads the outer header of the wrapper record, then the inner header whose count len1
        // sets the list length.
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len0);
        int len1 = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset + size, ref len1);
        // With no list yet, one is created with capacity len1 and every slot gets a default
        // element, giving each deserialize call below an object to fill.
        if (_value.sensors == null)
        {
            _value.sensors = new XSMList<position_sensor_data>(len1);
            for (int i1 = 0; i1 < len1; i1++) {
                _value.sensors[i1] = xde_position_sensor_data.default_value();
            }
        }
        else if (_value.sensors.Capacity < len1)
        {
            // Only the slots from the old capacity up to len1 get fresh defaults, while slots
            // below the old capacity keep their existing objects for reuse. For example, capacity
            // 2 and len1 5 fill slots 2, 3 and 4.
            int _tmpCapacity_21 = _value.sensors.Capacity;
            _value.sensors.Capacity = len1;
            for (int i1 = _tmpCapacity_21; i1 < len1; i1++) {
                _value.sensors[i1] = xde_position_sensor_data.default_value();
            }
        }
        // The list length is set to the decoded count, which may be smaller or larger than the
        // previous Count.
        _value.sensors.Count = len1;
        for (int i1 = 0; i1 < len1; i1++)
        {
            // Elements are decoded by ref into the backing Data array, because C# cannot pass an
            // indexer result by ref; this lets the element serializer fill or replace the slot.
            size += xde_position_sensor_data.deserialize(src, ref _value.sensors.Data[i1], offset + size);
        }
        return size;
    }

    public void Write(Stream dest, vector_position_sensor_data value)
    {
        xsm_headers.WriteArrayHeader(1, dest);
        // The list is handed whole to Registry, which dispatches on the
        // XSMList<position_sensor_data> type argument.
        Registry.Write<XSMList<position_sensor_data>>(dest, value.sensors);
    }

    public void Read(Stream src, ref vector_position_sensor_data value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<XSMList<position_sensor_data>>(src, ref value.sensors);
    }

    /// <summary>
    /// Always false, because the element count, and with it the encoded length, varies between
    /// values.
    /// </summary>
    public static bool fixedSize   {   get { return  false; } }

    public vector_position_sensor_data DefaultValue()
    {
        return default_value();
    }
    public static vector_position_sensor_data default_value()
    {
        return new vector_position_sensor_data()
		{
			sensors = new XSMList<position_sensor_data>()
		};
    }
    public static vector_position_sensor_data random_value()
    {
        vector_position_sensor_data result = new vector_position_sensor_data();
		// Random values always hold exactly three sensors.
		int sensorsLen = 3;
		result.sensors = new XSMList<position_sensor_data>(sensorsLen);
		for (int i = 0; i < sensorsLen; i++) {
			result.sensors.Add(xde_position_sensor_data.random_value());
		}
        return result;
    }
}

}
