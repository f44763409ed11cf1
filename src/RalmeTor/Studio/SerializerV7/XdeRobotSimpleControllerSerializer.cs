/*
 * Saves and restores a simple robot controller's links and startup flag as a versioned record.
 * Serialize writes the current version, then three component IDs and a bool. Deserialize reads the
 * version and dispatches to the matching layout. Every method returns the bytes it covers, which
 * callers add to their running offset. Size must change whenever Serialize does.
 */
using UnityEngine;
using RalmeTor.Studio.SerializerV8;
using RalmeTor.Core;
using RalmeTor.Robots;
using xde_types;
namespace RalmeTor.Studio.SerializerV7
{
	/// <summary>
	/// Serializes an XdeRobotSimpleController's robot, gripper and gripper controller links as
	/// component IDs plus its connectAtStartup flag.
	/// </summary>
	public class XdeRobotSimpleControllerSerializer : SerializerV8.ComponentSerializer<XdeRobotSimpleController>
	{
		/// <summary>
		/// Version 1 added the gripperController reference; version 0 records lack it.
		/// </summary>
		private static int version = 1;
		public override int Size(XdeRobotSimpleController robot)
		{
			// Same fields and order as Serialize.
			return 0
			+ xde_int.size(ref version)
			+ ComponentIdSerializer.Size<XdeRobot>(robot.core)
			+ ComponentIdSerializer.Size<XdeRobot>(robot.gripper)
			+ ComponentIdSerializer.Size<XdeGripperController>(robot.gripperController)
			+ xde_bool.size(ref robot.connectAtStartup);
		}

		public override int Serialize(byte[] dest, XdeRobotSimpleController cont, int offset)
		{
			// Keeping the start offset lets the method return the bytes written rather than the
			// end position; starting at 100 and ending at 100+n returns n.
			int ofs_orig = offset;
			offset += xde_int.serialize(dest, version, offset);
			offset += ComponentIdSerializer.Serialize<XdeRobot>(dest, cont.core, offset);
			offset += ComponentIdSerializer.Serialize<XdeRobot>(dest, cont.gripper, offset);
			offset += ComponentIdSerializer.Serialize<XdeGripperController>(dest, cont.gripperController, offset);
			// The flag comes last in every version, so readers reach it only after two IDs
			// (version 0) or three (version 1).
			offset += xde_bool.serialize(dest, cont.connectAtStartup, offset);
			return offset-ofs_orig;
		}
		public override int Deserialize(byte[] src, XdeRobotSimpleController value, int offset)
		{
			int ofs_orig = offset;
			int ser_version = -1;
			offset += xde_int.deserialize(src, ref ser_version, offset);
			// Any version other than 1 or 0 leaves the controller unchanged.
			if (ser_version == 1) {
				offset += DeserializeV1(src, value, offset);
			} else if (ser_version == 0) {
				offset += DeserializeV0(src, value, offset);
			} else {
				// Only the version int has been read here, so the returned count covers just that
				// int and not the rest of the record.
				Debug.LogError("Cannot deserialize XdeRobotSimpleController : version " + ser_version + " not supported");
			}
			return offset-ofs_orig;
		}
		/// <summary>
		/// Version 0 has no gripperController entry, so that field is left untouched on load.
		/// </summary>
		static int DeserializeV0(byte[] src, XdeRobotSimpleController cont, int offset)
		{
			int ofs_orig = offset;
			offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref cont.core, offset);
			offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref cont.gripper, offset);
			offset += xde_bool.deserialize(src, ref cont.connectAtStartup, offset);
			return offset-ofs_orig;
		}
		static int DeserializeV1(byte[] src, XdeRobotSimpleController cont, int offset)
		{
			int ofs_orig = offset;
			offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref cont.core, offset);
			offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref cont.gripper, offset);
			// The gripperController ID sits between gripper and connectAtStartup, matching the
			// order Serialize writes.
			offset += ComponentIdSerializer.Deserialize<XdeGripperController>(src, ref cont.gripperController, offset);
			offset += xde_bool.deserialize(src, ref cont.connectAtStartup, offset);
			return offset-ofs_orig;
		}
	}
}
