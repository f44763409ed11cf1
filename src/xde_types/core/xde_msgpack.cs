/*
 * Defines value classes for xde_types.core and a msgpack serializer for each of several types:
 * joint velocity, joint state, pbm state, spacemouse state, wire state and three enums. Every
 * serializer offers two routes. The static byte-array route (size, serialize, deserialize) writes
 * fields at offset plus a running count d and returns the bytes used. The instance Stream route
 * (Write, Read) goes through the Registry. A composite value is encoded as an array header
 * carrying its field count, followed by its fields in declaration order, so serialize,
 * deserialize, Write and Read must all keep the same field order. Enums travel as their int value.
 */
#pragma warning disable
using System;
using System.Linq;

namespace xde_types.core
{
/// <summary>
/// Serializer for generic_joint_velocity, encoded as a 6-element array of doubles: three
/// translational components followed by three rotational ones.
/// </summary>
public class xde_generic_joint_velocity:almedor.serialization.msgpack.ISerializer< xde_types.core.generic_joint_velocity >
{
    /// <summary>
    /// Sums the header size for a 6-element array with the six double sizes, which are the same
    /// pieces serialize writes, so the result can be used to size dest before calling serialize.
    /// </summary>
    public static int size( ref xde_types.core.generic_joint_velocity _value) {
        return 0
        +almedor.serialization.msgpack.xsm_headers.headerSize3( 6)
        +xde_double.size(ref _value.tx )
        +xde_double.size(ref _value.ty )
        +xde_double.size(ref _value.tz )
        +xde_double.size(ref _value.rx )
        +xde_double.size(ref _value.ry )
        +xde_double.size(ref _value.rz)
        ;
    }

    /// <summary>
    /// d counts the bytes written so far, and each field is placed at offset+d. With doubles of
    /// size s and a header of size h, the fields land at offset+h, offset+h+s and so on. The return
    /// value is h+6s.
    /// </summary>
    public static int serialize( byte[] dest, xde_types.core.generic_joint_velocity value, int offset){
        int d = 0;
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6, (offset+d));
        d += xde_double.serialize(dest, value.tx, (offset+d));
        d += xde_double.serialize(dest, value.ty, (offset+d));
        d += xde_double.serialize(dest, value.tz, (offset+d));
        d += xde_double.serialize(dest, value.rx, (offset+d));
        d += xde_double.serialize(dest, value.ry, (offset+d));
        d += xde_double.serialize(dest, value.rz, (offset+d));
        return d;
    }

    /// <summary>
    /// Reads back in the order serialize wrote. The array count goes into mapLen and is not used
    /// afterwards, so exactly six doubles are read whatever the header says.
    /// </summary>
    public static int deserialize( byte[] src, ref xde_types.core.generic_joint_velocity _value, int offset){
        int d = 0;
        int mapLen = 0;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref mapLen);
        d += xde_double.deserialize(src, ref _value.tx, (offset+d));
        d += xde_double.deserialize(src, ref _value.ty, (offset+d));
        d += xde_double.deserialize(src, ref _value.tz, (offset+d));
        d += xde_double.deserialize(src, ref _value.rx, (offset+d));
        d += xde_double.deserialize(src, ref _value.ry, (offset+d));
        d += xde_double.deserialize(src, ref _value.rz, (offset+d));
        return d;
    }

    /// <summary>
    /// True only if every field type reports a fixed size; all six fields are doubles, so this
    /// equals xde_double.fixedSize.
    /// </summary>
    public static bool fixedSize { get {
         if (! xde_double.fixedSize) return false;
         if (! xde_double.fixedSize) return false;
         if (! xde_double.fixedSize) return false;
         if (! xde_double.fixedSize) return false;
         if (! xde_double.fixedSize) return false;
         if (! xde_double.fixedSize) return false;
    return true; } }

    /// <summary>
    /// Builds a value with each component set to xde_double's default, giving the same shape
    /// deserialize fills in.
    /// </summary>
    public static xde_types.core.generic_joint_velocity default_value() 
    {
        return new xde_types.core.generic_joint_velocity {
            tx = xde_double.default_value(),
            ty = xde_double.default_value(),
            tz = xde_double.default_value(),
            rx = xde_double.default_value(),
            ry = xde_double.default_value(),
            rz = xde_double.default_value(),
            };
    }

    /// <summary>
    /// Fills all six components from xde_double.random_value, one call per field.
    /// </summary>
    public static xde_types.core.generic_joint_velocity random_value() 
    {
        return new xde_types.core.generic_joint_velocity {
            tx = xde_double.random_value(),
            ty = xde_double.random_value(),
            tz = xde_double.random_value(),
            rx = xde_double.random_value(),
            ry = xde_double.random_value(),
            rz = xde_double.random_value(),
        };
    }

    /// <summary>
    /// Stream counterpart of serialize: the same 6-element header and field order, but each double
    /// is written through the Registry instead of at a byte offset.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.generic_joint_velocity value)
    {
        almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(6, dest);
        almedor.serialization.msgpack.Registry.Write<double>(dest, value.tx);
        almedor.serialization.msgpack.Registry.Write<double>(dest, value.ty);
        almedor.serialization.msgpack.Registry.Write<double>(dest, value.tz);
        almedor.serialization.msgpack.Registry.Write<double>(dest, value.rx);
        almedor.serialization.msgpack.Registry.Write<double>(dest, value.ry);
        almedor.serialization.msgpack.Registry.Write<double>(dest, value.rz);
    }

    /// <summary>
    /// Consumes the array header without checking its count, then reads the six doubles by ref
    /// straight into the caller's value in serialize order.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.generic_joint_velocity value)
    {
        almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
        almedor.serialization.msgpack.Registry.Read<double>(src, ref value.tx);
        almedor.serialization.msgpack.Registry.Read<double>(src, ref value.ty);
        almedor.serialization.msgpack.Registry.Read<double>(src, ref value.tz);
        almedor.serialization.msgpack.Registry.Read<double>(src, ref value.rx);
        almedor.serialization.msgpack.Registry.Read<double>(src, ref value.ry);
        almedor.serialization.msgpack.Registry.Read<double>(src, ref value.rz);
    }

    /// <summary>
    /// Instance wrapper so the ISerializer interface can reach the static default_value.
    /// </summary>
    public xde_types.core.generic_joint_velocity DefaultValue() { return default_value(); }
};// xde_generic_joint_velocity

