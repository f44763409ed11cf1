/*
 * Defines a pose-and-twist pair and its serializer, which encodes the pair as a two-element array
 * header followed by first and then second. The byte-array path uses size to measure, serialize to
 * write at an offset and deserialize to read back. Each returns a byte count, so a caller can
 * place the next value right after it. The stream path, Write and Read, emits the same header and
 * leaves each member's encoding to Registry. Both paths depend on first coming before second, so
 * changing the order on one side only would misread the data.
 */
using System;
using almedor.serialization.msgpack;
using System.IO;

namespace xde_types
{
	/// <summary>
	/// Container for a realm::Displacementd (6D rigid body pose) and corresponding realm::Twistd (6D rigid body twist)
	/// </summary>
	public class pair_Displacementd_Twistd
	{
		// first value of the pair
		public xde.unity.math.Displacementd first;
		// second value of the pair
		public xde.unity.math.Twist second;
		public override bool Equals (object d)
		{
			return d is pair_Displacementd_Twistd && first.Equals (((pair_Displacementd_Twistd)(d)).first)
			 && second.Equals (((pair_Displacementd_Twistd)(d)).second)
			;
		}
		/// <summary>
		/// XORs the member hashes, so two members with equal hash codes cancel to 0, and the
		/// leading 0 ^ x is just x.
		/// </summary>
		public override int GetHashCode ()
		{
			return 0 ^ first.GetHashCode () ^ second.GetHashCode ()
			;
		}
		public static bool operator == (pair_Displacementd_Twistd l, pair_Displacementd_Twistd r)
		{
			if ((object)l == null) return (object)r == null;
			if ((object)r == null) return false;
			return true && l.first == r.first && l.second == r.second
			;
		}
		public static bool operator != (pair_Displacementd_Twistd l, pair_Displacementd_Twistd r)
		{
			return !(l == r);
		}
	}
	
	/// <summary>
	/// Container for a realm::Displacementd (6D rigid body pose) and corresponding realm::Twistd (6D rigid body twist)
	/// </summary>
	public class xde_pair_Displacementd_Twistd : ISerializer<pair_Displacementd_Twistd>
	{
		/// <summary>
		/// Mirrors serialize step by step: the header for two elements, then each member's encoded
		/// size, so the sum is the number of bytes serialize writes.
		/// </summary>
		public static int size(ref pair_Displacementd_Twistd _value)
		{
			int size=0;
			// class/struct pair_Displacementd_Twistd
			size+=xsm_headers.headerSize3(2);
			size+=xde_displacementd.size(ref _value.first);
			size+=xde_twistd.size(ref _value.second);
			return size;
		}
		public static int serialize(byte[] dest,pair_Displacementd_Twistd value, int offset )
		{
			int d=0;
			// Serializing class/struct pair_Displacementd_Twistd
			d+=xsm_headers.serializeArrayHeader(dest, 2, offset+d);
			d+=xde_displacementd.serialize(dest, value.first, offset+d);
			d+=xde_twistd.serialize(dest, value.second, offset+d);
			return d;
		}
		/// <summary>
		/// Assigns into the fields of an existing _value, so _value must not be null. The header's
		/// element count lands in array_size.
		/// </summary>
		public static int deserialize(byte[] src, ref pair_Displacementd_Twistd _value, int offset)
		{
			int d=0;
			int array_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref array_size);
			// Deserializing class/struct pair_Displacementd_Twistd
			d+=xde_displacementd.deserialize(src, ref _value.first, offset+d);
			d+=xde_twistd.deserialize(src, ref _value.second, offset+d);
			return d;
		}
		public void Write(Stream dest, pair_Displacementd_Twistd value)
		{
			// Serializing class/struct pair_Displacementd_Twistd
			xsm_headers.WriteArrayHeader(2,dest);
			Registry.Write<xde.unity.math.Displacementd>(dest, value.first);
			Registry.Write<xde.unity.math.Twist>(dest, value.second);
		}
		public void Read(Stream src, ref pair_Displacementd_Twistd value)
		{
			// Deserializing class/struct pair_Displacementd_Twistd
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<xde.unity.math.Displacementd>(src, ref value.first);
			Registry.Read<xde.unity.math.Twist>(src, ref value.second);
		}
		/// <summary>
		/// True only when both member serializers are fixed-size. A vector of these pairs then
		/// multiplies one element's size by the count instead of measuring each element.
		/// </summary>
		public static bool fixedSize { get {
			if(!xde_displacementd.fixedSize) return false;
			if(!xde_twistd.fixedSize) return false;
			return true; } }
		public pair_Displacementd_Twistd DefaultValue()
		{
			return default_value();
		}
		public static pair_Displacementd_Twistd default_value()
		{
			return new pair_Displacementd_Twistd()
			{
			first=xde_displacementd.default_value(),
			second=xde_twistd.default_value(),
			};
		}
		public static pair_Displacementd_Twistd random_value()
		{
			return new pair_Displacementd_Twistd()
			{
			first=xde_displacementd.random_value(),
			second=xde_twistd.random_value(),
			};
		}
	}
}
