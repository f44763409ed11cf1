/*
 * Holds a contact law between two named materials and converts it to and from a seven-element
 * array. The value class carries the fields and defines equality and hashing over all of them. The
 * serializer class computes the encoded size, writes into and reads from a byte buffer at an
 * offset, and does the same over a stream through Registry. Every path handles the fields in one
 * order: friction_law, normal_law, friction, radius, materialA, materialB, compliance. Data
 * written by one path must be read back in that same order.
 */
using almedor.serialization.msgpack; 
using System.IO; 
namespace xde_types.core
{
    ///<summary>
    ///  This type describes a contact law with all friction and normal law parameters, materials.
    ///</summary>
    public class advanced_contact_law
    {
        public contact_friction_law friction_law;
        public contact_normal_law normal_law;
        public double friction;
        public double radius;
        /// <summary>
        /// Equals and GetHashCode call methods on both material strings, so they expect materialA
        /// and materialB to be set, as default_value does through xde_string.
        /// </summary>
        public string materialA;
        public string materialB;
        public double compliance;
        /// <summary>
        /// The leading check is resolved through the overloaded != operator and yields false for
        /// null or another type. After that, fields are compared one by one with each field's own
        /// Equals.
        /// </summary>
        public override bool Equals(object d)
        {
            return
            d as advanced_contact_law != null && friction_law.Equals(((advanced_contact_law)d).friction_law) && normal_law.Equals(((advanced_contact_law)d).normal_law) && friction.Equals(((advanced_contact_law)d).friction) && radius.Equals(((advanced_contact_law)d).radius) && materialA.Equals(((advanced_contact_law)d).materialA) && materialB.Equals(((advanced_contact_law)d).materialB) && compliance.Equals(((advanced_contact_law)d).compliance);
        }
        /// <summary>
        /// Combines field hashes with XOR, which ignores field order. An instance with materialA
        /// and materialB swapped hashes the same, although Equals treats it as different.
        /// </summary>
        public override int GetHashCode()
        {
            return 0 ^ friction_law.GetHashCode() ^ normal_law.GetHashCode() ^ friction.GetHashCode() ^ radius.GetHashCode() ^ materialA.GetHashCode() ^ materialB.GetHashCode() ^ compliance.GetHashCode();
        }
        public static bool operator ==(advanced_contact_law l, advanced_contact_law r)
        {
            // The object casts turn these null tests into plain reference checks, so they don't
            // call this operator again. Two nulls are equal, and a single null is not.
            if ((object)l == null) { return (object)r == null; }
            if ((object)r == null) { return false; }
            // Unlike Equals, this compares fields with their == operators. For the two strings
            // that is an ordinal value comparison.
            return true && l.friction_law == r.friction_law && l.normal_law == r.normal_law && l.friction == r.friction && l.radius == r.radius && l.materialA == r.materialA && l.materialB == r.materialB && l.compliance == r.compliance;
        }
        public static bool operator !=(advanced_contact_law l, advanced_contact_law r)
        {
            return !(l == r);
        }
    }
    public class xde_advanced_contact_law : ISerializer<advanced_contact_law>
    {
        /// <summary>
        /// Adds the header size for a count of 7 to each field's size, in write order, so a caller
        /// can size dest before calling serialize.
        /// </summary>
        public static int size(ref advanced_contact_law _value)
        {
            int __ret = 0;
            {
                // Must equal the number of fields written; Write repeats this count as the literal
                // 7.
                const int __count = 7;

                __ret += xsm_headers.headerSize3(__count);
                __ret += xde_contact_friction_law.size(ref _value.friction_law);
                __ret += xde_contact_normal_law.size(ref _value.normal_law);
                __ret += xde_double.size(ref _value.friction);
                __ret += xde_double.size(ref _value.radius);
                __ret += xde_string.size(ref _value.materialA);
                __ret += xde_string.size(ref _value.materialB);
                __ret += xde_double.size(ref _value.compliance);
            }
            return __ret;
        }
        /// <summary>
        /// Writes the header and then each field back to back, each starting at offset plus the
        /// bytes written so far, and returns the total. For example, at offset 10 with a 1-byte
        /// header, friction_law starts at 11 and normal_law follows right after friction_law's
        /// bytes.
        /// </summary>
        public static int serialize(byte[] dest, advanced_contact_law value, int offset)
        {
            int __ret = 0;
            {
                const int __count = 7;

                var header_size = xsm_headers.serializeArrayHeader(dest, __count, offset + __ret);
                __ret += header_size;
                __ret += xde_contact_friction_law.serialize(dest, value.friction_law, offset + __ret);
                __ret += xde_contact_normal_law.serialize(dest, value.normal_law, offset + __ret);
                __ret += xde_double.serialize(dest, value.friction, offset + __ret);
                __ret += xde_double.serialize(dest, value.radius, offset + __ret);
                __ret += xde_string.serialize(dest, value.materialA, offset + __ret);
                __ret += xde_string.serialize(dest, value.materialB, offset + __ret);
                __ret += xde_double.serialize(dest, value.compliance, offset + __ret);
            }
            return __ret;
        }
        /// <summary>
        /// Reads into the existing object in place, so _value must already be non-null. The header
        /// count lands in __temp_count but does not steer the reads; fields follow the fixed write
        /// order. Returns the bytes consumed, so the caller can continue at offset plus the result.
        /// </summary>
        public static int deserialize(byte[] src, ref advanced_contact_law _value, int offset)
        {
            int __ret = 0;
            {
                var __temp_count = 0;
                var header_size = xsm_headers.deserializeArrayHeader(src, offset + __ret, ref __temp_count);
                __ret += header_size;
                __ret += xde_contact_friction_law.deserialize(src, ref _value.friction_law, offset + __ret);
                __ret += xde_contact_normal_law.deserialize(src, ref _value.normal_law, offset + __ret);
                __ret += xde_double.deserialize(src, ref _value.friction, offset + __ret);
                __ret += xde_double.deserialize(src, ref _value.radius, offset + __ret);
                __ret += xde_string.deserialize(src, ref _value.materialA, offset + __ret);
                __ret += xde_string.deserialize(src, ref _value.materialB, offset + __ret);
                __ret += xde_double.deserialize(src, ref _value.compliance, offset + __ret);
            }
            return __ret;
        }
        /// <summary>
        /// True only when every field's serializer reports a fixed size. The contact law list sizer
        /// relies on this to multiply one element's size by the count instead of sizing each
        /// element.
        /// </summary>
        public static bool fixedSize { get { if (!xde_contact_friction_law.fixedSize) {return false;}
        if (!xde_contact_normal_law.fixedSize) {return false;}
        if (!xde_double.fixedSize) {return false;}
        if (!xde_double.fixedSize) {return false;}
        if (!xde_string.fixedSize) {return false;}
        if (!xde_string.fixedSize) {return false;}
        if (!xde_double.fixedSize) {return false;}
        return true; } }
        /// <summary>
        /// Builds each field from its own serializer's default rather than from C# field defaults.
        /// </summary>
        public static advanced_contact_law default_value()
        {
            return new advanced_contact_law{ friction_law = xde_contact_friction_law.default_value(), normal_law = xde_contact_normal_law.default_value(), friction = xde_double.default_value(), radius = xde_double.default_value(), materialA = xde_string.default_value(), materialB = xde_string.default_value(), compliance = xde_double.default_value() };
        }
        public static advanced_contact_law random_value()
        {
            return new advanced_contact_law{ friction_law = xde_contact_friction_law.random_value(), normal_law = xde_contact_normal_law.random_value(), friction = xde_double.random_value(), radius = xde_double.random_value(), materialA = xde_string.random_value(), materialB = xde_string.random_value(), compliance = xde_double.random_value() };
        }

