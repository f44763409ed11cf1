/*
 * Serializes the hand_parameters_generator enum by casting it to int and passing size, serialize
 * and deserialize to xde_int, while the stream path uses Registry's enum helpers.
 */
using System.IO;

using xde;
using xde.unity.math;

using almedor.serialization.msgpack;

namespace xde_types.hand {
	public class xde_hand_parameters_generator : ISerializer<hand_parameters_generator> 
	{
		public static int size(ref hand_parameters_generator value) {
			int intValue=(int)value;
			return xde_int.size(ref intValue);
		}
		public static bool fixedSize { get { return xde_int.fixedSize ; } }
		public static int serialize(byte[] dest, hand_parameters_generator value, int offset) {
			return xde_int.serialize(dest, (int)value, offset);
		}
		public static int deserialize(byte[] src, ref hand_parameters_generator value, int offset) {
			int intValue=0;
			// Despite its name, finalOffset holds the byte count that xde_int reports, and it is
			// returned unchanged.
			int finalOffset=xde_int.deserialize(src, ref intValue, offset);
			value=(hand_parameters_generator)(intValue);
			return finalOffset;
		}
		public void Write(Stream dest, hand_parameters_generator value) {
			Registry.WriteEnum<hand_parameters_generator>(dest, value );
		}
		public void Read(Stream src, ref hand_parameters_generator value) {
			Registry.ReadEnum<hand_parameters_generator>(src, ref value );
		}
		public hand_parameters_generator DefaultValue() {
			return default_value();
		}

		/// <summary>
		/// The default is basic, while random_value always returns the fixed member xml rather than
		/// a random choice.
		/// </summary>
		public static hand_parameters_generator default_value() {
			return hand_parameters_generator.basic;
		}
		public static hand_parameters_generator random_value() {
			return hand_parameters_generator.xml;
		}
	 } // class

} //xde.types ns