/// <summary>
/// Holds translational and rotational position and velocity as four Vector3d fields, with value
/// equality over all four.
/// </summary>
public class generic_joint_state
{
    public xde.unity.math.Vector3d t_position;
    public xde.unity.math.Vector3d t_velocity;
    public xde.unity.math.Vector3d r_position;
    public xde.unity.math.Vector3d r_velocity;

    /// <summary>
    /// Equal only to another generic_joint_state whose four fields each compare equal through
    /// Vector3d.Equals.
    /// </summary>
    public override bool Equals(object d)
    {
        return d is generic_joint_state && this.t_position.Equals(((generic_joint_state)d).t_position) && this.t_velocity.Equals(((generic_joint_state)d).t_velocity) && this.r_position.Equals(((generic_joint_state)d).r_position) && this.r_velocity.Equals(((generic_joint_state)d).r_velocity);
    }
    /// <summary>
    /// XOR of the four field hashes; the leading 0 changes nothing. Fields with equal hashes cancel
    /// out: if t_position and t_velocity hash to the same h, h^h is 0.
    /// </summary>
    public override int GetHashCode()
    {
        return 0 ^ this.t_position.GetHashCode() ^ this.t_velocity.GetHashCode() ^ this.r_position.GetHashCode() ^ this.r_velocity.GetHashCode();
    }

    /// <summary>
    /// Two nulls are equal, and one null against a non-null is unequal. Otherwise the four fields
    /// are compared with Vector3d's == operator. The casts to object keep these null checks from
    /// calling this operator again.
    /// </summary>
    public static bool operator ==(generic_joint_state l, generic_joint_state r)
    {
        if (l as object == null)
            return r as object == null;
        if (r as object == null)
            return false;
        return true && l.t_position == r.t_position && l.t_velocity == r.t_velocity && l.r_position == r.r_position && l.r_velocity == r.r_velocity;
    }

    /// <summary>
    /// Defined as the negation of == so the two operators cannot disagree.
    /// </summary>
    public static bool operator !=(generic_joint_state l, generic_joint_state r)
    {
        return !(l == r);
    }

}// class generic_joint_state


/// <summary>
/// Serializer for generic_joint_state, encoded as a 4-element array of Vector3d in the order
/// t_position, t_velocity, r_position, r_velocity.
/// </summary>
public class xde_generic_joint_state:almedor.serialization.msgpack.ISerializer< xde_types.core.generic_joint_state >
{
    /// <summary>
    /// Header size for 4 elements plus the serialized size of each Vector3d field, matching what
    /// serialize writes.
    /// </summary>
    public static int size( ref xde_types.core.generic_joint_state _value) {
        return 0
        +almedor.serialization.msgpack.xsm_headers.headerSize3( 4)
        +xde_vector3d.size(ref _value.t_position )
        +xde_vector3d.size(ref _value.t_velocity )
        +xde_vector3d.size(ref _value.r_position )
        +xde_vector3d.size(ref _value.r_velocity)
        ;
    }

