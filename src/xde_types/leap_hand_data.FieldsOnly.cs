/*
 * Holds the fields of one hand record, with no behavior: ids, flag, confidence, three positions,
 * two widths and a finger list.
 */
using xde.unity.math;
using UnityEngine;

namespace xde_types {
	public class leap_hand_data{
		public int hand_id;
		public bool is_left;
		public float confidence;
		public Displacement palm_position;
		public Displacement wrist_position;
		public Displacement elbow_position;
		public float palm_width;
		public float arm_width;
		public XSMList<leap_finger_data> fingers;

	}
}
