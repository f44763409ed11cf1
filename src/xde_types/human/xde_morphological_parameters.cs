/*
 * Converts a morphological_parameters value to and from a 21-element array. The array is a header
 * with count 21 followed by 21 doubles in a fixed order, from topHead through the lengths and then
 * the masses to lowerTrunkMass. size, serialize and deserialize work on byte buffers at an offset,
 * while Write and Read use a Stream with one Registry call per field. Only values are written,
 * never field names, so every method must keep the same field order. Reordering one method alone
 * would hand values to the wrong fields on the other side.
 */
using System.IO;
using almedor.serialization.msgpack;
using static almedor.serialization.msgpack.xsm_headers;

namespace xde_types.human
{
    public class xde_morphological_parameters : ISerializer<morphological_parameters>
    {
        /// <summary>
        /// Adds the header size for 21 elements to each double's size, in the order serialize
        /// writes them. The total matches what serialize writes as long as headerSize3 and
        /// serializeArrayHeader agree on the header length.
        /// </summary>
        public static int size(ref morphological_parameters _value)
        {
            int size = 0;
            // The count 21 is hard-coded and equals the number of double fields below. Adding a
            // field means updating this count here, in serialize and in Write.
            size += headerSize3(21);
            size += xde_double.size(ref _value.topHead);
size += xde_double.size(ref _value.footLength);
size += xde_double.size(ref _value.armSpan);
size += xde_double.size(ref _value.ankleHeight);
size += xde_double.size(ref _value.kneeHeight);
size += xde_double.size(ref _value.hipHeight);
size += xde_double.size(ref _value.hipWidth);
size += xde_double.size(ref _value.shoulderHeight);
size += xde_double.size(ref _value.upperArmLength);
size += xde_double.size(ref _value.forearmLength);
size += xde_double.size(ref _value.handLength);
size += xde_double.size(ref _value.headMass);
size += xde_double.size(ref _value.handMass);
size += xde_double.size(ref _value.forearmMass);
size += xde_double.size(ref _value.upperArmMass);
size += xde_double.size(ref _value.footMass);
size += xde_double.size(ref _value.shankMass);
size += xde_double.size(ref _value.thighMass);
size += xde_double.size(ref _value.upperTrunkMass);
size += xde_double.size(ref _value.middleTrunkMass);
size += xde_double.size(ref _value.lowerTrunkMass);
return size;
        }

        /// <summary>
        /// Writes the header and then each field at offset+position, where position is the running
        /// count of bytes already written. It returns that total so a caller can chain further
        /// writes. For example, with a 3-byte header and 9-byte doubles, topHead starts at offset+3
        /// and the result is 3 + 21*9 = 192.
        /// </summary>
        public static int serialize(byte[] dest, morphological_parameters value, int offset)
        {
            // position is relative to offset, not an absolute index into dest.
            int position = 0;
            position += serializeArrayHeader(dest, 21, offset + position);
            // Each write starts where the previous one ended. Without the position update, the
            // next field would overwrite this one.
            position += xde_double.serialize(dest, value.topHead, offset+position);
position += xde_double.serialize(dest, value.footLength, offset+position);
position += xde_double.serialize(dest, value.armSpan, offset+position);
position += xde_double.serialize(dest, value.ankleHeight, offset+position);
position += xde_double.serialize(dest, value.kneeHeight, offset+position);
position += xde_double.serialize(dest, value.hipHeight, offset+position);
position += xde_double.serialize(dest, value.hipWidth, offset+position);
position += xde_double.serialize(dest, value.shoulderHeight, offset+position);
position += xde_double.serialize(dest, value.upperArmLength, offset+position);
position += xde_double.serialize(dest, value.forearmLength, offset+position);
position += xde_double.serialize(dest, value.handLength, offset+position);
position += xde_double.serialize(dest, value.headMass, offset+position);
position += xde_double.serialize(dest, value.handMass, offset+position);
position += xde_double.serialize(dest, value.forearmMass, offset+position);
position += xde_double.serialize(dest, value.upperArmMass, offset+position);
position += xde_double.serialize(dest, value.footMass, offset+position);
position += xde_double.serialize(dest, value.shankMass, offset+position);
position += xde_double.serialize(dest, value.thighMass, offset+position);
position += xde_double.serialize(dest, value.upperTrunkMass, offset+position);
position += xde_double.serialize(dest, value.middleTrunkMass, offset+position);
position += xde_double.serialize(dest, value.lowerTrunkMass, offset+position);
return position;
        }

