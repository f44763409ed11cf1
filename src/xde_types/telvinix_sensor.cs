/*
 * Holds one reading of two integers, a Unity Quaternion and two Vector3 values, with equality and
 * hashing over all five fields. Equals compares the Unity fields exactly. The == operator uses
 * Unity's operators, which accept small differences, so two readings can be == while Equals
 * returns false.
 */
using System;
using xde.unity.math;
using UnityEngine;

namespace xde_types {
	public class telvinix_sensor{
		public int location_id;
		public int time_of_arrival;
		public Quaternion orientation;
		public Vector3 acceleration;
		public Vector3 gyroscope_data;

		public override bool Equals( object d ){
			return (d is telvinix_sensor)
				&& location_id.Equals(((telvinix_sensor)d).location_id)
				&& time_of_arrival.Equals(((telvinix_sensor)d).time_of_arrival)
				&& orientation.Equals(((telvinix_sensor)d).orientation)
				&& acceleration.Equals(((telvinix_sensor)d).acceleration)
				&& gyroscope_data.Equals(((telvinix_sensor)d).gyroscope_data);
		}

		public override int GetHashCode( ){
			return 0
				^ location_id.GetHashCode()
				^ time_of_arrival.GetHashCode()
				^ orientation.GetHashCode()
				^ acceleration.GetHashCode()
				^ gyroscope_data.GetHashCode();
		}

		public static bool operator == (telvinix_sensor l, telvinix_sensor r) {
			// Casting to object compares references, so the null checks do not recurse into this
			// operator.
			if( (object)l == null ){ return (object)r == null; }
			if( (object)r == null ){ return false; }
			return true
				&& l.location_id == r.location_id
				&& l.time_of_arrival == r.time_of_arrival
				&& l.orientation == r.orientation
				&& l.acceleration == r.acceleration
				&& l.gyroscope_data == r.gyroscope_data;
		}

		public static bool operator != (telvinix_sensor l, telvinix_sensor r) { return !(l==r); }

	}
}
