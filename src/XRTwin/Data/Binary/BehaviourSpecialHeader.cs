using System;
using System.Collections.Generic;

using UnityEngine;

namespace XRTwin.Data.Binary
{
	/// <summary>
	/// <para>Describe a behaviour special header.</para>
	/// <para>To generate: BehaviourSpecialHeader(<see cref="Feature"/>) then GenerateRaw(ref byte[],int).</para>
	/// <para>To retrieve: BehaviourSpecialHeader(ref byte[],int).</para>
	/// </summary>
	public class BehaviourSpecialHeader : ISpecialHeader
	{

		public const int SIZE = sizeof(Int32);

		/// <summary>
		/// Byte offset of each field
		/// </summary>
		private const int TYPE_OFFSET = 0;

		/// <summary>
		/// Behaviour's <see cref="Feature"/> type
		/// </summary>
		private Feature m_type;

		#region Property
		/// <summary>
		/// The next field starts four bytes after this header.
		/// </summary>
		public int Offset => SIZE;
		public Feature Type => m_type;

		#endregion

		public BehaviourSpecialHeader(Feature p_type)
		{
			m_type = p_type;
		}

		public BehaviourSpecialHeader(ref byte[] p_rawData, int p_offset = 0)
		{
			ReadRaw(ref p_rawData, p_offset);
		}

		/// <summary>
		/// <para>Generate a byte array</para>
		/// </summary>
		/// <param name="p_rawData">Raw data to write to</param>
		/// <param name="p_offset">Offset byte where to raw data starts</param>
		public void GenerateRaw(ref byte[] p_rawData, int p_offset)
		{
			// With a 10-byte buffer, offset 6 fits exactly (6 + 4 = 10), but offset 7 throws.
			if (p_offset + SIZE > p_rawData.Length)
			{
				throw new Exception("Can't write in buffer given, too small.");
			}

			// Stores the Feature as a 32-bit integer in the machine's byte order, so reader and
			// writer must share endianness.
			BitConverter.GetBytes( Convert.ToInt32(m_type) ).CopyTo(p_rawData, p_offset);
		}

		public void ReadRaw(ref byte[] p_rawData, int p_offset)
		{
			// Any four bytes are cast, even a value that matches no Feature.
			m_type = (Feature) BitConverter.ToInt32(p_rawData, p_offset);

		}

	}
}