        /// <summary>
        /// Reads the fields into the caller's struct by ref, advancing position by each returned
        /// length. It returns the total number of bytes consumed from offset.
        /// </summary>
        public static int deserialize(byte[] src, ref morphological_parameters _value, int offset)
        {
            int position = 0;
            int count = 0;
            position += deserializeArrayHeader(src, offset + position, ref count);
            // Reads must follow serialize's order exactly: topHead first, then the lengths, then
            // the masses. Swapping two lines silently swaps those values.
            position += xde_double.deserialize(src, ref _value.topHead, offset+position);
position += xde_double.deserialize(src, ref _value.footLength, offset+position);
position += xde_double.deserialize(src, ref _value.armSpan, offset+position);
position += xde_double.deserialize(src, ref _value.ankleHeight, offset+position);
position += xde_double.deserialize(src, ref _value.kneeHeight, offset+position);
position += xde_double.deserialize(src, ref _value.hipHeight, offset+position);
position += xde_double.deserialize(src, ref _value.hipWidth, offset+position);
position += xde_double.deserialize(src, ref _value.shoulderHeight, offset+position);
position += xde_double.deserialize(src, ref _value.upperArmLength, offset+position);
position += xde_double.deserialize(src, ref _value.forearmLength, offset+position);
position += xde_double.deserialize(src, ref _value.handLength, offset+position);
position += xde_double.deserialize(src, ref _value.headMass, offset+position);
position += xde_double.deserialize(src, ref _value.handMass, offset+position);
position += xde_double.deserialize(src, ref _value.forearmMass, offset+position);
position += xde_double.deserialize(src, ref _value.upperArmMass, offset+position);
position += xde_double.deserialize(src, ref _value.footMass, offset+position);
position += xde_double.deserialize(src, ref _value.shankMass, offset+position);
position += xde_double.deserialize(src, ref _value.thighMass, offset+position);
position += xde_double.deserialize(src, ref _value.upperTrunkMass, offset+position);
position += xde_double.deserialize(src, ref _value.middleTrunkMass, offset+position);
position += xde_double.deserialize(src, ref _value.lowerTrunkMass, offset+position);
            return position;
        }

        /// <summary>
        /// Returns true only when xde_double reports a fixed size, with one check per field.
        /// Because the header count is the constant 21, the struct's encoding has a fixed length
        /// exactly when the double encoding does.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                if (!xde_double.fixedSize)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Sets every one of the 21 fields to xde_double.default_value(). The instance method
        /// DefaultValue returns this same struct.
        /// </summary>
        public static morphological_parameters default_value()
        {
            return new morphological_parameters
            {
topHead = xde_double.default_value(),footLength = xde_double.default_value(),armSpan = xde_double.default_value(),ankleHeight = xde_double.default_value(),kneeHeight = xde_double.default_value(),hipHeight = xde_double.default_value(),hipWidth = xde_double.default_value(),shoulderHeight = xde_double.default_value(),upperArmLength = xde_double.default_value(),forearmLength = xde_double.default_value(),handLength = xde_double.default_value(),headMass = xde_double.default_value(),handMass = xde_double.default_value(),forearmMass = xde_double.default_value(),upperArmMass = xde_double.default_value(),footMass = xde_double.default_value(),shankMass = xde_double.default_value(),thighMass = xde_double.default_value(),upperTrunkMass = xde_double.default_value(),middleTrunkMass = xde_double.default_value(),lowerTrunkMass = xde_double.default_value()            };
        }
        /// <summary>
        /// Fills each field with its own call to xde_double.random_value(), so every field takes
        /// whatever that function returns rather than the C# default.
        /// </summary>
        public static morphological_parameters random_value()
        {
            return new morphological_parameters
            {
topHead = xde_double.random_value(),footLength = xde_double.random_value(),armSpan = xde_double.random_value(),ankleHeight = xde_double.random_value(),kneeHeight = xde_double.random_value(),hipHeight = xde_double.random_value(),hipWidth = xde_double.random_value(),shoulderHeight = xde_double.random_value(),upperArmLength = xde_double.random_value(),forearmLength = xde_double.random_value(),handLength = xde_double.random_value(),headMass = xde_double.random_value(),handMass = xde_double.random_value(),forearmMass = xde_double.random_value(),upperArmMass = xde_double.random_value(),footMass = xde_double.random_value(),shankMass = xde_double.random_value(),thighMass = xde_double.random_value(),upperTrunkMass = xde_double.random_value(),middleTrunkMass = xde_double.random_value(),lowerTrunkMass = xde_double.random_value()            };
        }

