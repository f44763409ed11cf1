/*
 * Serializes a pair_ref_int as a two-element array header followed by first through xde_ref and
 * second through xde_int. size, serialize and deserialize work on byte arrays and return byte
 * counts, while Write and Read use a stream and Registry.
 */
using almedor.serialization.msgpack;
using System.IO;

namespace xde_types
{
	public class xde_pair_ref_int : ISerializer<pair_ref_int>
	{
		public static int size(ref pair_ref_int _value)
		{
			int size=0;
			// class/struct pair_ref_int
			size+=xsm_headers.headerSize3(2);
			size+=xde_ref.size(ref _value.first);
			size+=xde_int.size(ref _value.second);
			return size;
		}
		public static int serialize(byte[] dest,pair_ref_int value, int offset )
		{
			int d=0;
			// Serializing class/struct pair_ref_int
			d+=xsm_headers.serializeArrayHeader(dest, 2, offset+d);
			d+=xde_ref.serialize(dest, value.first, offset+d);
			d+=xde_int.serialize(dest, value.second, offset+d);
			return d;
		}
		/// <summary>
		/// Writes the decoded fields into the caller's _value, which must be non-null. Members are
		/// read in the same first-then-second order that serialize writes them.
		/// </summary>
		public static int deserialize(byte[] src, ref pair_ref_int _value, int offset)
		{
			int d=0;
			int array_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref array_size);
			// Deserializing class/struct pair_ref_int
			d+=xde_ref.deserialize(src, ref _value.first, offset+d);
			d+=xde_int.deserialize(src, ref _value.second, offset+d);
			return d;
		}
		public void Write(Stream dest, pair_ref_int value)
		{
			// Serializing class/struct pair_ref_int
			xsm_headers.WriteArrayHeader(2,dest);
			Registry.Write<long>(dest, value.first);
			Registry.Write<int>(dest, value.second);
		}
		public void Read(Stream src, ref pair_ref_int value)
		{
			// Deserializing class/struct pair_ref_int
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<long>(src, ref value.first);
			Registry.Read<int>(src, ref value.second);
		}
		/// <summary>
		/// True only if both element serializers are fixed-size, which lets containers multiply one
		/// element's size by the count.
		/// </summary>
		public static bool fixedSize { get {
			if(!xde_ref.fixedSize) return false;
			if(!xde_int.fixedSize) return false;
			return true; } }
		public pair_ref_int DefaultValue()
		{
			return default_value();
		}
		public static pair_ref_int default_value()
		{
			return new pair_ref_int()
			{
			first=xde_ref.default_value(),
			second=xde_int.default_value(),
			};
		}
		/// <summary>
		/// Builds a fresh pair whose fields come from the element serializers' random_value.
		/// </summary>
		public static pair_ref_int random_value()
		{
			return new pair_ref_int()
			{
			first=xde_ref.random_value(),
			second=xde_int.random_value(),
			};
		}
	}
}
