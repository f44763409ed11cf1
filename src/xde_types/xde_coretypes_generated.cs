/*
 * Four serializer adapters for Displacement, Displacementd, Twist and Wrench, all with the same
 * layout. The static byte-array members (fixedSize, size, serialize, deserialize) forward straight
 * to the matching xmp_ serializer. The instance Write and Read go through the msgpack Registry.
 * Each class also supplies a default and a fixed sample value.
 */
#pragma warning disable 108

using System.IO;
using System.Collections.Generic;
using ArrayList = System.Collections.Generic.List<object>;
using xde.unity.math;
using almedor.serialization.msgpack;

namespace xde_types
{
	/// <summary>
	/// Used by NormalizedDisplacement for its level-0 form, so changing its byte layout changes
	/// that format too.
	/// </summary>
	public class xde_displacementf : ISerializer<Displacement> {
		public static bool fixedSize => xmp_displacementf.fixedSize;
		public static int size(ref Displacement value)  => xmp_displacementf.size(ref value);
		public static int serialize(byte[] dest, Displacement value, int offset) => xmp_displacementf.serialize(dest, value, offset);
		public static int deserialize(byte[] src, ref Displacement value, int offset) => xmp_displacementf.deserialize(src, ref value, offset);
		public void Write(Stream dest, Displacement value) { almedor.serialization.msgpack.Registry.Write(dest, value); }
		public void Read(Stream src, ref Displacement value) { almedor.serialization.msgpack.Registry.Read(src, ref value); }
		public Displacement DefaultValue() { return default_value(); }
		/// <summary>
		/// The identity displacement is the starting value, also used by NormalizedDisplacement's
		/// default.
		/// </summary>
		public static Displacement default_value() { return Displacement.identity; }
		/// <summary>
		/// The name suggests randomness, but the result is the same constant every call, which
		/// keeps outputs repeatable.
		/// </summary>
		public static Displacement random_value() {
			Displacement v = new Displacement(1.1f, 2.2f, 3.3f, -4.44f, 5.55f, -6.66f, 7.77f);
			return v;
		}
	}
	public class xde_displacementd : ISerializer<Displacementd> {
		public static bool fixedSize => xmp_displacementd.fixedSize;
		public static int size(ref Displacementd v)  => xmp_displacementd.size(ref v);
		public static int serialize(byte[] dest, Displacementd value, int offset) => xmp_displacementd.serialize(dest, value, offset);
		public static int deserialize(byte[] src, ref Displacementd value, int offset) => xmp_displacementd.deserialize(src, ref value, offset);
		public void Write(Stream dest, Displacementd value) { almedor.serialization.msgpack.Registry.Write(dest, value); }
		public void Read(Stream src, ref Displacementd value) { almedor.serialization.msgpack.Registry.Read(src, ref value); }
		public Displacementd DefaultValue() { return default_value(); }
		public static Displacementd default_value() { return Displacementd.identity; }
		public static Displacementd random_value() {
			// A fixed double-precision sample; its components differ from the float version's
			// values.
			Displacementd v = new Displacementd(9.8, 8.7, 7.6, -6.5, 5.4, -4.3, 3.2);
			return v;
		}
	}
	public class xde_twistd : ISerializer<Twist> {
		public static bool fixedSize => xmp_twist.fixedSize;
		public static int size(ref Twist value)  => xmp_twist.size(ref value);
		public static int serialize(byte[] dest, Twist value, int offset) => xmp_twist.serialize(dest, value, offset);
		public static int deserialize(byte[] src, ref Twist value, int offset) => xmp_twist.deserialize(src, ref value, offset);
		public void Write(Stream dest, Twist value) { almedor.serialization.msgpack.Registry.Write(dest, value); }
		public void Read(Stream src, ref Twist value) { almedor.serialization.msgpack.Registry.Read(src, ref value); }
		public Twist DefaultValue() { return default_value(); }
		/// <summary>
		/// A zero twist, with all six components set to 0.
		/// </summary>
		public static Twist default_value() { return new Twist(0,0,0,0,0,0); }
		public static Twist random_value() {
			Twist v = new Twist(1.1f, 2.2f, 3.3f, -4.44f, 5.55f, -6.66f);
			return v;
		}
	}
	public class xde_wrenchd : ISerializer<Wrench> {
		public static bool fixedSize => xmp_wrench.fixedSize;
		public static int size(ref Wrench value)  => xmp_wrench.size(ref value);
		public static int serialize(byte[] dest, Wrench value, int offset) => xmp_wrench.serialize(dest, value, offset);
		public static int deserialize(byte[] src, ref Wrench value, int offset) => xmp_wrench.deserialize(src, ref value, offset);
		public void Write(Stream dest, Wrench value) { almedor.serialization.msgpack.Registry.Write(dest, value); }
		public void Read(Stream src, ref Wrench value) { almedor.serialization.msgpack.Registry.Read(src, ref value); }
		public Wrench DefaultValue() { return default_value(); }
		/// <summary>
		/// A zero wrench, with all six components set to 0, the same form as the Twist default.
		/// </summary>
		public static Wrench default_value() { return new Wrench(0,0,0,0,0,0); }
		public static Wrench random_value() {
			Wrench v = new Wrench(1.1f, 2.2f, 3.3f, -4.44f, 5.55f, -6.66f);
			return v;
		}
	}
}