    /// <summary>
    /// Writes the header, then each vector at offset+d, adding the byte count each call returns so
    /// the next field starts right after the previous one.
    /// </summary>
    public static int serialize( byte[] dest, xde_types.core.generic_joint_state value, int offset){
        int d = 0;
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, (offset+d));
        d += xde_vector3d.serialize(dest, value.t_position, (offset+d));
        d += xde_vector3d.serialize(dest, value.t_velocity, (offset+d));
        d += xde_vector3d.serialize(dest, value.r_position, (offset+d));
        d += xde_vector3d.serialize(dest, value.r_velocity, (offset+d));
        return d;
    }

    /// <summary>
    /// Mirrors serialize field by field. The header count in mapLen is read past, not checked, and
    /// each vector is decoded into the caller's value by ref.
    /// </summary>
    public static int deserialize( byte[] src, ref xde_types.core.generic_joint_state _value, int offset){
        int d = 0;
        int mapLen = 0;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref mapLen);
        d += xde_vector3d.deserialize(src, ref _value.t_position, (offset+d));
        d += xde_vector3d.deserialize(src, ref _value.t_velocity, (offset+d));
        d += xde_vector3d.deserialize(src, ref _value.r_position, (offset+d));
        d += xde_vector3d.deserialize(src, ref _value.r_velocity, (offset+d));
        return d;
    }

    /// <summary>
    /// Fixed only if Vector3d serializes to a fixed size; all four checks test that same type.
    /// </summary>
    public static bool fixedSize { get {
         if (! xde_vector3d.fixedSize) return false;
         if (! xde_vector3d.fixedSize) return false;
         if (! xde_vector3d.fixedSize) return false;
         if (! xde_vector3d.fixedSize) return false;
    return true; } }

    /// <summary>
    /// Each field starts from xde_vector3d.default_value.
    /// </summary>
    public static xde_types.core.generic_joint_state default_value() 
    {
        return new xde_types.core.generic_joint_state {
            t_position = xde_vector3d.default_value(),
            t_velocity = xde_vector3d.default_value(),
            r_position = xde_vector3d.default_value(),
            r_velocity = xde_vector3d.default_value(),
            };
    }

    /// <summary>
    /// Each field gets its own xde_vector3d.random_value call.
    /// </summary>
    public static xde_types.core.generic_joint_state random_value() 
    {
        return new xde_types.core.generic_joint_state {
            t_position = xde_vector3d.random_value(),
            t_velocity = xde_vector3d.random_value(),
            r_position = xde_vector3d.random_value(),
            r_velocity = xde_vector3d.random_value(),
        };
    }

    /// <summary>
    /// Stream route: a 4-element header, then each vector through Registry.Write in serialize
    /// order.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.generic_joint_state value)
    {
        almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(4, dest);
        almedor.serialization.msgpack.Registry.Write<xde.unity.math.Vector3d>(dest, value.t_position);
        almedor.serialization.msgpack.Registry.Write<xde.unity.math.Vector3d>(dest, value.t_velocity);
        almedor.serialization.msgpack.Registry.Write<xde.unity.math.Vector3d>(dest, value.r_position);
        almedor.serialization.msgpack.Registry.Write<xde.unity.math.Vector3d>(dest, value.r_velocity);
    }

    /// <summary>
    /// Skips the array header and reads the four vectors by ref into value, so existing field
    /// storage is written in place.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.generic_joint_state value)
    {
        almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
        almedor.serialization.msgpack.Registry.Read<xde.unity.math.Vector3d>(src, ref value.t_position);
        almedor.serialization.msgpack.Registry.Read<xde.unity.math.Vector3d>(src, ref value.t_velocity);
        almedor.serialization.msgpack.Registry.Read<xde.unity.math.Vector3d>(src, ref value.r_position);
        almedor.serialization.msgpack.Registry.Read<xde.unity.math.Vector3d>(src, ref value.r_velocity);
    }

    /// <summary>
    /// Interface-facing wrapper over default_value.
    /// </summary>
    public xde_types.core.generic_joint_state DefaultValue() { return default_value(); }
};// xde_generic_joint_state


/// <summary>
/// Serializer for the grasp_offset_mode enum, which is stored on the wire as its int value.
/// </summary>
public class xde_grasp_offset_mode:almedor.serialization.msgpack.ISerializer< xde_types.core.grasp_offset_mode >
{
    /// <summary>
    /// The cast copy _x is needed because xde_int.size takes its argument by ref, and an enum
    /// cannot be passed as ref int.
    /// </summary>
    public static int size(ref xde_types.core.grasp_offset_mode value)
    {
        int _x = (int)value;
        return xde_int.size(ref _x);
    }
     /// <summary>
     /// The enum has the same size as its int encoding, so it is fixed exactly when int is.
     /// </summary>
     public static bool fixedSize { get { return xde_int.fixedSize; } }
    /// <summary>
    /// Casts to int and lets xde_int write it, returning the int's byte count.
    /// </summary>
    public static int serialize(byte[] dest, xde_types.core.grasp_offset_mode value, int offset)
    {
        return xde_int.serialize(dest, (int)value, offset);
    }

    /// <summary>
    /// Decodes an int and casts it to the enum. C# accepts any int here, so a value that matches no
    /// named member comes through unchanged.
    /// </summary>
    public static int deserialize(byte[] src, ref xde_types.core.grasp_offset_mode value, int offset)
    {
        int enumValue = 0;
        int size = xde_int.deserialize(src, ref enumValue, offset);
        value = (xde_types.core.grasp_offset_mode)enumValue;
        return size;
    }

