/*
 * Holds two serializers for XdeRobotVelocityMonitor. XdeRobotVelocityMonitorSerializer saves the
 * setup, a version and the robot reference. Its static Monitoring methods and the separate
 * XdeRobotVelocityMonitorRecorder both write the current velocity array as a count followed by
 * doubles, with no version. Loading the setup sizes currentVelocity to the robot's NumDofs, and
 * the velocity readers later fill it, reallocating only when the stored count differs.
 */
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
	/// <summary>
	/// Class XdeRobotVelocityMonitorSerializer
	/// </summary>
	public class XdeRobotVelocityMonitorSerializer : ComponentSerializer<XdeRobotVelocityMonitor>
	{
		/*****************************************************************************************
		 * 										SERIALIZER VERSIONING
		 * 
		 * BEWARE: if you need a new version, regenerate serialization method and modify
		 *         serialization/deserialization code accordingly to version number.
		 *         Don't forget to update version macro Xde_SCENESERIALIZER_VERSION in SceneSerializer.cs file (core library).
		 */
		/// <summary>
		///		Serializer version.
		/// </summary>
		private static int version = 0;

		/// <summary>
		/// Covers only the version and the robot id. The velocity array is sized separately by
		/// SizeMonitoring.
		/// </summary>
		public override int Size (XdeRobotVelocityMonitor comp)
		{
			// version
			return	xde_int.size (ref version) +
				ComponentIdSerializer.Size (comp.robot);
		}

		/// <summary>
		/// Returns 0 for a null monitor. Otherwise it returns one int plus one double per entry of
		/// currentVelocity, matching what SerializeMonitoring writes.
		/// </summary>
		public static int SizeMonitoring(XdeRobotVelocityMonitor comp)
		{
			int size = 0;
			if (comp != null) {
				int length = comp.currentVelocity.Length;
				size += xde_int.size (ref length);
				for (int i = 0; i < comp.currentVelocity.Length; i++) {
					size += xde_double.size (ref comp.currentVelocity [i]);
				}
			}
			return size;
		}

		public override int Serialize (byte[] dest, XdeRobotVelocityMonitor comp, int offset)
		{
			int writeStartOffset = offset;

			// serialize version
			offset += xde_int.serialize (dest, version, offset);

			// serialize robot componentId
			offset += ComponentIdSerializer.Serialize (dest, comp.robot, offset);

			return offset - writeStartOffset;
		}

		public static int SerializeMonitoring(byte[] dest, XdeRobotVelocityMonitor comp, int offset)
		{
			int writeStartOffset = offset;

			offset += xde_int.serialize (dest, comp.currentVelocity.Length, offset);
			for (int i = 0; i < comp.currentVelocity.Length; i++) {
				offset += xde_double.serialize (dest, comp.currentVelocity [i], offset);
			}

			return offset - writeStartOffset;
		}

		public override int Deserialize (byte[] src, XdeRobotVelocityMonitor comp, int offset)
		{
			int readStartOffset = offset;

			// deserialize version
			int persistedVersion = -1;
			offset += xde_int.deserialize (src, ref persistedVersion, offset);

			// Only layout 0 is known. Other versions log an error naming the runtime type of comp
			// and return just the byte count of the version field.
			if (persistedVersion == 0) {
				offset += DeserializeV0(src, comp, offset);
			}
			else {
				Debug.LogError ("Cannot deserialize " + comp.GetType () + " : version " + persistedVersion + " not supported");
			}

			return offset - readStartOffset;
		}

		private static int DeserializeV0(byte[] src, XdeRobotVelocityMonitor comp, int offset)
		{
			int readStartOffset = offset;

			offset += ComponentIdSerializer.Deserialize (src, ref comp.robot, offset, null);
			// Once the robot is restored, currentVelocity is recreated with one zero per degree of
			// freedom, or as an empty array when no robot was resolved. For example, a robot with
			// NumDofs of 6 gives six zeros.
			comp.currentVelocity = new double[comp.robot?.NumDofs ?? 0];

			return offset - readStartOffset;
		}

		/// <summary>
		/// Reads the record written by SerializeMonitoring into the existing array, reallocating
		/// only when the array's length differs from the stored count. A null comp reads nothing
		/// and returns 0.
		/// </summary>
		public static int DeserializeMonitoring(byte[] src, XdeRobotVelocityMonitor comp, int offset)
		{
			int readStartOffset = offset;

			if (comp != null) {
				int length = 0;
				offset += xde_int.deserialize (src, ref length, offset);
				if (comp.currentVelocity == null || comp.currentVelocity.Length != length) {
					comp.currentVelocity = new double[length];
				}
				for (int i = 0; i < length; i++) {
					offset += xde_double.deserialize (src, ref comp.currentVelocity [i], offset);
				}
			}

			return offset - readStartOffset;
		}
	}

	/// <summary>
	/// Class XdeRobotVelocityMonitorRecorder
	/// </summary>
	public class XdeRobotVelocityMonitorRecorder : ComponentSerializer<XdeRobotVelocityMonitor>
	{
		/// <summary>
		/// Uses the same count-then-doubles layout as SizeMonitoring, exposed through the
		/// ComponentSerializer interface. No version is stored with it.
		/// </summary>
		public override int Size (XdeRobotVelocityMonitor comp)
		{
			int size = 0;
			if (comp != null) {
				int length = comp.currentVelocity.Length;
				size += xde_int.size (ref length);
				for (int i = 0; i < comp.currentVelocity.Length; i++) {
					size += xde_double.size (ref comp.currentVelocity [i]);
				}
			}
			return size;
		}

		public override int Serialize (byte[] dest, XdeRobotVelocityMonitor comp, int offset)
		{
			int writeStartOffset = offset;

			offset += xde_int.serialize (dest, comp.currentVelocity.Length, offset);
			for (int i = 0; i < comp.currentVelocity.Length; i++) {
				offset += xde_double.serialize (dest, comp.currentVelocity [i], offset);
			}

			return offset - writeStartOffset;
		}

		public override int Deserialize (byte[] src, XdeRobotVelocityMonitor comp, int offset)
		{
			int readStartOffset = offset;

			if (comp != null) {
				int length = 0;
				offset += xde_int.deserialize (src, ref length, offset);
				// For example, a stored count of 7 against a 6-entry array replaces the array with
				// a new 7-entry one before the loop fills it.
				if (comp.currentVelocity == null || comp.currentVelocity.Length != length) {
					comp.currentVelocity = new double[length];
				}
				for (int i = 0; i < length; i++) {
					offset += xde_double.deserialize (src, ref comp.currentVelocity [i], offset);
				}
			}

			return offset - readStartOffset;
		}
	}
}
