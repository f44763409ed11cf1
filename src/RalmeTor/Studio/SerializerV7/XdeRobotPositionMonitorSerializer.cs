/*
 * Serializes a robot position monitor as two separate records. The component record holds a
 * version plus the robot reference, written through ComponentIdSerializer. The monitoring record
 * holds the current positions as a length-prefixed double array. Reading the component record
 * sizes currentPosition from the robot's NumDofs, and the monitoring methods then fill it.
 */
using UnityEngine;
using RalmeTor.Studio.SerializerV8;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;
using xde_types;
namespace RalmeTor.Studio.SerializerV7
{
	public class XdeRobotPositionMonitorSerializer : SerializerV8.ComponentSerializer<XdeRobotPositionMonitor>
	{
		static int version = 0;
		public override int Size(XdeRobotPositionMonitor comp)
		{
			int size = 0;
			size += xde_int.size(ref version);
			size += ComponentIdSerializer.Size<XdeRobot>(comp.robot);
			return size;
		}
		/// <summary>
		/// Returns 0 for a null monitor. Otherwise it returns one length int plus one double per
		/// entry in currentPosition.
		/// </summary>
		public static int SizeMonitoring(XdeRobotPositionMonitor comp)
		{
			int size = 0;
			if (comp != null)
			{
				int length = comp.currentPosition.Length;
				size += xde_int.size(ref length);
				for (int n=0; n<comp.currentPosition.Length; ++n)
				{
					size += xde_double.size(ref comp.currentPosition[n]);
				}
			}
			return size;
		}

		public override int Serialize(byte[] dest, XdeRobotPositionMonitor comp, int offset)
		{
			int ofs_orig = offset;
			offset += xde_int.serialize(dest, version, offset);
			offset += ComponentIdSerializer.Serialize<XdeRobot>(dest, comp.robot, offset);
			return offset-ofs_orig;
		}
		public static int SerializeMonitoring(byte[] dest, XdeRobotPositionMonitor comp, int offset)
		{
			int ofs_orig = offset;
			offset += xde_int.serialize(dest, comp.currentPosition.Length, offset);
			for (int n=0; n<comp.currentPosition.Length; n++)
			{
				offset += xde_double.serialize(dest, comp.currentPosition[n], offset);
			}
			return offset-ofs_orig;
		}
		public override int Deserialize(byte[] src, XdeRobotPositionMonitor comp, int offset)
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
		static int DeserializeV0(byte[] src, XdeRobotPositionMonitor comp, int offset)
		{
			int ofs_orig = offset;
			offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref comp.robot, offset);
			// The array is sized to robot.NumDofs, or left empty when no robot was resolved.
			comp.currentPosition = new double[comp.robot?.NumDofs ?? 0];
			return offset-ofs_orig;
		}
		public static int DeserializeMonitoring(byte[] src, XdeRobotPositionMonitor comp, int offset)
		{
			int ofs_orig = offset;
			// With a null monitor nothing is read and 0 is returned, so the caller's offset does
			// not move past this record.
			if (comp != null)
			{
				int length = 0;
				offset += xde_int.deserialize(src, ref length, offset);
				// The array is reused when its length already matches, so repeated reads for the
				// same robot avoid a new allocation.
				if (comp.currentPosition == null || comp.currentPosition.Length != length)
				{
					comp.currentPosition = new double[length];
				}
				for (int n =0; n<length; ++n)
				{
					offset += xde_double.deserialize(src, ref comp.currentPosition[n], offset);
				}
			}
			return offset-ofs_orig;
		}
	}
}