        /// <summary>
        /// Stream counterpart of serialize: writes a 7-count header, then lets Registry handle each
        /// field by its type, in the same order.
        /// </summary>
        public void Write(Stream dest, advanced_contact_law value)
        {
            xsm_headers.WriteArrayHeader(7, dest);
            Registry.Write(dest, value.friction_law);
            Registry.Write(dest, value.normal_law);
            Registry.Write(dest, value.friction);
            Registry.Write(dest, value.radius);
            Registry.Write(dest, value.materialA);
            Registry.Write(dest, value.materialB);
            Registry.Write(dest, value.compliance);
        }

        /// <summary>
        /// Reads the header without using it, then fills the given instance, which must be
        /// non-null, in write order.
        /// </summary>
        public void Read(Stream src, ref advanced_contact_law value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read(src, ref value.friction_law);
            Registry.Read(src, ref value.normal_law);
            Registry.Read(src, ref value.friction);
            Registry.Read(src, ref value.radius);
            Registry.Read(src, ref value.materialA);
            Registry.Read(src, ref value.materialB);
            Registry.Read(src, ref value.compliance);
        }
        /// <summary>
        /// Instance form of default_value, needed for the ISerializer interface.
        /// </summary>
        public advanced_contact_law DefaultValue()=> default_value();
    }
}