        /// <summary>
        /// Stream counterpart of serialize. It writes the 21-element header, then each field
        /// through Registry.Write in the same field order as the buffer path.
        /// </summary>
        public void Write(Stream dest, morphological_parameters value)
        {
            // The 21 here must equal the number of Registry.Write calls below, because the header
            // announces how many elements follow.
            WriteArrayHeader(21, dest);
            Registry.Write(dest, value.topHead);
Registry.Write(dest, value.footLength);
Registry.Write(dest, value.armSpan);
Registry.Write(dest, value.ankleHeight);
Registry.Write(dest, value.kneeHeight);
Registry.Write(dest, value.hipHeight);
Registry.Write(dest, value.hipWidth);
Registry.Write(dest, value.shoulderHeight);
Registry.Write(dest, value.upperArmLength);
Registry.Write(dest, value.forearmLength);
Registry.Write(dest, value.handLength);
Registry.Write(dest, value.headMass);
Registry.Write(dest, value.handMass);
Registry.Write(dest, value.forearmMass);
Registry.Write(dest, value.upperArmMass);
Registry.Write(dest, value.footMass);
Registry.Write(dest, value.shankMass);
Registry.Write(dest, value.thighMass);
Registry.Write(dest, value.upperTrunkMass);
Registry.Write(dest, value.middleTrunkMass);
Registry.Write(dest, value.lowerTrunkMass);
        }
        /// <summary>
        /// Consumes the array header first, then fills value's fields in place in the same order
        /// Write used.
        /// </summary>
        public void Read(Stream src, ref morphological_parameters value)
        {
            ReadArrayHeader(src);
            Registry.Read(src, ref value.topHead);
Registry.Read(src, ref value.footLength);
Registry.Read(src, ref value.armSpan);
Registry.Read(src, ref value.ankleHeight);
Registry.Read(src, ref value.kneeHeight);
Registry.Read(src, ref value.hipHeight);
Registry.Read(src, ref value.hipWidth);
Registry.Read(src, ref value.shoulderHeight);
Registry.Read(src, ref value.upperArmLength);
Registry.Read(src, ref value.forearmLength);
Registry.Read(src, ref value.handLength);
Registry.Read(src, ref value.headMass);
Registry.Read(src, ref value.handMass);
Registry.Read(src, ref value.forearmMass);
Registry.Read(src, ref value.upperArmMass);
Registry.Read(src, ref value.footMass);
Registry.Read(src, ref value.shankMass);
Registry.Read(src, ref value.thighMass);
Registry.Read(src, ref value.upperTrunkMass);
Registry.Read(src, ref value.middleTrunkMass);
Registry.Read(src, ref value.lowerTrunkMass);
        }

        /// <summary>
        /// Instance entry point for ISerializer. It forwards to the static default_value, so both
        /// give the same all-default struct.
        /// </summary>
        public morphological_parameters DefaultValue()
        { return default_value(); }
    }
}
