/*
 * Stores an XdeControlRobotMonitorComplement as a one-element array that holds only the version
 * number, so the component carries no data of its own in the stream. Deserialize reads the version
 * back and consumes nothing more for version 0.
 */
using UnityEngine;

using xde_types;
using almedor.serialization.msgpack;

using RalmeTor.Studio;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeControlRobotMonitorComplementSerializer : ComponentSerializer<XdeControlRobotMonitorComplement>
    {
		private static int version = 0;

		//////////
		/// V0 ///
		//////////
		public override int Size(XdeControlRobotMonitorComplement comp)
		{
			return  0 +
					xsm_headers.headerSize3(1) + 
					xde_int.size(ref version);
		}

		public override int Serialize(byte[] dest, XdeControlRobotMonitorComplement comp, int offset)
		{
			int start = offset;
			offset += xsm_headers.serializeArrayHeader(dest, 1, offset);
			offset += xde_int.serialize(dest, version, offset);

			return offset - start;
		}

		public override int Deserialize(byte[] src, XdeControlRobotMonitorComplement comp, int offset)
		{
			int start = offset;
			int ssize = 0;
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			int version = 0;
			offset += xde_int.deserialize(src, ref version, offset);
			if (version == 0)
			{
				offset += DeserializeV0(src, comp, offset);
			}
			else
			{
				// Any other version is logged, and only the header and version bytes count as
				// consumed.
				Debug.LogError("Cannot deserialize XdeControlRobotMonitorComplement : version " + version + " not supported");
			}
			return offset - start;
		}

		/// <summary>
		/// Version 0 has no payload, so nothing is read and zero bytes are reported.
		/// </summary>
		private static int DeserializeV0(byte[] src, XdeControlRobotMonitorComplement comp, int offset)
		{
			int start = offset;
			return offset - start;
		}
	}
}
