/*
 * Declares an Offset plus two members taking a byte array by reference and an offset.
 */
using UnityEngine;
using xde.unity;

namespace XRTwin.Data.Binary
{
	public interface ISpecialHeader
	{
		int Offset { get; }

		void GenerateRaw(ref byte[] p_rawData, int p_offset);
		void ReadRaw(ref byte[] p_rawData, int p_offset);
	}
}