    /// <summary>
    /// Stream route uses the Registry's enum writer rather than xde_int.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.grasp_offset_mode value)
    {
        almedor.serialization.msgpack.Registry.WriteEnum(dest, value);
    }

    public void Read(System.IO.Stream src, ref xde_types.core.grasp_offset_mode value)
    {
        almedor.serialization.msgpack.Registry.ReadEnum(src, ref value);
    }

    public xde_types.core.grasp_offset_mode DefaultValue()
       { return default_value(); }

    /// <summary>
    /// AUTO is the default, while random_value always returns the fixed member MINDIST.
    /// </summary>
    public static xde_types.core.grasp_offset_mode default_value() { return xde_types.core.grasp_offset_mode.AUTO; }
    public static xde_types.core.grasp_offset_mode random_value() { return xde_types.core.grasp_offset_mode.MINDIST; }
}



/// <summary>
/// Pairs position data with a base_frame displacement, with value equality over both fields.
/// </summary>
public class pbm_state
{
    public position_data position;
    public xde.unity.math.Displacementd base_frame;

    public override bool Equals(object d)
    {
        // Equal only to another pbm_state whose position and base_frame each report Equals.
        return d is pbm_state && this.position.Equals(((pbm_state)d).position) && this.base_frame.Equals(((pbm_state)d).base_frame);
    }
    public override int GetHashCode()
    {
        // XOR of the two field hashes, so equal fields give equal hashes.
        return 0 ^ this.position.GetHashCode() ^ this.base_frame.GetHashCode();
    }

    /// <summary>
    /// Null-safe: two nulls are equal and a single null is not. Otherwise both fields are compared
    /// with their types' == operators.
    /// </summary>
    public static bool operator ==(pbm_state l, pbm_state r)
    {
        if (l as object == null)
            return r as object == null;
        if (r as object == null)
            return false;
        return true && l.position == r.position && l.base_frame == r.base_frame;
    }

    /// <summary>
    /// Negation of == so the pair stays consistent.
    /// </summary>
    public static bool operator !=(pbm_state l, pbm_state r)
    {
        return !(l == r);
    }

}// class pbm_state


/// <summary>
/// Serializer for pbm_state, encoded as a 2-element array: the position data followed by the
/// base_frame displacement.
/// </summary>
public class xde_pbm_state:almedor.serialization.msgpack.ISerializer< xde_types.core.pbm_state >
{
    /// <summary>
    /// Header for 2 elements plus the sizes reported by the position_data and displacement
    /// serializers.
    /// </summary>
    public static int size( ref xde_types.core.pbm_state _value) {
        return 0
        +almedor.serialization.msgpack.xsm_headers.headerSize3( 2)
        +xde_position_data.size(ref _value.position )
        +xde_displacementd.size(ref _value.base_frame)
        ;
    }

    /// <summary>
    /// Writes the header, then position, then base_frame, each starting where the previous one
    /// ended.
    /// </summary>
    public static int serialize( byte[] dest, xde_types.core.pbm_state value, int offset){
        int d = 0;
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, (offset+d));
        d += xde_position_data.serialize(dest, value.position, (offset+d));
        d += xde_displacementd.serialize(dest, value.base_frame, (offset+d));
        return d;
    }

    /// <summary>
    /// Reads the header (its count is not checked), then decodes position and base_frame by ref in
    /// the same order serialize used.
    /// </summary>
    public static int deserialize( byte[] src, ref xde_types.core.pbm_state _value, int offset){
        int d = 0;
        int mapLen = 0;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref mapLen);
        d += xde_position_data.deserialize(src, ref _value.position, (offset+d));
        d += xde_displacementd.deserialize(src, ref _value.base_frame, (offset+d));
        return d;
    }

    /// <summary>
    /// Fixed only when both position_data and Displacementd are fixed-size; the first one that is
    /// not returns false.
    /// </summary>
    public static bool fixedSize { get {
         if (! xde_position_data.fixedSize) return false;
         if (! xde_displacementd.fixedSize) return false;
    return true; } }

    /// <summary>
    /// Both fields come from their serializers' default values.
    /// </summary>
    public static xde_types.core.pbm_state default_value() 
    {
        return new xde_types.core.pbm_state {
            position = xde_position_data.default_value(),
            base_frame = xde_displacementd.default_value(),
            };
    }

    /// <summary>
    /// Both fields come from their serializers' random values.
    /// </summary>
    public static xde_types.core.pbm_state random_value() 
    {
        return new xde_types.core.pbm_state {
            position = xde_position_data.random_value(),
            base_frame = xde_displacementd.random_value(),
        };
    }

    /// <summary>
    /// Stream route: a 2-element header, then each field through the Registry with its declared
    /// type.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.pbm_state value)
    {
        almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
        almedor.serialization.msgpack.Registry.Write<position_data>(dest, value.position);
        almedor.serialization.msgpack.Registry.Write<xde.unity.math.Displacementd>(dest, value.base_frame);
    }

    /// <summary>
    /// Skips the header and reads position and base_frame by ref in write order.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.pbm_state value)
    {
        almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
        almedor.serialization.msgpack.Registry.Read<position_data>(src, ref value.position);
        almedor.serialization.msgpack.Registry.Read<xde.unity.math.Displacementd>(src, ref value.base_frame);
    }

    /// <summary>
    /// Interface-facing wrapper over default_value.
    /// </summary>
    public xde_types.core.pbm_state DefaultValue() { return default_value(); }
};// xde_pbm_state



