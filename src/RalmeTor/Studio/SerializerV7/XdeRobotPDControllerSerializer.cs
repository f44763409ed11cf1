/*
 * Stores a robot PD controller as a version int, a reference to its robot, then five
 * length-prefixed arrays: enable-on-start flags, desired positions, desired velocities,
 * proportional gains and derived gains. The robot is written as the instance ID of its game
 * object, or -1 when none is set. On read, that old ID is mapped to a new game object through
 * SceneSerializer.oldUidToNewGO. Size walks the same sequence as Serialize, so both agree on byte
 * counts, and Deserialize dispatches on the version to DeserializeV0.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using xde_types;
namespace RalmeTor.Studio.SerializerV7
{
	public class XdeRobotPDControllerSerializer : SerializerV8.ComponentSerializer<XdeRobotPDController>
	{
		static int version = 0;
		public override int Size(XdeRobotPDController controller)
		{
			int size = 0;
			size += xde_int.size(ref version);
			// The same ID expression as in Serialize is computed here so the measured field
			// matches what is written. It goes into a local because xde_int.size takes its
			// argument by ref, and a conditional expression cannot be passed that way.
			int robotUid = controller.robot!=null?controller.robot.gameObject.GetInstanceID():-1;
			size += xde_int.size(ref robotUid);
			// Each array costs one count int plus one element per entry. For example, a 6-joint
			// controller adds five counts, 6 bools and 24 doubles after the robot ID.
			int count = controller.enableOnStart.Length;
			size += xde_int.size(ref count);
			for(int n = 0; n<count; ++n) {
				size += xde_bool.size(ref controller.enableOnStart[n]);
			}
			count = controller.desiredPosition.Length;
			size += xde_int.size(ref count);
			for(int n = 0; n<count; ++n) {
				size += xde_double.size(ref controller.desiredPosition[n]);
			}
			count = controller.desiredVelocity.Length;
			size += xde_int.size(ref count);
			for(int n = 0; n<count; ++n) {
				size += xde_double.size(ref controller.desiredVelocity[n]);
			}
			count = controller.proportionalGain.Length;
			size += xde_int.size(ref count);
			for(int n = 0; n<count; ++n) {
				size += xde_double.size(ref controller.proportionalGain[n]);
			}
			count = controller.derivedGain.Length;
			size += xde_int.size(ref count);
			for(int n = 0; n<count; ++n) {
				size += xde_double.size(ref controller.derivedGain[n]);
			}
			return size;
		}

		public override int Serialize(byte[] dest, XdeRobotPDController controller, int offset)
		{
			int ofs_orig = offset;
			offset += xde_int.serialize(dest, version, offset);
			// A null robot is written as -1 so the reader can skip the lookup for it.
			offset += xde_int.serialize(dest, controller.robot!=null?controller.robot.gameObject.GetInstanceID():-1, offset);
			int count = controller.enableOnStart.Length;
			offset += xde_int.serialize(dest, count, offset);
			for(int n = 0; n<count; ++n) {
				offset += xde_bool.serialize(dest, controller.enableOnStart[n], offset);
			}
			count = controller.desiredPosition.Length;
			offset += xde_int.serialize(dest, count, offset);
			for(int n = 0; n<count; ++n) {
				offset += xde_double.serialize(dest, controller.desiredPosition[n], offset);
			}
			count = controller.desiredVelocity.Length;
			offset += xde_int.serialize(dest, count, offset);
			for(int n = 0; n<count; ++n) {
				offset += xde_double.serialize(dest, controller.desiredVelocity[n], offset);
			}
			count = controller.proportionalGain.Length;
			offset += xde_int.serialize(dest, count, offset);
			for(int n = 0; n<count; ++n) {
				offset += xde_double.serialize(dest, controller.proportionalGain[n], offset);
			}
			count = controller.derivedGain.Length;
			offset += xde_int.serialize(dest, count, offset);
			for(int n = 0; n<count; ++n) {
				offset += xde_double.serialize(dest, controller.derivedGain[n], offset);
			}
			return offset-ofs_orig;
		}
		/// <summary>
		/// Only version 0 is accepted. On any other version the error is logged and only the
		/// version field's bytes are reported as consumed.
		/// </summary>
		public override int Deserialize(byte[] src, XdeRobotPDController value, int offset)
		{
			int ofs_orig = offset;
			int ser_version = -1;
			offset += xde_int.deserialize(src, ref ser_version, offset);
			if (ser_version == 0) {
				offset += DeserializeV0(src, value, offset);
			} else {
				Debug.LogError("Cannot deserialize XdeRobotPDController : version " + ser_version + " not supported");
			}
			return offset-ofs_orig;
		}
		static int DeserializeV0(byte[] src, XdeRobotPDController cont, int offset)
		{
			int ofs_orig = offset;
			int robotUid = -1;
			offset += xde_int.deserialize(src, ref robotUid, offset);
			// The -1 check skips a null reference. An ID that is not a key in the map leaves
			// cont.robot as it was before the call.
			if (robotUid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(robotUid)) {
				cont.robot = SceneSerializer.oldUidToNewGO[robotUid].GetComponent<XdeRobot>();
			}
			int count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			// Each array is replaced by a new one of the stored length, so its previous contents
			// and length are discarded. A stored count of 0 gives an empty array.
			cont.enableOnStart = new bool[count];
			for(int n = 0; n<count; ++n) {
				offset += xde_bool.deserialize(src, ref cont.enableOnStart[n], offset);
			}
			count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			cont.desiredPosition = new double[count];
			for(int n = 0; n<count; ++n) {
				offset += xde_double.deserialize(src, ref cont.desiredPosition[n], offset);
			}
			count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			cont.desiredVelocity = new double[count];
			for(int n = 0; n<count; ++n) {
				offset += xde_double.deserialize(src, ref cont.desiredVelocity[n], offset);
			}
			count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			cont.proportionalGain = new double[count];
			for(int n = 0; n<count; ++n) {
				offset += xde_double.deserialize(src, ref cont.proportionalGain[n], offset);
			}
			count = 0;
			offset += xde_int.deserialize(src, ref count, offset);
			cont.derivedGain = new double[count];
			for(int n = 0; n<count; ++n) {
				offset += xde_double.deserialize(src, ref cont.derivedGain[n], offset);
			}
			return offset-ofs_orig;
		}
	}
}
