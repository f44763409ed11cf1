/*
 * Defines beam_state, which holds a beam's positions and velocities as two lists, together with
 * its serializer. The encoding is a two-element array: a position array first, then a velocity
 * array, each made of an array header followed by its elements. size predicts the byte count,
 * serialize writes the data at an offset, and deserialize reads it back into an existing
 * beam_state, reusing its lists where their capacity allows. Stream Write and Read use the same
 * outer array but pass each list to the Registry.
 */
using System.IO;
using System.Linq;
using xde.unity.math;
using almedor.serialization.msgpack;

namespace xde_types.core
{
public class beam_state
{
    public XSMList<Displacementd> positions;
    public XSMList<Twist> velocities;

    /// <summary>
    /// Element-wise comparison, which needs both objects' lists to be non-null.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is beam_state
                        && positions.SequenceEqual(((beam_state) obj).positions)
                        && velocities.SequenceEqual(((beam_state) obj).velocities);
    }

    public override int GetHashCode()
    {
        return 0 ^ positions.GetHashCode() ^ velocities.GetHashCode();
    }

    public static bool operator==(beam_state l, beam_state r)
    {
        if ((object) l == null)
            return (object) r == null;
        if ((object) r == null)
            return false;
        return true
                        && (l.positions ==  r.positions)
                        && (l.velocities ==  r.velocities)
                         ;
    }

    public static bool operator!=(beam_state l, beam_state r)
    {
        return !(l == r);
    }
}

public class xde_beam_state : ISerializer<beam_state>
{
    /// <summary>
    /// A null list adds nothing here. For a non-empty list whose element type is fixed-size, the
    /// first element's size is multiplied by the count, so 3 positions of S bytes each add the
    /// header plus 3*S. Otherwise every element is sized on its own.
    /// </summary>
    public static int size(ref beam_state _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(2);
        if (_value.positions != null)
        {
            size += xsm_headers.headerSize3(_value.positions.Count);
            if (_value.positions.Count > 0)
            {
                if (xde_displacementd.fixedSize)
                {
                    Displacementd first = _value.positions[0];
                    size += _value.positions.Count*xde_displacementd.size(ref first);
                }
                else
                    for (int i = 0; i < _value.positions.Count; i++)
                    {
                        Displacementd item = _value.positions[i];
                        size += xde_displacementd.size(ref item);
                    }
            }
        }
        if (_value.velocities != null)
        {
            size += xsm_headers.headerSize3(_value.velocities.Count);
            if (_value.velocities.Count > 0)
            {
                if (xde_twistd.fixedSize)
                {
                    Twist first = _value.velocities[0];
                    size += _value.velocities.Count*xde_twistd.size(ref first);
                }
                else
                    for (int i = 0; i < _value.velocities.Count; i++)
                    {
                        Twist item = _value.velocities[i];
                        size += xde_twistd.size(ref item);
                    }
            }
        }
        return size;
    }

    /// <summary>
    /// Needs both lists to be non-null, since their counts are read directly. Writes positions,
    /// then velocities, and returns the bytes written rather than the end position.
    /// </summary>
    public static int serialize(byte[] dest, beam_state value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 2, offset+size);
        size += xsm_headers.serializeArrayHeader(dest, value.positions.Count, offset+size);
        for (int i = 0; i < value.positions.Count; i++)
        {
            size += xde_displacementd.serialize(dest, value.positions[i], offset + size);
        }
        size += xsm_headers.serializeArrayHeader(dest, value.velocities.Count, offset+size);
        for (int i = 0; i < value.velocities.Count; i++)
        {
            size += xde_twistd.serialize(dest, value.velocities[i], offset + size);
        }
        return size;
    }

    /// <summary>
    /// Reads by position and ignores the outer count in _n. Existing storage is reused. For
    /// example, with a positions list of capacity 2 and 5 incoming items, capacity grows to 5,
    /// slots 2 to 4 get default values, Count becomes 5, and all five slots are then overwritten
    /// from src. With fewer incoming items, the capacity is kept and only Count shrinks.
    /// </summary>
    public static int deserialize(byte[] src, ref beam_state _value, int offset)
    {
        int size = 0;
        int _n = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset+size, ref _n);
        int _positions_size = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset+size, ref _positions_size);
        // A missing list is created with room for exactly the incoming count, and each slot is
        // given a default value first.
        if (_value.positions == null)
        {
            _value.positions = new XSMList<Displacementd>(_positions_size);
            for (int i = 0; i < _positions_size; i++)
                _value.positions[i] = xde_displacementd.default_value();
        }
        else if (_value.positions.Capacity < _positions_size)
        {
            int old_capacity = _value.positions.Capacity;
            _value.positions.Capacity = _positions_size;
            for (int i = old_capacity; i < _positions_size; i++)
                _value.positions[i] = xde_displacementd.default_value();
        }
        _value.positions.Count = _positions_size;
        for (int i = 0; i < _positions_size; i++)
        {
            // Deserializes straight into the backing array slot by reference, so each slot below
            // Count already holds a value before it is read into.
            size += xde_displacementd.deserialize(src, ref _value.positions.Data[i], offset + size);
        }
        int _velocities_size = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset+size, ref _velocities_size);
        if (_value.velocities == null)
        {
            _value.velocities = new XSMList<Twist>(_velocities_size);
            for (int i = 0; i < _velocities_size; i++)
                _value.velocities[i] = xde_twistd.default_value();
        }
        else if (_value.velocities.Capacity < _velocities_size)
        {
            int old_capacity = _value.velocities.Capacity;
            _value.velocities.Capacity = _velocities_size;
            for (int i = old_capacity; i < _velocities_size; i++)
                _value.velocities[i] = xde_twistd.default_value();
        }
        _value.velocities.Count = _velocities_size;
        for (int i = 0; i < _velocities_size; i++)
        {
            size += xde_twistd.deserialize(src, ref _value.velocities.Data[i], offset + size);
        }
        return size;
    }

    /// <summary>
    /// Always false, because the encoded length depends on the two list lengths.
    /// </summary>
    public static bool fixedSize
    {
        get { return false; }
    }

    /// <summary>
    /// The lists are empty rather than null, so serialize can read their counts.
    /// </summary>
    public static beam_state default_value()
    {
        beam_state value = new beam_state();
        value.positions = new XSMList<Displacementd>();
        value.velocities = new XSMList<Twist>();
        return value;
    }

    /// <summary>
    /// Builds three positions and three velocities, each from its element type's random_value.
    /// </summary>
    public static beam_state random_value()
    {
        beam_state value = new beam_state();
        int len = 3;
        value.positions = new XSMList<Displacementd>(len);
        for (int i = 0; i < len; i++)
        {
            value.positions.Add(xde_displacementd.random_value());
        }
        value.velocities = new XSMList<Twist>(len);
        for (int i = 0; i < len; i++)
        {
            value.velocities.Add(xde_twistd.random_value());
        }
        return value;
    }

    public void Write(Stream dest, beam_state value)
    {
        xsm_headers.WriteArrayHeader(2, dest);
        Registry.Write<XSMList<Displacementd>>(dest, value.positions);
        Registry.Write<XSMList<Twist>>(dest, value.velocities);
    }

    /// <summary>
    /// Reads into value's list fields through Registry.Read, so value must be non-null. The outer
    /// header count is discarded.
    /// </summary>
    public void Read(Stream src, ref beam_state value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<XSMList<Displacementd>>(src, ref value.positions);
        Registry.Read<XSMList<Twist>>(src, ref value.velocities);
    }

    public beam_state DefaultValue()
    {
        return default_value();
    }
}
} // namespace xde_types.core