/// <summary>
/// Holds a button vector and an int index, with value equality over both fields.
/// </summary>
public class spacemouse_state
{
    public vector_bool buttons;
    public int index;

    public override bool Equals(object d)
    {
        // Delegates to vector_bool.Equals for the buttons and to int equality for the index.
        return d is spacemouse_state && this.buttons.Equals(((spacemouse_state)d).buttons) && this.index.Equals(((spacemouse_state)d).index);
    }
    public override int GetHashCode()
    {
        // XOR of the two field hashes.
        return 0 ^ this.buttons.GetHashCode() ^ this.index.GetHashCode();
    }

    /// <summary>
    /// Null-safe equality; non-null pairs compare buttons with vector_bool's == and compare index
    /// as ints.
    /// </summary>
    public static bool operator ==(spacemouse_state l, spacemouse_state r)
    {
        if (l as object == null)
            return r as object == null;
        if (r as object == null)
            return false;
        return true && l.buttons == r.buttons && l.index == r.index;
    }

    /// <summary>
    /// Negation of == so the pair stays consistent.
    /// </summary>
    public static bool operator !=(spacemouse_state l, spacemouse_state r)
    {
        return !(l == r);
    }

}// class spacemouse_state


/// <summary>
/// Serializer for spacemouse_state, encoded as a 2-element array: buttons, then index.
/// </summary>
public class xde_spacemouse_state:almedor.serialization.msgpack.ISerializer< xde_types.core.spacemouse_state >
{
    /// <summary>
    /// Header for 2 elements plus the vector_bool size and the int size; the button vector's size
    /// depends on that serializer.
    /// </summary>
    public static int size( ref xde_types.core.spacemouse_state _value) {
        return 0
        +almedor.serialization.msgpack.xsm_headers.headerSize3( 2)
        +xde_vector_bool.size(ref _value.buttons )
        +xde_int.size(ref _value.index)
        ;
    }

    /// <summary>
    /// Writes the header, the button vector, then the index, advancing d by each call's byte count.
    /// </summary>
    public static int serialize( byte[] dest, xde_types.core.spacemouse_state value, int offset){
        int d = 0;
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, (offset+d));
        d += xde_vector_bool.serialize(dest, value.buttons, (offset+d));
        d += xde_int.serialize(dest, value.index, (offset+d));
        return d;
    }

    /// <summary>
    /// Reads the header into mapLen without checking it, then decodes buttons and index by ref in
    /// serialize order.
    /// </summary>
    public static int deserialize( byte[] src, ref xde_types.core.spacemouse_state _value, int offset){
        int d = 0;
        int mapLen = 0;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref mapLen);
        d += xde_vector_bool.deserialize(src, ref _value.buttons, (offset+d));
        d += xde_int.deserialize(src, ref _value.index, (offset+d));
        return d;
    }

    /// <summary>
    /// Fixed only if both vector_bool and int are fixed-size; the vector is checked first.
    /// </summary>
    public static bool fixedSize { get {
         if (! xde_vector_bool.fixedSize) return false;
         if (! xde_int.fixedSize) return false;
    return true; } }

    /// <summary>
    /// Defaults come from the vector_bool and int serializers.
    /// </summary>
    public static xde_types.core.spacemouse_state default_value() 
    {
        return new xde_types.core.spacemouse_state {
            buttons = xde_vector_bool.default_value(),
            index = xde_int.default_value(),
            };
    }

    /// <summary>
    /// Random field values come from the vector_bool and int serializers.
    /// </summary>
    public static xde_types.core.spacemouse_state random_value() 
    {
        return new xde_types.core.spacemouse_state {
            buttons = xde_vector_bool.random_value(),
            index = xde_int.random_value(),
        };
    }

    /// <summary>
    /// Stream route: a 2-element header, then buttons and index through the Registry.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.spacemouse_state value)
    {
        almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
        almedor.serialization.msgpack.Registry.Write<vector_bool>(dest, value.buttons);
        almedor.serialization.msgpack.Registry.Write<int>(dest, value.index);
    }

    /// <summary>
    /// Skips the header, then reads buttons and index by ref in write order.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.spacemouse_state value)
    {
        almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
        almedor.serialization.msgpack.Registry.Read<vector_bool>(src, ref value.buttons);
        almedor.serialization.msgpack.Registry.Read<int>(src, ref value.index);
    }

    /// <summary>
    /// Interface-facing wrapper over default_value.
    /// </summary>
    public xde_types.core.spacemouse_state DefaultValue() { return default_value(); }
};// xde_spacemouse_state


