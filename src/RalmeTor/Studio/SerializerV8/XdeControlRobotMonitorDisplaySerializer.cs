/*
 * Saves and restores the settings of an XdeControlRobotMonitorDisplay after a version number:
 * which monitor it shows, six on/off flags, six scale factors and nine colours. Size, Serialize
 * and DeserializeV0 walk the fields in exactly the same order, and the stream holds no field
 * names. Reordering, adding or removing a field in one of them without the others therefore shifts
 * every later value. Deserialize reads the version first and understands only version 0; the
 * monitor reference is restored through ComponentIdSerializer as an XdeControlRobotMonitor.
 */
using UnityEngine;

using xde_types;
using almedor.serialization.msgpack;

using RalmeTor.Control;
using RalmeTor.Core;

namespace RalmeTor.Studio.SerializerV8
{ 
    public class XdeControlRobotMonitorDisplaySerializer : ComponentSerializer<XdeControlRobotMonitorDisplay>
    {
		/// <summary>
		/// Written by Serialize as the layout tag; kept as a static field because xde_int.size
		/// takes it by ref.
		/// </summary>
		private static int version = 0;

		//////////
		/// V0 ///
		//////////
		public override int Size(XdeControlRobotMonitorDisplay display)
		{
			// 23 elements: the version, the monitor id, 6 bools, 6 floats and 9 colours (1 + 1 + 6
			// + 6 + 9). This count and the header count in Serialize must be raised together when
			// a field is added.
			return	0 +
					xsm_headers.headerSize3(23) + 
					xde_int.size(ref version) +
                    ComponentIdSerializer.Size(display.monitor) + 
					xde_bool.size(ref display.manipDisplay) +
					xde_bool.size(ref display.massDisplay) +
					xde_bool.size(ref display.effortDisplay) +
					xde_bool.size(ref display.projectedMassDisplay) +
					xde_bool.size(ref display.kineticEnergyDisplay) +
					xde_bool.size(ref display.toolFrameVelocityDisplay) +
					xde_float.size(ref display.manipScale)+
					xde_float.size(ref display.massScale) +
					xde_float.size(ref display.effortScale) +
					xde_float.size(ref display.projectedMassScale) +
					xde_float.size(ref display.kineticEnergyScale) +
					xde_float.size(ref display.toolFrameVelocityScale) +
					ColorSerializer.Size(display.manipColor)+
					ColorSerializer.Size(display.massColor) +
					ColorSerializer.Size(display.effortSafetyColor) +
					ColorSerializer.Size(display.effortDangerousColor) +
					ColorSerializer.Size(display.projectedMassColor) +
					ColorSerializer.Size(display.energySafetyColor) +
					ColorSerializer.Size(display.energyDangerousColor) +
					ColorSerializer.Size(display.speedSafetyColor) +
					ColorSerializer.Size(display.speedDangerousColor);
		}

		public override int Serialize(byte[] dest, XdeControlRobotMonitorDisplay display, int offset)
        {
			int start = offset;
			// The header count must equal the number of values written below and the count used in
			// Size.
			offset += xsm_headers.serializeArrayHeader(dest, 23, offset);
			offset += xde_int.serialize(dest, version, offset);
			offset += ComponentIdSerializer.Serialize(dest, display.monitor, offset);
			// The six flags come first, in the order manip, mass, effort, projected mass, kinetic
			// energy, tool frame velocity. The scales follow that same order, and so do the
			// colours, with a safety colour and a dangerous colour each for effort, energy and
			// speed.
			offset += xde_bool.serialize(dest, display.manipDisplay, offset);
			offset += xde_bool.serialize(dest, display.massDisplay, offset);
			offset += xde_bool.serialize(dest, display.effortDisplay, offset);
			offset += xde_bool.serialize(dest, display.projectedMassDisplay, offset);
			offset += xde_bool.serialize(dest, display.kineticEnergyDisplay, offset);
			offset += xde_bool.serialize(dest, display.toolFrameVelocityDisplay, offset);
			offset += xde_float.serialize(dest, display.manipScale, offset);
			offset += xde_float.serialize(dest, display.massScale, offset);
			offset += xde_float.serialize(dest, display.effortScale, offset);
			offset += xde_float.serialize(dest, display.projectedMassScale, offset);
			offset += xde_float.serialize(dest, display.kineticEnergyScale, offset);
			offset += xde_float.serialize(dest, display.toolFrameVelocityScale, offset);
			offset += ColorSerializer.Serialize(dest, display.manipColor, offset);
			offset += ColorSerializer.Serialize(dest, display.massColor, offset);
			offset += ColorSerializer.Serialize(dest, display.effortSafetyColor, offset);
			offset += ColorSerializer.Serialize(dest, display.effortDangerousColor, offset);
			offset += ColorSerializer.Serialize(dest, display.projectedMassColor, offset);
			offset += ColorSerializer.Serialize(dest, display.energySafetyColor, offset);
			offset += ColorSerializer.Serialize(dest, display.energyDangerousColor, offset);
			offset += ColorSerializer.Serialize(dest, display.speedSafetyColor, offset);
			offset += ColorSerializer.Serialize(dest, display.speedDangerousColor, offset);

			return offset - start;
        }

		public override int Deserialize(byte[] src, XdeControlRobotMonitorDisplay display, int offset)
        {
			int start = offset;
			int ssize = 0;
			// The element count read into ssize is not checked; the version that follows decides
			// the layout.
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			int version = 0;
			offset += xde_int.deserialize(src, ref version, offset);
			if (version == 0)
			{
				offset += DeserializeV0(src, display, offset);
			}
			else
			{
				// An unknown version leaves every field of the display untouched and reports only
				// the header and version bytes as consumed.
				Debug.LogError("Cannot deserialize XdeControlRobotMonitorDisplay : version " + version + " not supported");
			}
			return offset - start;
		}

		private static int DeserializeV0(byte[] src, XdeControlRobotMonitorDisplay display, int offset)
		{
			int start = offset;
			// The stored id is resolved to an XdeControlRobotMonitor and written into
			// display.monitor; the remaining reads mirror Serialize from the first flag onward.
			offset += ComponentIdSerializer.Deserialize<XdeControlRobotMonitor>(src, ref display.monitor, offset);
			offset += xde_bool.deserialize(src, ref display.manipDisplay, offset);
			offset += xde_bool.deserialize(src, ref display.massDisplay, offset);
			offset += xde_bool.deserialize(src, ref display.effortDisplay, offset);
			offset += xde_bool.deserialize(src, ref display.projectedMassDisplay, offset);
			offset += xde_bool.deserialize(src, ref display.kineticEnergyDisplay, offset);
			offset += xde_bool.deserialize(src, ref display.toolFrameVelocityDisplay, offset);
			offset += xde_float.deserialize(src, ref display.manipScale, offset);
			offset += xde_float.deserialize(src, ref display.massScale, offset);
			offset += xde_float.deserialize(src, ref display.effortScale, offset);
			offset += xde_float.deserialize(src, ref display.projectedMassScale, offset);
			offset += xde_float.deserialize(src, ref display.kineticEnergyScale, offset);
			offset += xde_float.deserialize(src, ref display.toolFrameVelocityScale, offset);
			offset += ColorSerializer.Deserialize(src, ref display.manipColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.massColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.effortSafetyColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.effortDangerousColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.projectedMassColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.energySafetyColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.energyDangerousColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.speedSafetyColor, offset);
			offset += ColorSerializer.Deserialize(src, ref display.speedDangerousColor, offset);

			return offset - start;
		}
    }
}
