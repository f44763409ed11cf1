/*
 * Serializers for three enums: leap_bones, leap_hands and openvr_role. In byte arrays each value
 * is cast to int and encoded with xde_int, so size and fixedSize follow the int encoding. Streams
 * use the Registry's WriteEnum and ReadEnum. Each class gives a default and a different fixed
 * sample value.
 */
#pragma warning disable 108

using System.IO;
using System.Collections.Generic;
using ArrayList = System.Collections.Generic.List<object>;
using xde.unity.math;
using almedor.serialization.msgpack;

using almedor;

namespace xde_types
{
		public class xde_leap_bones : ISerializer<leap_bones> {
		/// <summary>
		/// Sizes the int the value will be written as, matching what serialize produces.
		/// </summary>
		public static int size(ref leap_bones value) { int v = (int)value; return xde_int.size(ref v); }
		public static bool fixedSize => xde_int.fixedSize;
		public static int serialize(byte[] dest, leap_bones value, int offset) {
			return xde_int.serialize(dest, (int)value, offset);
		}
		/// <summary>
		/// Decodes an int and casts it to the enum; C# accepts any int in that cast, whether or not
		/// it names a member.
		/// </summary>
		public static int deserialize(byte[] src, ref leap_bones value, int offset) {
			int encode = 0;
			int result = xde_int.deserialize(src, ref encode, offset);
			value = (leap_bones)encode;
			return result;
		}
		/// <summary>
		/// DefaultValue repeats this literal rather than calling it, so the two must be changed
		/// together.
		/// </summary>
		public static leap_bones default_value() { return leap_bones.leap_wrist; }
		public static leap_bones random_value() {
			// A fixed member different from the default, so a round trip of it shows the value
			// really changes.
			leap_bones v = leap_bones.leap_palm;
			return v;
		}
		public void Write(Stream dest, leap_bones value) { almedor.serialization.msgpack.Registry.WriteEnum(dest, value); }
		public void Read(Stream src, ref leap_bones value) { almedor.serialization.msgpack.Registry.ReadEnum(src, ref value); }
		public leap_bones DefaultValue() { return leap_bones.leap_wrist; } 
	}
		public class xde_leap_hands : ISerializer<leap_hands> {
		public static int size(ref leap_hands value) { int v = (int)value; return xde_int.size(ref v); }
		public static bool fixedSize => xde_int.fixedSize;
		public static int serialize(byte[] dest, leap_hands value, int offset) {
			return xde_int.serialize(dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref leap_hands value, int offset) {
			int encode = 0;
			int result = xde_int.deserialize(src, ref encode, offset);
			value = (leap_hands)encode;
			return result;
		}
		/// <summary>
		/// leap_righthand is the default; DefaultValue below returns the same value and must match
		/// it.
		/// </summary>
		public static leap_hands default_value() { return leap_hands.leap_righthand; }
		public static leap_hands random_value() {
			leap_hands v = leap_hands.leap_lefthand;
			return v;
		}
		public void Write(Stream dest, leap_hands value) { almedor.serialization.msgpack.Registry.WriteEnum(dest, value); }
		public void Read(Stream src, ref leap_hands value) { almedor.serialization.msgpack.Registry.ReadEnum(src, ref value); }
		public leap_hands DefaultValue() { return leap_hands.leap_righthand; } 
	}
		public class xde_openvr_role : ISerializer<openvr_role> {
		public static int size(ref openvr_role value) { int v = (int)value; return xde_int.size(ref v); }
		public static bool fixedSize => xde_int.fixedSize;
		public static int serialize(byte[] dest, openvr_role value, int offset) {
			return xde_int.serialize(dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref openvr_role value, int offset) {
			int encode = 0;
			int result = xde_int.deserialize(src, ref encode, offset);
			value = (openvr_role)encode;
			return result;
		}
		/// <summary>
		/// right_foot is the default; random_value returns left_foot, and DefaultValue repeats
		/// right_foot.
		/// </summary>
		public static openvr_role default_value() { return openvr_role.right_foot; }
		public static openvr_role random_value() {
			openvr_role v = openvr_role.left_foot;
			return v;
		}
		public void Write(Stream dest, openvr_role value) { almedor.serialization.msgpack.Registry.WriteEnum(dest, value); }
		public void Read(Stream src, ref openvr_role value) { almedor.serialization.msgpack.Registry.ReadEnum(src, ref value); }
		public openvr_role DefaultValue() { return openvr_role.right_foot; } 
	}
}