/// <summary>
/// Serializer for the wire_configuration enum, carried as an int in the same way as
/// grasp_offset_mode.
/// </summary>
public class xde_wire_configuration:almedor.serialization.msgpack.ISerializer< xde_types.core.wire_configuration >
{
    /// <summary>
    /// Copies the value to an int local because xde_int.size needs a ref int.
    /// </summary>
    public static int size(ref xde_types.core.wire_configuration value)
    {
        int _x = (int)value;
        return xde_int.size(ref _x);
    }
     /// <summary>
     /// The enum's size follows the int encoding.
     /// </summary>
     public static bool fixedSize { get { return xde_int.fixedSize; } }
    /// <summary>
    /// Writes the enum's int value and returns the bytes used.
    /// </summary>
    public static int serialize(byte[] dest, xde_types.core.wire_configuration value, int offset)
    {
        return xde_int.serialize(dest, (int)value, offset);
    }

    /// <summary>
    /// Decodes an int and casts it without a range check, so an unnamed value passes through.
    /// </summary>
    public static int deserialize(byte[] src, ref xde_types.core.wire_configuration value, int offset)
    {
        int enumValue = 0;
        int size = xde_int.deserialize(src, ref enumValue, offset);
        value = (xde_types.core.wire_configuration)enumValue;
        return size;
    }

    /// <summary>
    /// Stream route uses the Registry's enum writer.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.wire_configuration value)
    {
        almedor.serialization.msgpack.Registry.WriteEnum(dest, value);
    }

    /// <summary>
    /// Stream route uses the Registry's enum reader, writing into value by ref.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.wire_configuration value)
    {
        almedor.serialization.msgpack.Registry.ReadEnum(src, ref value);
    }

    public xde_types.core.wire_configuration DefaultValue()
       { return default_value(); }

    /// <summary>
    /// The default is wc_straight; random_value always returns wc_positions.
    /// </summary>
    public static xde_types.core.wire_configuration default_value() { return xde_types.core.wire_configuration.wc_straight; }
    public static xde_types.core.wire_configuration random_value() { return xde_types.core.wire_configuration.wc_positions; }
}


/// <summary>
/// Serializer for the wire_stiffness_computation_mode enum, carried as an int.
/// </summary>
public class xde_wire_stiffness_computation_mode:almedor.serialization.msgpack.ISerializer< xde_types.core.wire_stiffness_computation_mode >
{
    /// <summary>
    /// Copies the value to an int local because xde_int.size takes ref int.
    /// </summary>
    public static int size(ref xde_types.core.wire_stiffness_computation_mode value)
    {
        int _x = (int)value;
        return xde_int.size(ref _x);
    }
     /// <summary>
     /// The enum's size follows the int encoding.
     /// </summary>
     public static bool fixedSize { get { return xde_int.fixedSize; } }
    /// <summary>
    /// Writes the int value and returns the bytes used.
    /// </summary>
    public static int serialize(byte[] dest, xde_types.core.wire_stiffness_computation_mode value, int offset)
    {
        return xde_int.serialize(dest, (int)value, offset);
    }

    /// <summary>
    /// Decodes an int and casts it; out-of-range ints are kept as they are.
    /// </summary>
    public static int deserialize(byte[] src, ref xde_types.core.wire_stiffness_computation_mode value, int offset)
    {
        int enumValue = 0;
        int size = xde_int.deserialize(src, ref enumValue, offset);
        value = (xde_types.core.wire_stiffness_computation_mode)enumValue;
        return size;
    }

    /// <summary>
    /// Stream route uses the Registry's enum writer.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.wire_stiffness_computation_mode value)
    {
        almedor.serialization.msgpack.Registry.WriteEnum(dest, value);
    }

    /// <summary>
    /// Stream route uses the Registry's enum reader.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.wire_stiffness_computation_mode value)
    {
        almedor.serialization.msgpack.Registry.ReadEnum(src, ref value);
    }

    public xde_types.core.wire_stiffness_computation_mode DefaultValue()
       { return default_value(); }

    /// <summary>
    /// The default is ws_young; random_value always returns ws_axial_stiffness.
    /// </summary>
    public static xde_types.core.wire_stiffness_computation_mode default_value() { return xde_types.core.wire_stiffness_computation_mode.ws_young; }
    public static xde_types.core.wire_stiffness_computation_mode random_value() { return xde_types.core.wire_stiffness_computation_mode.ws_axial_stiffness; }
}







/// <summary>
/// Holds two variable-length lists of vectors, positions and velocities, compared element by
/// element in Equals.
/// </summary>
public class wire_state
{
    public global::XSMList< xde.unity.math.Vector3d > positions;
    public global::XSMList< xde.unity.math.Vector3d > velocities;


    public override bool Equals(object d)
    {
        // Uses LINQ SequenceEqual, so the lists must match in length and in each element, in
        // order. Both sides' lists must be non-null, because SequenceEqual throws
        // ArgumentNullException on a null sequence.
        return d is wire_state && this.positions.SequenceEqual(((wire_state)d).positions) && this.velocities.SequenceEqual(((wire_state)d).velocities);
    }
    public override int GetHashCode()
    {
        // Combines the hashes that XSMList itself reports for the two lists.
        return 0 ^ this.positions.GetHashCode() ^ this.velocities.GetHashCode();
    }

