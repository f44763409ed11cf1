/*
 * Saves and restores an articular trajectory player as a version, the controller reference, the
 * startup, loop and smoothing flags, and then the keypoint list. Each keypoint is its timing
 * followed by a length-prefixed positions array and a length-prefixed velocities array. Serialize
 * writes layout 1. Deserialize also accepts layout 0, which lacks the smoothing flag, and
 * dispatches on the stored version. Loop and smoothing are read from properties and restored
 * through method calls rather than field writes, and Size must walk the same fields in the same
 * order as Serialize.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
	/// <summary>
	/// Class XdeTrajectoryPlayerSerializer
	/// </summary>
	public class XdeTrajectoryPlayerSerializer : ComponentSerializer<XdeRobotArticularTrajectoryPlayer>
	{
        /// <summary>
        /// Serializer version.
        /// </summary>
        private static int version = 1;

		/// <summary>
		/// Mirrors Serialize field by field. A null velocities array counts as length 0, so it
		/// still costs one int.
		/// </summary>
		public override int Size (XdeRobotArticularTrajectoryPlayer comp)
		{
			// version
			int size = xde_int.size (ref version);

			size += ComponentIdSerializer.Size (comp.controller);
			size += xde_bool.size (ref comp.enableAtStartup);

            // LoopEnabled and SmoothingEnabled are properties, so their values are copied into
            // locals that can be passed by ref.
            bool loopEnabled = comp.LoopEnabled;
            size += xde_bool.size(ref loopEnabled);

            bool smoothingEnabled = comp.SmoothingEnabled;
            size += xde_bool.size(ref smoothingEnabled);

            int len = comp.keypoints.Count;
			size += xde_int.size (ref len);
			// With two keypoints of 6 positions each and no velocities, this loop adds, per
			// keypoint, a double, an int, six doubles and an int, after the one int for the count.
			for (int i = 0; i < comp.keypoints.Count; i++) {
				XdeRobotArticularTrajectoryPlayer.RobotKeypoint kp = comp.keypoints [i];
				size += xde_double.size (ref kp.timing);

				int positionLen = kp.positions.Length;
				size += xde_int.size (ref positionLen);	// serialize array length
				for (int j = 0; j < positionLen; j++) {
					size += xde_double.size (ref kp.positions [j]);
				}

				// serialize velocities
				positionLen = kp.velocities == null? 0: kp.velocities.Length;
				size += xde_int.size (ref positionLen);	// serialize array length
				for (int j = 0; j < positionLen; j++) {
					size += xde_double.size (ref kp.velocities [j]);
				}
			}

			return size;
		}

		public override int Serialize (byte[] dest, XdeRobotArticularTrajectoryPlayer comp, int offset)
		{
			int writeStartOffset = offset;

			// serialize version
			offset += xde_int.serialize (dest, version, offset);

			// serialize controller componentId
			offset += ComponentIdSerializer.Serialize (dest, comp.controller, offset);

			// serialize enableAtStartup
			offset += xde_bool.serialize (dest, comp.enableAtStartup, offset);

            // serialize loop enabled
            bool loopEnabled = comp.LoopEnabled;
            offset += xde_bool.serialize(dest, loopEnabled, offset);

            // serialize smoothing enabled
            bool smoothingEnabled = comp.SmoothingEnabled;
            offset += xde_bool.serialize(dest, smoothingEnabled, offset);

            int len = comp.keypoints.Count;
			offset += xde_int.serialize (dest, len, offset);	// serialize array length
			for (int i = 0; i < comp.keypoints.Count; i++) {
				XdeRobotArticularTrajectoryPlayer.RobotKeypoint kp = comp.keypoints [i];
				offset += xde_double.serialize (dest, kp.timing, offset);

				// serialize positions
				int positionLen = kp.positions.Length;
				offset += xde_int.serialize (dest, positionLen, offset);	// serialize array length
				for (int j = 0; j < positionLen; j++) {
					offset += xde_double.serialize (dest, kp.positions [j], offset);
				}

				// serialize velocities
				positionLen = kp.velocities == null? 0: kp.velocities.Length;
				offset += xde_int.serialize (dest, positionLen, offset);	// serialize array length
				for (int j = 0; j < positionLen; j++) {
					offset += xde_double.serialize (dest, kp.velocities [j], offset);
				}
			}

			return offset - writeStartOffset;
		}

		public override int Deserialize (byte[] src, XdeRobotArticularTrajectoryPlayer comp, int offset)
		{
			int readStartOffset = offset;

			// deserialize version
			int persistedVersion = -1;
			offset += xde_int.deserialize (src, ref persistedVersion, offset);

			// Layout 1 adds a smoothing flag after the loop flag, which layout 0 lacks. Any other
			// value logs an error, leaves comp untouched and returns only the byte count of the
			// version field.
			if (persistedVersion == 0) {
				offset += DeserializeV0(src, comp, offset);
			}
            else if (persistedVersion == 1) {
                offset += DeserializeV1(src, comp, offset);
            }
			else {
				Debug.LogError ("Cannot deserialize " + comp.GetType () + " : version " + persistedVersion + " not supported");
			}

			return offset - readStartOffset;
		}

		private static int DeserializeV0(byte[] src, XdeRobotArticularTrajectoryPlayer comp, int offset)
		{
			int readStartOffset = offset;

			offset += ComponentIdSerializer.Deserialize (src, ref comp.controller, offset, null);
			offset += xde_bool.deserialize (src, ref comp.enableAtStartup, offset);

            bool loopEnabled = false;
            offset += xde_bool.deserialize(src, ref loopEnabled, offset);
            comp.EnableLoop(loopEnabled);

            // Layout 0 stores no smoothing flag, so smoothing is switched off here rather than
            // left as it was.
            comp.EnableSmoothingAsync(false);

            // The keypoint list is replaced, not appended to, so any keypoints already on the
            // component are dropped.
            comp.keypoints = new List<XdeRobotArticularTrajectoryPlayer.RobotKeypoint> ();
			int len = 0;
			offset += xde_int.deserialize (src, ref len, offset);	// deserialize array length
			for (int i = 0; i < len; i++) {
				XdeRobotArticularTrajectoryPlayer.RobotKeypoint kp = new XdeRobotArticularTrajectoryPlayer.RobotKeypoint ();
				offset += xde_double.deserialize (src, ref kp.timing, offset);

				// deserialize positions
				List<double> posList = new List<double> ();
				double posVal = 0.0;
				int posLen = 0;
				offset += xde_int.deserialize (src, ref posLen, offset);	// deserialize array length
				for (int j = 0; j < posLen; j++) {
					offset += xde_double.deserialize (src, ref posVal, offset);
					posList.Add (posVal);
				}
				kp.positions = posList.ToArray ();
				// ToArray copies the list, so clearing posList here does not affect kp.positions.
				// The same list can then collect the velocities.
				posList.Clear ();

				// deserialize velocities
				offset += xde_int.deserialize (src, ref posLen, offset);	// deserialize array length
				for (int j = 0; j < posLen; j++) {
					offset += xde_double.deserialize (src, ref posVal, offset);
					posList.Add (posVal);
				}
				kp.velocities = posList.ToArray ();

				comp.keypoints.Add (kp);
			}

			return offset - readStartOffset;
		}

        /// <summary>
        /// Works the same as DeserializeV0, except that a smoothing flag follows the loop flag and
        /// is applied through EnableSmoothing instead of forcing smoothing off.
        /// </summary>
        private static int DeserializeV1(byte[] src, XdeRobotArticularTrajectoryPlayer comp, int offset)
        {
            int readStartOffset = offset;

            offset += ComponentIdSerializer.Deserialize(src, ref comp.controller, offset, null);
            offset += xde_bool.deserialize(src, ref comp.enableAtStartup, offset);

            bool loopEnabled = false;
            offset += xde_bool.deserialize(src, ref loopEnabled, offset);
            comp.EnableLoop(loopEnabled);

            bool smoothingEnabled = false;
            offset += xde_bool.deserialize(src, ref smoothingEnabled, offset);
            comp.EnableSmoothing(smoothingEnabled);

            // As in layout 0, the keypoint list is rebuilt from scratch, and each keypoint's
            // arrays are sized from their stored counts.
            comp.keypoints = new List<XdeRobotArticularTrajectoryPlayer.RobotKeypoint>();
            int len = 0;
            offset += xde_int.deserialize(src, ref len, offset);    // deserialize array length
            for (int i = 0; i < len; i++)
            {
                XdeRobotArticularTrajectoryPlayer.RobotKeypoint kp = new XdeRobotArticularTrajectoryPlayer.RobotKeypoint();
                offset += xde_double.deserialize(src, ref kp.timing, offset);

                // deserialize positions
                List<double> posList = new List<double>();
                double posVal = 0.0;
                int posLen = 0;
                offset += xde_int.deserialize(src, ref posLen, offset);    // deserialize array length
                for (int j = 0; j < posLen; j++)
                {
                    offset += xde_double.deserialize(src, ref posVal, offset);
                    posList.Add(posVal);
                }
                kp.positions = posList.ToArray();
                posList.Clear();

                // deserialize velocities
                offset += xde_int.deserialize(src, ref posLen, offset);    // deserialize array length
                for (int j = 0; j < posLen; j++)
                {
                    offset += xde_double.deserialize(src, ref posVal, offset);
                    posList.Add(posVal);
                }
                kp.velocities = posList.ToArray();

                comp.keypoints.Add(kp);
            }

            return offset - readStartOffset;
        }
    }
}
