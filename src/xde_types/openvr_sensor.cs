/*
 * Holds one device's connected and pose-valid flags, its Displacement position, Twist velocity, id
 * and role. It compares these field by field: Equals uses each field's Equals, and == uses each
 * field type's ==. The hash is the XOR of all six field hashes, and starting from 0 leaves that
 * XOR unchanged.
 */
using System;
using xde.unity.math;
using UnityEngine;

namespace xde_types {
	public class openvr_sensor{
		public bool is_connected;
		public bool pose_is_valid;
		public Displacement position;
		public Twist velocity;
		public int id;
		public int role;

		public override bool Equals( object d ){
			return (d is openvr_sensor)
				&& is_connected.Equals(((openvr_sensor)d).is_connected)
				&& pose_is_valid.Equals(((openvr_sensor)d).pose_is_valid)
				&& position.Equals(((openvr_sensor)d).position)
				&& velocity.Equals(((openvr_sensor)d).velocity)
				&& id.Equals(((openvr_sensor)d).id)
				&& role.Equals(((openvr_sensor)d).role);
		}

		public override int GetHashCode( ){
			return 0
				^ is_connected.GetHashCode()
				^ pose_is_valid.GetHashCode()
				^ position.GetHashCode()
				^ velocity.GetHashCode()
				^ id.GetHashCode()
				^ role.GetHashCode();
		}

		public static bool operator == (openvr_sensor l, openvr_sensor r) {
			// Casting to object tests references, so these null checks do not call this operator
			// again.
			if( (object)l == null ){ return (object)r == null; }
			if( (object)r == null ){ return false; }
			return true
				&& l.is_connected == r.is_connected
				&& l.pose_is_valid == r.pose_is_valid
				&& l.position == r.position
				&& l.velocity == r.velocity
				&& l.id == r.id
				&& l.role == r.role;
		}

		public static bool operator != (openvr_sensor l, openvr_sensor r) { return !(l==r); }

	}
}