    /// <summary>
    /// After the null checks, the list fields are compared with XSMList's == operator, not with
    /// SequenceEqual as Equals does.
    /// </summary>
    public static bool operator ==(wire_state l, wire_state r)
    {
        if (l as object == null)
            return r as object == null;
        if (r as object == null)
            return false;
        return true && l.positions == r.positions && l.velocities == r.velocities;
    }

    public static bool operator !=(wire_state l, wire_state r)
    {
        return !(l == r);
    }

}// class wire_state


/// <summary>
/// Serializer for wire_state, encoded as a 2-element array. Each element is itself an array: a
/// header with the list's count, then the vectors.
/// </summary>
public class xde_wire_state:almedor.serialization.msgpack.ISerializer< xde_types.core.wire_state >
{
    /// <summary>
    /// Adds up the outer header, then each non-null list's own header and elements. A null list
    /// adds nothing, not even a header.
    /// </summary>
    public static int size( ref xde_types.core.wire_state _value) {
        int d = 0;
        d += almedor.serialization.msgpack.xsm_headers.headerSize3( 2);
        if (_value.positions != null) {
            d += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.positions.Count);
            // The Count>0 guard is what makes it safe to read element 0 in the fixed-size branch
            // below.
            if (_value.positions.Count>0)
            {
            // When Vector3d is fixed-size, one element's size times Count gives the total: 3
            // elements of size s add 3s. Otherwise each element's size is added in turn.
            if (xde_vector3d.fixedSize)
            {
                xde.unity.math.Vector3d tmp4 = _value.positions[0];
                d +=  _value.positions.Count * xde_vector3d.size(ref tmp4 );
            }
            else
            {
                for (int j4 = 0; j4 < _value.positions.Count; ++j4)
                {
                    xde.unity.math.Vector3d tmp4 = _value.positions[j4];
                    d += xde_vector3d.size(ref tmp4 );
                }
            }
            }
        }
        // Same sizing for velocities as for positions, including the null and empty cases.
        if (_value.velocities != null) {
            d += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.velocities.Count);
            if (_value.velocities.Count>0)
            {
            if (xde_vector3d.fixedSize)
            {
                xde.unity.math.Vector3d tmp4 = _value.velocities[0];
                d +=  _value.velocities.Count * xde_vector3d.size(ref tmp4 );
            }
            else
            {
                for (int j4 = 0; j4 < _value.velocities.Count; ++j4)
                {
                    xde.unity.math.Vector3d tmp4 = _value.velocities[j4];
                    d += xde_vector3d.size(ref tmp4 );
                }
            }
            }
        }
        return d;
    }

    /// <summary>
    /// Writes the outer 2-element header, then positions as [count, elements], then velocities the
    /// same way. For example, 2 positions and 1 velocity gives header(2), header(2), p0, p1,
    /// header(1), v0.
    /// </summary>
    public static int serialize( byte[] dest, xde_types.core.wire_state value, int offset){
        int d = 0;
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, (offset+d));
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.positions.Count, (offset+d));
        for (int j4 = 0; j4 < value.positions.Count; ++j4) {
            d += xde_vector3d.serialize(dest, value.positions[j4], (offset+d));
        }
        d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, value.velocities.Count, (offset+d));
        for (int j4 = 0; j4 < value.velocities.Count; ++j4) {
            d += xde_vector3d.serialize(dest, value.velocities[j4], (offset+d));
        }
        return d;
    }

    /// <summary>
    /// Reuses the caller's lists where possible and decodes elements in place, so repeated reads
    /// into the same wire_state avoid reallocating.
    /// </summary>
    public static int deserialize( byte[] src, ref xde_types.core.wire_state _value, int offset){
        int d = 0;
        int mapLen = 0;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref mapLen);
        // length holds one list's count at a time; it is read from the positions header here and
        // overwritten by the velocities header further down.
        int length = 0;
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref length);
        // A null list is created with capacity length, and each slot is set to the vector default
        // before being decoded by ref.
        if (_value.positions == null) {
            _value.positions = new global::XSMList< xde.unity.math.Vector3d >( length);
            for (int j4 = 0; j4 < length; ++j4)
                _value.positions[j4] = xde_vector3d.default_value();
        }
        else if (_value.positions.Capacity < length) {
            int oldCapacity = _value.positions.Capacity;
            _value.positions.Capacity = length;
            for (int j4 = oldCapacity; j4 < length; ++j4)
                _value.positions[j4] = xde_vector3d.default_value();
        }
        // Setting Count both shrinks and extends the list to exactly the decoded length before its
        // elements are filled.
        _value.positions.Count = length;
        for (int j4 = 0; j4 < length; ++j4) {
            // Decodes each vector by ref into the backing Data array, writing in place without
            // copying through the indexer.
            d += xde_vector3d.deserialize(src, ref _value.positions.Data[j4], (offset+d));
        }
        // The velocities list goes through the same header, reuse, grow and in-place fill steps as
        // positions.
        d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, (offset+d), ref length);
        if (_value.velocities == null) {
            _value.velocities = new global::XSMList< xde.unity.math.Vector3d >( length);
            for (int j4 = 0; j4 < length; ++j4)
                _value.velocities[j4] = xde_vector3d.default_value();
        }
        else if (_value.velocities.Capacity < length) {
            int oldCapacity = _value.velocities.Capacity;
            _value.velocities.Capacity = length;
            for (int j4 = oldCapacity; j4 < length; ++j4)
                _value.velocities[j4] = xde_vector3d.default_value();
        }
        _value.velocities.Count = length;
        for (int j4 = 0; j4 < length; ++j4) {
            d += xde_vector3d.deserialize(src, ref _value.velocities.Data[j4], (offset+d));
        }
        return d;
    }

    /// <summary>
    /// Always false, because the list lengths vary from value to value.
    /// </summary>
    public static bool fixedSize { get { return false; } }

    /// <summary>
    /// Starts with empty, non-null lists, so Count can be read on both.
    /// </summary>
    public static xde_types.core.wire_state default_value() 
    {
        return new xde_types.core.wire_state {
            positions = new global::XSMList< xde.unity.math.Vector3d >(),
            velocities = new global::XSMList< xde.unity.math.Vector3d >(),
            };
    }

    /// <summary>
    /// Builds both lists with exactly three random vectors each.
    /// </summary>
    public static xde_types.core.wire_state random_value() 
    {
        xde_types.core.wire_state value = new xde_types.core.wire_state();
        int length = 3;
        {
            value.positions = new global::XSMList< xde.unity.math.Vector3d >( length);
            for (int j2 = 0; j2 < length; j2++)
                value.positions.Add(xde_vector3d.random_value());
        }
        {
            value.velocities = new global::XSMList< xde.unity.math.Vector3d >( length);
            for (int j2 = 0; j2 < length; j2++)
                value.velocities.Add(xde_vector3d.random_value());
        }
        return value;
    }

    /// <summary>
    /// Stream route: a 2-element header, then each list written whole through the Registry's
    /// XSMList handling.
    /// </summary>
    public void Write(System.IO.Stream dest, xde_types.core.wire_state value)
    {
        almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
        almedor.serialization.msgpack.Registry.Write<global::XSMList< xde.unity.math.Vector3d > >(dest, value.positions);
        almedor.serialization.msgpack.Registry.Write<global::XSMList< xde.unity.math.Vector3d > >(dest, value.velocities);
    }

    /// <summary>
    /// Skips the outer header and reads each list by ref through the Registry, in write order.
    /// </summary>
    public void Read(System.IO.Stream src, ref xde_types.core.wire_state value)
    {
        almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
        almedor.serialization.msgpack.Registry.Read< global::XSMList< xde.unity.math.Vector3d > >(src, ref value.positions);
        almedor.serialization.msgpack.Registry.Read< global::XSMList< xde.unity.math.Vector3d > >(src, ref value.velocities);
    }

    public xde_types.core.wire_state DefaultValue() { return default_value(); }
};// xde_wire_state



