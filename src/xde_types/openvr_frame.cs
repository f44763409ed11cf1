/*
 * Groups a headset sensor, two hand sensors, two button vectors and a tracker list, and defines
 * equality and hashing over all six fields. Equals calls each field's Equals and compares trackers
 * element by element. The == operator instead applies each field type's own ==, including the list
 * type's == for trackers.
 */
using System;
using System.Linq;
using xde.unity.math;
using UnityEngine;

namespace xde_types {
	public class openvr_frame{
		public openvr_sensor hmd;
		public openvr_sensor right_hand;
		public openvr_sensor left_hand;
		public vector_int right_hand_buttons;
		public vector_int left_hand_buttons;
		public XSMList<openvr_sensor> trackers;

		/// <summary>
		/// Every field of this instance is dereferenced, so each must be non-null. Both tracker
		/// lists must also be non-null, because SequenceEqual throws on a null sequence.
		/// </summary>
		public override bool Equals( object d ){
			return (d is openvr_frame)
				&& hmd.Equals(((openvr_frame)d).hmd)
				&& right_hand.Equals(((openvr_frame)d).right_hand)
				&& left_hand.Equals(((openvr_frame)d).left_hand)
				&& right_hand_buttons.Equals(((openvr_frame)d).right_hand_buttons)
				&& left_hand_buttons.Equals(((openvr_frame)d).left_hand_buttons)
				&& trackers.SequenceEqual(((openvr_frame)d).trackers);
		}

		public override int GetHashCode( ){
			return 0
				^ hmd.GetHashCode()
				^ right_hand.GetHashCode()
				^ left_hand.GetHashCode()
				^ right_hand_buttons.GetHashCode()
				^ left_hand_buttons.GetHashCode()
				^ trackers.GetHashCode();
		}

		public static bool operator == (openvr_frame l, openvr_frame r) {
			// Casting to object tests references, so these null checks do not recurse into this
			// operator.
			if( (object)l == null ){ return (object)r == null; }
			if( (object)r == null ){ return false; }
			return true
				&& l.hmd == r.hmd
				&& l.right_hand == r.right_hand
				&& l.left_hand == r.left_hand
				&& l.right_hand_buttons == r.right_hand_buttons
				&& l.left_hand_buttons == r.left_hand_buttons
				&& l.trackers == r.trackers;
		}

		public static bool operator != (openvr_frame l, openvr_frame r) { return !(l==r); }

	}
}
