/*
 * Pairs a wrench with a pose and serializes the pair as a two-element array: the header first,
 * then the wrench, then the pose. size, serialize and deserialize work on a byte array at a given
 * offset, and each returns how many bytes it covers. serialize and deserialize add each call's
 * result to d, so the next member starts right after the previous one. Write and Read do the same
 * over a stream, handing each member to Registry by its type. Readers and writers must keep the
 * wrench-then-pose order.
 */
using System;
using almedor.serialization.msgpack;
using System.IO;

namespace xde_types
{
	/// <summary>
	/// Container for a realm::wrenchd (force-torque value in 3D) and corresponding realm::Displacementd (6D rigid body pose)
	/// </summary>
	public class pair_Wrenchd_Displacementd
	{
		// first value of the pair
		public xde.unity.math.Wrench first;
		// second value of the pair
		public xde.unity.math.Displacementd second;
		/// <summary>
		/// Equals calls each member's Equals, whereas == below uses each member type's == operator,
		/// so the two agree only where those member operations agree.
		/// </summary>
		public override bool Equals (object d)
		{
			return d is pair_Wrenchd_Displacementd && first.Equals (((pair_Wrenchd_Displacementd)(d)).first)
			 && second.Equals (((pair_Wrenchd_Displacementd)(d)).second)
			;
		}
		public override int GetHashCode ()
		{
			return 0 ^ first.GetHashCode () ^ second.GetHashCode ()
			;
		}
		public static bool operator == (pair_Wrenchd_Displacementd l, pair_Wrenchd_Displacementd r)
		{
			if ((object)l == null) return (object)r == null;
			if ((object)r == null) return false;
			return true && l.first == r.first && l.second == r.second
			;
		}
		public static bool operator != (pair_Wrenchd_Displacementd l, pair_Wrenchd_Displacementd r)
		{
			return !(l == r);
		}
	}
	
	/// <summary>
	/// Container for a realm::wrenchd (force-torque value in 3D) and corresponding realm::Displacementd (6D rigid body pose)
	/// </summary>
	public class xde_pair_Wrenchd_Displacementd : ISerializer<pair_Wrenchd_Displacementd>
	{
		/// <summary>
		/// Adds the two-element header size to the sizes of the wrench and the pose, matching the
		/// three writes serialize makes in the same order.
		/// </summary>
		public static int size(ref pair_Wrenchd_Displacementd _value)
		{
			int size=0;
			// class/struct pair_Wrenchd_Displacementd
			size+=xsm_headers.headerSize3(2);
			size+=xde_wrenchd.size(ref _value.first);
			size+=xde_displacementd.size(ref _value.second);
			return size;
		}
		public static int serialize(byte[] dest,pair_Wrenchd_Displacementd value, int offset )
		{
			int d=0;
			// Serializing class/struct pair_Wrenchd_Displacementd
			d+=xsm_headers.serializeArrayHeader(dest, 2, offset+d);
			d+=xde_wrenchd.serialize(dest, value.first, offset+d);
			d+=xde_displacementd.serialize(dest, value.second, offset+d);
			return d;
		}
		/// <summary>
		/// Fills the existing object in place, so the caller must pass a non-null _value. d
		/// accumulates the header, wrench and pose lengths into the total consumed.
		/// </summary>
		public static int deserialize(byte[] src, ref pair_Wrenchd_Displacementd _value, int offset)
		{
			int d=0;
			int array_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref array_size);
			// Deserializing class/struct pair_Wrenchd_Displacementd
			d+=xde_wrenchd.deserialize(src, ref _value.first, offset+d);
			d+=xde_displacementd.deserialize(src, ref _value.second, offset+d);
			return d;
		}
		public void Write(Stream dest, pair_Wrenchd_Displacementd value)
		{
			// Serializing class/struct pair_Wrenchd_Displacementd
			xsm_headers.WriteArrayHeader(2,dest);
			Registry.Write<xde.unity.math.Wrench>(dest, value.first);
			Registry.Write<xde.unity.math.Displacementd>(dest, value.second);
		}
		public void Read(Stream src, ref pair_Wrenchd_Displacementd value)
		{
			// Deserializing class/struct pair_Wrenchd_Displacementd
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<xde.unity.math.Wrench>(src, ref value.first);
			Registry.Read<xde.unity.math.Displacementd>(src, ref value.second);
		}
		/// <summary>
		/// Reports fixed size only if both the wrench and the pose serializers do. Otherwise vector
		/// serializers size each element separately.
		/// </summary>
		public static bool fixedSize { get {
			if(!xde_wrenchd.fixedSize) return false;
			if(!xde_displacementd.fixedSize) return false;
			return true; } }
		public pair_Wrenchd_Displacementd DefaultValue()
		{
			return default_value();
		}
		public static pair_Wrenchd_Displacementd default_value()
		{
			return new pair_Wrenchd_Displacementd()
			{
			first=xde_wrenchd.default_value(),
			second=xde_displacementd.default_value(),
			};
		}
		public static pair_Wrenchd_Displacementd random_value()
		{
			return new pair_Wrenchd_Displacementd()
			{
			first=xde_wrenchd.random_value(),
			second=xde_displacementd.random_value(),
			};
		}
	}
}