/// <summary>
/// Like wire_state but with a third list, ref_positions, between positions and velocities; value
/// equality covers all three lists.
/// </summary>
public class wire_state_complete
{
    public global::XSMList< xde.unity.math.Vector3d > positions;
    public global::XSMList< xde.unity.math.Vector3d > ref_positions;
    public global::XSMList< xde.unity.math.Vector3d > velocities;

    public override bool Equals(object d)
    {
        // Compares all three lists element by element with SequenceEqual; every list on both sides
        // must be non-null, or SequenceEqual throws.
        return d is wire_state_complete && this.positions.SequenceEqual(((wire_state_complete)d).positions) && this.ref_positions.SequenceEqual(((wire_state_complete)d).ref_positions) && this.velocities.SequenceEqual(((wire_state_complete)d).velocities);
    }
    public override int GetHashCode()
    {
        // XOR of the three lists' own hash codes.
        return 0 ^ this.positions.GetHashCode() ^ this.ref_positions.GetHashCode() ^ this.velocities.GetHashCode();
    }

    /// <summary>
    /// Null-safe; non-null pairs compare each list field with XSMList's == operator.
    /// </summary>
    public static bool operator ==(wire_state_complete l, wire_state_complete r)
    {
        if (l as object == null)
            return r as object == null;
        if (r as object == null)
            return false;
        return true && l.positions == r.positions && l.ref_positions == r.ref_positions && l.velocities == r.velocities;
    }

    /// <summary>
    /// Negation of == so the two operators stay consistent.
    /// </summary>
    public static bool operator !=(wire_state_complete l, wire_state_complete r)
    {
        return !(l == r);
    }

}// class wire_state_complete

}// namespace xde_types.core
