/*
 * Holds the collision mode for a pair of groups and converts it to and from a three-element array
 * of groupA, groupB and mode. The value class supplies equality and hashing over those fields. The
 * serializer sizes, writes and reads them at a byte offset or over a stream, always in that field
 * order. It reports a fixed size only when both the int and mode serializers do.
 */
using almedor.serialization.msgpack; 
using System.IO; 
namespace xde_types.core
{
    ///<summary>
    ///  This type describes the collision mode between two groups.
    ///</summary>
    public class group_interaction
    {
        public int groupA;
        public int groupB;
        public collision_mode mode;
        /// <summary>
        /// Compares all three fields, and the group order matters: (1, 2) and (2, 1) with the same
        /// mode are not equal.
        /// </summary>
        public override bool Equals(object d)
        {
            return
            d as group_interaction != null && groupA.Equals(((group_interaction)d).groupA) && groupB.Equals(((group_interaction)d).groupB) && mode.Equals(((group_interaction)d).mode);
        }
        public override int GetHashCode()
        {
            // Since an int's hash is its value, (1, 2) and (2, 1) both give 3 before mode is mixed
            // in. Equal groups such as (5, 5) cancel to 0, leaving only mode's hash.
            return 0 ^ groupA.GetHashCode() ^ groupB.GetHashCode() ^ mode.GetHashCode();
        }
        public static bool operator ==(group_interaction l, group_interaction r)
        {
            // The object casts keep these null checks from re-entering this operator; two nulls
            // compare equal.
            if ((object)l == null) { return (object)r == null; }
            if ((object)r == null) { return false; }
            return true && l.groupA == r.groupA && l.groupB == r.groupB && l.mode == r.mode;
        }
        public static bool operator !=(group_interaction l, group_interaction r)
        {
            return !(l == r);
        }
    }
    public class xde_group_interaction : ISerializer<group_interaction>
    {
        /// <summary>
        /// Adds the header size for 3 to each field's size, in write order, so a buffer of this
        /// length past offset can hold serialize's output.
        /// </summary>
        public static int size(ref group_interaction _value)
        {
            int __ret = 0;
            {
                const int __count = 3;

                __ret += xsm_headers.headerSize3(__count);
                __ret += xde_int.size(ref _value.groupA);
                __ret += xde_int.size(ref _value.groupB);
                __ret += xde_collision_mode.size(ref _value.mode);
            }
            return __ret;
        }
        /// <summary>
        /// Writes the header, groupA, groupB and mode contiguously from offset and returns the
        /// bytes written, so the next item can start at offset plus the result.
        /// </summary>
        public static int serialize(byte[] dest, group_interaction value, int offset)
        {
            int __ret = 0;
            {
                const int __count = 3;

                var header_size = xsm_headers.serializeArrayHeader(dest, __count, offset + __ret);
                __ret += header_size;
                __ret += xde_int.serialize(dest, value.groupA, offset + __ret);
                __ret += xde_int.serialize(dest, value.groupB, offset + __ret);
                __ret += xde_collision_mode.serialize(dest, value.mode, offset + __ret);
            }
            return __ret;
        }
        /// <summary>
        /// Reads into the existing instance, so _value must be non-null. The header count is read
        /// but not checked, and fields follow the fixed order.
        /// </summary>
        public static int deserialize(byte[] src, ref group_interaction _value, int offset)
        {
            int __ret = 0;
            {
                var __temp_count = 0;
                var header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __temp_count);
                __ret += header_size;
                __ret += xde_int.deserialize(src, ref _value.groupA, offset + __ret);
                __ret += xde_int.deserialize(src, ref _value.groupB, offset + __ret);
                __ret += xde_collision_mode.deserialize(src, ref _value.mode, offset + __ret);
            }
            return __ret;
        }
        /// <summary>
        /// Checks each field's serializer in turn, and any variable-size field makes the whole
        /// record variable.
        /// </summary>
        public static bool fixedSize { get { if (!xde_int.fixedSize) {return false;}
        if (!xde_int.fixedSize) {return false;}
        if (!xde_collision_mode.fixedSize) {return false;}
        return true; } }
        public static group_interaction default_value()
        {
            return new group_interaction{ groupA = xde_int.default_value(), groupB = xde_int.default_value(), mode = xde_collision_mode.default_value() };
        }
        public static group_interaction random_value()
        {
            return new group_interaction{ groupA = xde_int.random_value(), groupB = xde_int.random_value(), mode = xde_collision_mode.random_value() };
        }

        /// <summary>
        /// The literal 3 must match the number of fields written below and the count used in
        /// serialize.
        /// </summary>
        public void Write(Stream dest, group_interaction value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write(dest, value.groupA);
            Registry.Write(dest, value.groupB);
            Registry.Write(dest, value.mode);
        }

        /// <summary>
        /// Skips past the header and reads the fields in write order into the given non-null
        /// instance.
        /// </summary>
        public void Read(Stream src, ref group_interaction value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.groupA);
            Registry.Read(src, ref value.groupB);
            Registry.Read(src, ref value.mode);
        }
        public group_interaction DefaultValue()=> default_value();
    }
}
