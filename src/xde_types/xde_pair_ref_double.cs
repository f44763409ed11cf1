/*
 * Pairs a long with a double and serializes them as a two-element array header followed by first
 * and then second. The byte-array path goes through xde_ref and xde_double, and the stream path
 * goes through Registry. Each byte-array method returns the bytes it measured, wrote or read,
 * advancing the offset by that amount for the next member.
 */
using System;
using almedor.serialization.msgpack;
using System.IO;

namespace xde_types
{
	public class pair_ref_double
	{
		public long first;
		public double second;
		/// <summary>
		/// double.Equals counts NaN as equal to NaN but == does not, so two pairs whose second is
		/// NaN are Equals yet not ==.
		/// </summary>
		public override bool Equals (object d)
		{
			return d is pair_ref_double && first.Equals (((pair_ref_double)(d)).first)
			 && second.Equals (((pair_ref_double)(d)).second)
			;
		}
		public override int GetHashCode ()
		{
			return 0 ^ first.GetHashCode () ^ second.GetHashCode ()
			;
		}
		public static bool operator == (pair_ref_double l, pair_ref_double r)
		{
			if ((object)l == null) return (object)r == null;
			if ((object)r == null) return false;
			return true && l.first == r.first && l.second == r.second
			;
		}
		public static bool operator != (pair_ref_double l, pair_ref_double r)
		{
			return !(l == r);
		}
	}
	
	public class xde_pair_ref_double : ISerializer<pair_ref_double>
	{
		/// <summary>
		/// Sums the two-element header, xde_ref's size for first and xde_double's size for second,
		/// which are the same three parts serialize writes.
		/// </summary>
		public static int size(ref pair_ref_double _value)
		{
			int size=0;
			// class/struct pair_ref_double
			size+=xsm_headers.headerSize3(2);
			size+=xde_ref.size(ref _value.first);
			size+=xde_double.size(ref _value.second);
			return size;
		}
		public static int serialize(byte[] dest,pair_ref_double value, int offset )
		{
			int d=0;
			// Serializing class/struct pair_ref_double
			d+=xsm_headers.serializeArrayHeader(dest, 2, offset+d);
			d+=xde_ref.serialize(dest, value.first, offset+d);
			d+=xde_double.serialize(dest, value.second, offset+d);
			return d;
		}
		/// <summary>
		/// Assigns into _value's fields, so _value must already exist. The returned d is the number
		/// of bytes consumed from offset.
		/// </summary>
		public static int deserialize(byte[] src, ref pair_ref_double _value, int offset)
		{
			int d=0;
			int array_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref array_size);
			// Deserializing class/struct pair_ref_double
			d+=xde_ref.deserialize(src, ref _value.first, offset+d);
			d+=xde_double.deserialize(src, ref _value.second, offset+d);
			return d;
		}
		public void Write(Stream dest, pair_ref_double value)
		{
			// Serializing class/struct pair_ref_double
			xsm_headers.WriteArrayHeader(2,dest);
			Registry.Write<long>(dest, value.first);
			Registry.Write<double>(dest, value.second);
		}
		public void Read(Stream src, ref pair_ref_double value)
		{
			// Deserializing class/struct pair_ref_double
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<long>(src, ref value.first);
			Registry.Read<double>(src, ref value.second);
		}
		/// <summary>
		/// Fixed only when both the long and the double serializers report fixed size.
		/// </summary>
		public static bool fixedSize { get {
			if(!xde_ref.fixedSize) return false;
			if(!xde_double.fixedSize) return false;
			return true; } }
		public pair_ref_double DefaultValue()
		{
			return default_value();
		}
		public static pair_ref_double default_value()
		{
			return new pair_ref_double()
			{
			first=xde_ref.default_value(),
			second=xde_double.default_value(),
			};
		}
		public static pair_ref_double random_value()
		{
			return new pair_ref_double()
			{
			first=xde_ref.random_value(),
			second=xde_double.random_value(),
			};
		}
	}
}
