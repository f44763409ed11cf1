using System;
using System.Linq;
using xde.unity.math;
using UnityEngine;

namespace xde_types {
	public class telvinix_frame{
		public XSMList<telvinix_sensor> sensors;

		/// <summary>
		/// Compares sensors element by element using telvinix_sensor.Equals. The == operator compares
		/// the list fields with the list type's ==.
		/// </summary>
		public override bool Equals( object d ){
			return (d is telvinix_frame)
				&& sensors.SequenceEqual(((telvinix_frame)d).sensors);
		}

		public override int GetHashCode( ){
			return 0
				^ sensors.GetHashCode();
		}

		public static bool operator == (telvinix_frame l, telvinix_frame r) {
			if( (object)l == null ){ return (object)r == null; }
			if( (object)r == null ){ return false; }
			return true
				&& l.sensors == r.sensors;
		}

		public static bool operator != (telvinix_frame l, telvinix_frame r) { return !(l==r); }

	}
}
