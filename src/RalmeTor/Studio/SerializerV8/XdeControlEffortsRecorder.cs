/*
 * Writes and reads the effort data of an XdeControlEfforts component as one array: a version int,
 * then one double vector per body effort, then one nested two-element array per external wrench.
 * Size predicts the byte count that Serialize then writes field by field in the same order, so the
 * two must change together. Deserialize reads the version and hands off to the reader for that
 * layout. Both readers fill the target's existing body efforts and wrenches rather than creating
 * entries, so the target must already hold the same entries as the writer, in the same enumeration
 * order.
 */
using UnityEngine;

using xde_types;
using almedor.serialization.msgpack;

using RalmeTor.Control;
using RalmeTor.Core;
using RalmeTor.Studio;

namespace RalmeTor.Studio.SerializerV8
{
	public class XdeControlEffortsRecorder : ComponentSerializer<XdeControlEfforts>
	{

		/// <summary>
		/// Written by Serialize as the layout tag; kept as a static field rather than a constant
		/// because xde_int.size takes it by ref.
		/// </summary>
		private static int version = 1;

		public override int Size(XdeControlEfforts efforts)
		{
			int size = 0;
			int body_size = efforts.bodyEfforts.Values.Count;
			int wrench_size = efforts.extWrench.Count;
			// One array element per item written below: for example 3 body efforts and 2 wrenches
			// give a header count of 1 + 3 + 2 = 6.
			size += xsm_headers.headerSize3(1 + body_size + wrench_size);
			size += xde_int.size(ref version);
			foreach (var s in efforts.bodyEfforts.Values)
			{
				size += VectorDoubleSerializer.Size(s.Data);
			}
			for (int i = 0; i < wrench_size; i++)
			{
				size += Size(efforts.extWrench[i]);
			}

			return size;
		}

		/// <summary>
		/// Each wrench is its own two-element array holding the wrench value and its frame
		/// transform, which is why it counts as a single element of the outer array.
		/// </summary>
		private static int Size(XdeControlEfforts.XdeControlWrench wrench)
		{
			return  0 +
					xsm_headers.headerSize3(2) +
					xde_wrenchd.size(ref wrench.wrench) +
					TransformSerializer.Size(wrench.frame, false);
		}

		public override int Serialize(byte[] dest, XdeControlEfforts efforts, int offset)
		{
			int start = offset;
			int body_size = efforts.bodyEfforts.Values.Count;
			int wrench_size = efforts.extWrench.Count;
			offset += xsm_headers.serializeArrayHeader(dest, 1 + body_size + wrench_size, offset);
			offset += xde_int.serialize(dest, version, offset);
			foreach (var s in efforts.bodyEfforts.Values)
			{
				offset += VectorDoubleSerializer.Serialize(dest, s.Data, offset);
			}
			for (int i = 0; i < wrench_size; i++)
			{
				offset += Serialize(dest, efforts.extWrench[i], offset);
			}
			return offset - start;
		}
		private static int Serialize(byte[] dest, XdeControlEfforts.XdeControlWrench wrench, int offset)
		{
			int start = offset;
			offset += xsm_headers.serializeArrayHeader(dest, 2, offset);
			offset += xde_wrenchd.serialize(dest, wrench.wrench, offset);
			offset += TransformSerializer.Serialize(dest, wrench.frame, offset, false);

			return offset - start;
		}

		public override int Deserialize(byte[] src, XdeControlEfforts efforts, int offset)
		{
			int start = offset;
			int ssize = 0;
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			int version = -1;
			offset += xde_int.deserialize(src, ref version, offset);
			if (version == 0)
			{
				offset += DeserializeV0(src, efforts, offset);
			}
			else if (version == 1)
            {
				offset += DeserializeV1(src, efforts, offset);
			}
			else
			{
				// On an unknown version only the header and version bytes count as consumed, and
				// the payload stays unread.
				Debug.LogError("Cannot deserialize XdeControlEfforts : version " + version + " not supported");
			}
			return offset - start;
		}

		/// <summary>
		/// Layout without wrenches: the number of vectors read comes from the target's body
		/// efforts, not from the stream, and existing wrenches are left unchanged.
		/// </summary>
		private static int DeserializeV0(byte[] src, XdeControlEfforts efforts, int offset)
		{
			int start = offset;
			foreach (var s in efforts.bodyEfforts.Values)
			{
				double[] values = new double[0];
				offset += VectorDoubleSerializer.Deserialize(src, ref values, offset);
				s.Clear();
				for (int i = 0; i < values.Length; i++)
				{
					s.Add(values[i]);
				}
			}
			return offset - start;
		}
		private static int DeserializeV1(byte[] src, XdeControlEfforts efforts, int offset)
        {
			int start = offset;
			foreach (var s in efforts.bodyEfforts.Values)
			{
				double[] values = new double[0];
				offset += VectorDoubleSerializer.Deserialize(src, ref values, offset);
				s.Clear();
				for (int i = 0; i < values.Length; i++)
				{
					s.Add(values[i]);
				}
			}
			for (int i = 0; i < efforts.extWrench.Count; i++)
			{
				offset += Deserialize(src, efforts.extWrench[i], offset);
			}
			return offset - start;
		}
		private static int Deserialize(byte[] src, XdeControlEfforts.XdeControlWrench wrench, int offset)
		{
			int start = offset;
			int ssize = 0;
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			offset += xde_wrenchd.deserialize(src, ref wrench.wrench, offset);
			offset += TransformSerializer.Deserialize(src, wrench.frame, offset);

			return offset - start;
		}
	}
}
