/*
 * Defines beam_material, which holds young, poisson and radius values as doubles, together with
 * its serializer. The serializer encodes them as a three-element array in the fixed order young,
 * poisson, radius, either into a byte array at an offset or to a Stream through the Registry.
 * size, serialize, deserialize, Write and Read must keep that order and count in step.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types.core
{
public class beam_material
{
    public double young;
    public double poisson;
    public double radius;

    /// <summary>
    /// Uses double.Equals, which treats two NaN values as equal, whereas operator== uses ==, under
    /// which NaN never equals itself.
    /// </summary>
    public override bool Equals(object obj)
    {
        return obj is beam_material
                        && young.Equals(((beam_material) obj).young)
                        && poisson.Equals(((beam_material) obj).poisson)
                        && radius.Equals(((beam_material) obj).radius);
    }

    /// <summary>
    /// XOR of the three field hashes, so swapping values gives the same hash: young 1 with poisson
    /// 2 hashes like young 2 with poisson 1.
    /// </summary>
    public override int GetHashCode()
    {
        return 0 ^ young.GetHashCode() ^ poisson.GetHashCode() ^ radius.GetHashCode();
    }

    public static bool operator==(beam_material l, beam_material r)
    {
        if ((object) l == null)
            return (object) r == null;
        if ((object) r == null)
            return false;
        return true
                        && (l.young ==  r.young)
                        && (l.poisson ==  r.poisson)
                        && (l.radius ==  r.radius)
                         ;
    }

    public static bool operator!=(beam_material l, beam_material r)
    {
        return !(l == r);
    }
}

public class xde_beam_material : ISerializer<beam_material>
{
    /// <summary>
    /// Counts the header for three items plus each double's encoded length. _value must not be
    /// null.
    /// </summary>
    public static int size(ref beam_material _value)
    {
        int size = 0;
        size += xsm_headers.headerSize3(3);
        size += xde_double.size(ref _value.young);
        size += xde_double.size(ref _value.poisson);
        size += xde_double.size(ref _value.radius);
        return size;
    }

    /// <summary>
    /// Writes each field at offset plus the bytes written so far, and returns only the bytes
    /// written.
    /// </summary>
    public static int serialize(byte[] dest, beam_material value, int offset)
    {
        int size = 0;
        size += xsm_headers.serializeArrayHeader(dest, 3, offset+size);
        size += xde_double.serialize(dest, value.young, offset+size);
        size += xde_double.serialize(dest, value.poisson, offset+size);
        size += xde_double.serialize(dest, value.radius, offset+size);
        return size;
    }

    /// <summary>
    /// Fills the fields of an existing object in place, so _value must already be an instance, for
    /// example one from default_value. The array count read into _n is not checked.
    /// </summary>
    public static int deserialize(byte[] src, ref beam_material _value, int offset)
    {
        int size = 0;
        int _n = 0;
        size += xsm_headers.deserializeArrayHeader(src, offset+size, ref _n);
        size += xde_double.deserialize(src, ref _value.young, offset+size);
        size += xde_double.deserialize(src, ref _value.poisson, offset+size);
        size += xde_double.deserialize(src, ref _value.radius, offset+size);
        return size;
    }

    /// <summary>
    /// True exactly when doubles encode at a fixed size, since all three fields are doubles.
    /// </summary>
    public static bool fixedSize
    {
        get
        {
            return true
                        && xde_double.fixedSize
                        && xde_double.fixedSize
                        && xde_double.fixedSize;
        }
    }

    public static beam_material default_value()
    {
        beam_material value = new beam_material();
        value.young = xde_double.default_value();
        value.poisson = xde_double.default_value();
        value.radius = xde_double.default_value();
        return value;
    }

    public static beam_material random_value()
    {
        beam_material value = new beam_material();
        value.young = xde_double.random_value();
        value.poisson = xde_double.random_value();
        value.radius = xde_double.random_value();
        return value;
    }

    public void Write(Stream dest, beam_material value)
    {
        xsm_headers.WriteArrayHeader(3, dest);
        Registry.Write<double>(dest, value.young);
        Registry.Write<double>(dest, value.poisson);
        Registry.Write<double>(dest, value.radius);
    }

    /// <summary>
    /// Reads into the given object's fields, so value must be non-null. The array header is read
    /// and its count discarded.
    /// </summary>
    public void Read(Stream src, ref beam_material value)
    {
        xsm_headers.ReadArrayHeader(src);
        Registry.Read<double>(src, ref value.young);
        Registry.Read<double>(src, ref value.poisson);
        Registry.Read<double>(src, ref value.radius);
    }

    public beam_material DefaultValue()
    {
        return default_value();
    }
}
} // namespace xde_types.core
