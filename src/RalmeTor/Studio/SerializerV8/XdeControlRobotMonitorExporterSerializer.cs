/*
 * Persists an XdeControlRobotMonitorExporter as a three-element array: the version, the id of the
 * monitor it exports, and its sampling period as a double. Size and Serialize agree on that order.
 * Deserialize accepts only version 0, whose reader restores the monitor reference and the sampling
 * period.
 */
using UnityEngine;

using xde_types;
using almedor.serialization.msgpack;

using RalmeTor.Control;
using RalmeTor.Core;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeControlRobotMonitorExporterSerializer : ComponentSerializer<XdeControlRobotMonitorExporter>
	{
		private static int version = 0;

		//////////
		/// V0 ///
		//////////
		public override int Size(XdeControlRobotMonitorExporter exporter)
		{
			int size = 0;
			// Three elements: version, monitor id and sampling period.
			size += xsm_headers.headerSize3(3);
			size += xde_int.size(ref version);
			size += ComponentIdSerializer.Size(exporter.monitor);
			size += xde_double.size(ref exporter.samplingPeriod);
			return size;
		}

		public override int Serialize(byte[] dest, XdeControlRobotMonitorExporter exporter, int offset)
		{
			int start = offset;
			offset += xsm_headers.serializeArrayHeader(dest, 3, offset);
			offset += xde_int.serialize(dest, version, offset);
			offset += ComponentIdSerializer.Serialize(dest, exporter.monitor, offset);
			offset += xde_double.serialize(dest, exporter.samplingPeriod, offset);

			return offset - start;
		}

		public override int Deserialize(byte[] src, XdeControlRobotMonitorExporter exporter, int offset)
		{
			int start = offset;
			int ssize = 0;
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			int version = 0;
			offset += xde_int.deserialize(src, ref version, offset);
			if (version == 0)
			{
				offset += DeserializeV0(src, exporter, offset);
			}
			else
			{
				// Other versions are logged and leave the exporter unchanged.
				Debug.LogError("Cannot deserialize XdeControlRobotMonitorExporter : version " + version + " not supported");
			}
			return offset - start;
		}

		private static int DeserializeV0(byte[] src, XdeControlRobotMonitorExporter exporter, int offset)
		{
			int start = offset;
			// The monitor id is resolved back to the XdeControlRobotMonitor component before the
			// sampling period is read, matching the write order.
			offset += ComponentIdSerializer.Deserialize<XdeControlRobotMonitor>(src, ref exporter.monitor, offset);
			offset += xde_double.deserialize(src, ref exporter.samplingPeriod, offset);

			return offset - start;
		}
	}
}
