/*
 * Defines the posture_parameters enumeration and its serializer, which encodes each value as the
 * int behind it by delegating to xde_int.
 */
namespace xde_types.ergo
{
	public enum posture_parameters
	{
		/// <summary>
		/// Values run from 0 to 45 without gaps; max_parameters, 46, equals the number of entries
		/// before it.
		/// </summary>
		trunk_flexion=0
,		trunk_inclination=1
,		trunk_rotation=2
,		head_flexion=3
,		head_inclination=4
,		head_rotation=5
,		right_shoulder_elevation=6
,		right_upperarm_flexion=7
,		right_upperarm_abduction=8
,		right_upperarm_rotation=9
,		right_lowerarm_flexion=10
,		right_hand_flexion=11
,		right_hand_deviation=12
,		right_hand_pronation=13
,		right_hand_height=14
,		right_upperleg_flexion=15
,		right_upperleg_abduction=16
,		right_upperleg_rotation=17
,		right_lowerleg_flexion=18
,		right_foot_flexion=19
,		right_foot_abduction=20
,		right_foot_inversion=21
,		right_foot_height=22
,		left_shoulder_elevation=23
,		left_upperarm_flexion=24
,		left_upperarm_abduction=25
,		left_upperarm_rotation=26
,		left_lowerarm_flexion=27
,		left_hand_flexion=28
,		left_hand_deviation=29
,		left_hand_pronation=30
,		left_hand_height=31
,		left_upperleg_flexion=32
,		left_upperleg_abduction=33
,		left_upperleg_rotation=34
,		left_lowerleg_flexion=35
,		left_foot_flexion=36
,		left_foot_abduction=37
,		left_foot_inversion=38
,		left_foot_height=39
,		footstep_length=40
,		footstep_width=41
,		footstep_height=42
,		heart_height=43
,		neck_height=44
,		eyes_height=45
,max_parameters=46}
	
	public class xde_posture_parameters:
			almedor.serialization.msgpack.ISerializer<posture_parameters>
	{
		public static int size(ref posture_parameters value)
		{
			// Sized as its int encoding; for example, head_rotation is sized as the int 5.
			int val = (int)value;
			return xde_types.xde_int.size(ref val);
		}
		public static bool fixedSize
		{
			get {return xde_int.fixedSize;}
		}

		public static int serialize(byte[] dest, posture_parameters value, int offset)
		{
			return xde_int.serialize(dest, (int)value, offset);
		}

		/// <summary>
		/// Any decoded int is cast as is, so a value outside 0..46 becomes an unnamed enum value
		/// rather than an error; returns bytes read.
		/// </summary>
		public static int deserialize(byte[] src, ref posture_parameters value, int offset)
		{
			int mid = 0;
			int os = xde_int.deserialize(src, ref mid, offset);
			value = (posture_parameters)mid;
			return os;
		}

		/// <summary>
		/// The stream form goes through the Registry's generic enum writer rather than xde_int.
		/// </summary>
		public void Write(System.IO.Stream dest, posture_parameters value)
		{
			almedor.serialization.msgpack.Registry.WriteEnum<posture_parameters>(dest, value); 
		}

		public void Read(System.IO.Stream src, ref posture_parameters value)
		{
			almedor.serialization.msgpack.Registry.ReadEnum<posture_parameters>(src, ref value);
		}
		public posture_parameters DefaultValue()
		{
			return default_value();
		}
		public static posture_parameters default_value()
		{
			// trunk_flexion, value 0, is the default.
			return posture_parameters.trunk_flexion;
		}

		public static posture_parameters random_value()
		{
			// Returns the fixed value trunk_inclination on every call.
			return posture_parameters.trunk_inclination;
		}
	}
}
