/*
 * Writes and reads an XdeControlEffortsViewer's per-body ratios as one array holding a version
 * number followed by one float per bodyRatios entry. Size mirrors Serialize, and Deserialize
 * dispatches on the stored version.
 */
using System;
using UnityEngine;

using almedor.serialization.msgpack;
using xde_types;
using RalmeTor.Control;

namespace RalmeTor.Studio.SerializerV8
{
	public class XdeControlEffortsViewerRecorder : ComponentSerializer<XdeControlEffortsViewer>
	{
		/// <summary>
		/// Written first in the array; Deserialize accepts only 0.
		/// </summary>
		static int version = 0;
		public override int Size (XdeControlEffortsViewer ratios)
		{
			int size = 0;
			int count = ratios.bodyRatios.Values.Count;
			// Counts the version plus one float per body, so 3 bodies give a 4-element header.
			size += xsm_headers.headerSize3 (1 + count); //Array header
			size += xde_int.size (ref version);

			foreach (var ratio in ratios.bodyRatios.Values) {
				size += xde_float.size (ref ratio.ratio);

			}
			return size;
		}

		public override int Serialize (byte[] dest, XdeControlEffortsViewer ratios, int offset)
		{
			int _start = offset;
			int count = ratios.bodyRatios.Values.Count;
			offset += xsm_headers.serializeArrayHeader (dest, 1 + count, offset);
			offset += xde_int.serialize(dest, version, offset);

			foreach (var ratio in ratios.bodyRatios.Values) {
				offset += xde_float.serialize(dest, ratio.ratio, offset);

			}

			return offset - _start;
		}

		public override int Deserialize (byte[] src, XdeControlEffortsViewer ratios, int offset)
		{
			int _start = offset;
			int count = 0;
			offset += xsm_headers.deserializeArrayHeader (src, offset, ref count);
			int version_file = -1;
			offset += xde_int.deserialize (src, ref version_file, offset);
			if (version_file == 0) {
				offset += DeserializeV0 (src, ratios, offset);
			} else {
				// Unsupported versions consume only the header and version, leaving ratios
				// unchanged.
				UnityEngine.Debug.LogError("Cannot deserialize XdeControlEffortsViewer : version " + version_file.ToString () + " not supported");
			}
			return offset-_start;
		}

		static int DeserializeV0 (byte[] src, XdeControlEffortsViewer ratios, int offset)
		{
			int _start = offset;
			// Overwrites existing entries in iteration order and ignores the stored count, so the
			// viewer must already hold matching bodies.
			foreach (var ratio in ratios.bodyRatios.Values) {
				offset += xde_float.deserialize(src, ref ratio.ratio, offset);

			}
			return offset - _start;
		}
	}

}
