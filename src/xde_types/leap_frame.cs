/*
 * Pairs a frame id with a list of hand records and defines equality. Equals compares hands element
 * by element, while == applies the list type's own == to the two list fields.
 */
using System;
using System.Linq;
using xde.unity.math;
using UnityEngine;

namespace xde_types {
	public class leap_frame{
		public int frame_id;
		public XSMList<leap_hand_data> hands;

		public override bool Equals( object d ){
			return (d is leap_frame)
				&& frame_id.Equals(((leap_frame)d).frame_id)
				&& hands.SequenceEqual(((leap_frame)d).hands);
		}

		public override int GetHashCode( ){
			return 0
				^ frame_id.GetHashCode()
				^ hands.GetHashCode();
		}

		public static bool operator == (leap_frame l, leap_frame r) {
			// Casting to object compares references, so these null checks do not call this
			// operator again.
			if( (object)l == null ){ return (object)r == null; }
			if( (object)r == null ){ return false; }
			return true
				&& l.frame_id == r.frame_id
				&& l.hands == r.hands;
		}

		public static bool operator != (leap_frame l, leap_frame r) { return !(l==r); }

	}
}
