/*
 * Writes and reads the live joint positions of an XdeRobotPositionMonitor as an int count followed
 * by that many doubles, with no version number. For example, a three-joint robot is stored as 3
 * followed by three doubles.
 */
using UnityEngine;
using RalmeTor.Robots.Monitoring;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
	/// <summary>
	/// Class XdeRobotPositionMonitorRecorder
	/// </summary>
	public class XdeRobotPositionMonitorRecorder : ComponentSerializer<XdeRobotPositionMonitor>
	{
		public override int Size (XdeRobotPositionMonitor comp)
		{
			int size = 0;
			// A null monitor sizes to zero, which matches Deserialize: it reads nothing when comp
			// is null.
			if (comp != null) {
				int length = comp.currentPosition.Length;
				size += xde_int.size (ref length);
				for (int i = 0; i < comp.currentPosition.Length; i++) {
					size += xde_double.size (ref comp.currentPosition [i]);
				}
			}
			return size;
		}

		public override int Serialize (byte[] dest, XdeRobotPositionMonitor comp, int offset)
		{
			int writeStartOffset = offset;

			offset += xde_int.serialize (dest, comp.currentPosition.Length, offset);
			for (int i = 0; i < comp.currentPosition.Length; i++) {
				offset += xde_double.serialize (dest, comp.currentPosition [i], offset);
			}

			return offset - writeStartOffset;
		}

		public override int Deserialize (byte[] src, XdeRobotPositionMonitor comp, int offset)
		{
			int readStartOffset = offset;

			if (comp != null) {
				int length = 0;
				offset += xde_int.deserialize (src, ref length, offset);
				// The array is reallocated only when it is missing or its length differs from the
				// stored count, so repeated reads for the same robot reuse it.
				if (comp.currentPosition == null || comp.currentPosition.Length != length) {
					comp.currentPosition = new double[length];
				}
				for (int i = 0; i < length; i++) {
					offset += xde_double.deserialize (src, ref comp.currentPosition [i], offset);
				}
			}

			return offset - readStartOffset;
		}
	}

}
