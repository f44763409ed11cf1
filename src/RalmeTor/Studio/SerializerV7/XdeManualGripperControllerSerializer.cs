/*
 * Writes and reads a manual gripper controller as a version int followed by four doubles: close
 * angle, current angle, open angle and step, in that order. Size sums the same five fields that
 * Serialize writes. Each method returns the number of bytes it produced or consumed, not the new
 * offset.
 */
using UnityEngine;
using RalmeTor.Robots;
using xde_types;
namespace RalmeTor.Studio.SerializerV7
{
	public class XdeManualGripperControllerSerializer : SerializerV8.ComponentSerializer<XdeManualGripperController>
	{
		static int version = 0;
		public override int Size(XdeManualGripperController comp)
		{
			return 0
			+ xde_int.size(ref version)
			+ xde_double.size(ref comp.closeAngle)
			+ xde_double.size(ref comp.currentAngle)
			+ xde_double.size(ref comp.openAngle)
			+ xde_double.size(ref comp.step);
		}

		public override int Serialize(byte[] dest, XdeManualGripperController comp, int offset)
		{
			int ofs_orig = offset;
			offset += xde_int.serialize(dest, version, offset);
			offset += xde_double.serialize(dest, comp.closeAngle, offset);
			offset += xde_double.serialize(dest, comp.currentAngle, offset);
			offset += xde_double.serialize(dest, comp.openAngle, offset);
			offset += xde_double.serialize(dest, comp.step, offset);
			return offset-ofs_orig;
		}
		/// <summary>
		/// Reads the version first and only understands version 0. For any other value it logs the
		/// error and counts just the version's bytes, leaving the component untouched.
		/// </summary>
		public override int Deserialize(byte[] src, XdeManualGripperController comp, int offset)
		{
			int ofs_orig = offset;
			int ver = -1;
			offset += xde_int.deserialize(src, ref ver, offset);
			if (ver == 0) {
				offset += DeserializeV0(src, comp, offset);
			} else {
				Debug.LogError("Cannot deserialize " + comp.GetType() + " : version " + ver + " not supported");
			}
			return offset-ofs_orig;
		}
		static int DeserializeV0(byte[] src, XdeManualGripperController comp, int offset)
		{
			int ofs_orig = offset;
			offset += xde_double.deserialize(src, ref comp.closeAngle, offset);
			offset += xde_double.deserialize(src, ref comp.currentAngle, offset);
			offset += xde_double.deserialize(src, ref comp.openAngle, offset);
			offset += xde_double.deserialize(src, ref comp.step, offset);
			return offset-ofs_orig;
		}
	}
}
