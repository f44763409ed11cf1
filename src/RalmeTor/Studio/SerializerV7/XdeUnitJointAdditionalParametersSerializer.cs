/*
 * Saves and restores the maximum velocity and maximum torque of a joint's additional parameters,
 * preceded by a version number. Size, Serialize and DeserializeV0 all handle the two doubles in
 * the order maxVelocity then maxTorque. The reader relies on that order to assign each value to
 * the right field.
 */
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV7
{
	/// <summary>
	/// Class XdeUnitJointAdditionalParametersSerializer
	/// </summary>
	public class XdeUnitJointAdditionalParametersSerializer : ComponentSerializer<XdeUnitJointAdditionalParameters>
	{
		/// <summary>
		/// Serializer version.
		/// </summary>
		private static int version = 0;
		
		/// <summary>
		/// The sum of one int and two doubles, which is exactly the set of bytes Serialize writes.
		/// </summary>
		public override int Size (XdeUnitJointAdditionalParameters comp)
		{
			return	xde_int.size (ref version) +
					xde_double.size (ref comp.maxVelocity) +
					xde_double.size (ref comp.maxTorque);
		}
		
		public override int Serialize (byte[] dest, XdeUnitJointAdditionalParameters comp, int offset)
		{
			int writeStartOffset = offset;
			
			// serialize version
			offset += xde_int.serialize (dest, version, offset);
			
			offset += xde_double.serialize (dest, comp.maxVelocity, offset);
			offset += xde_double.serialize (dest, comp.maxTorque, offset);
			
			return offset - writeStartOffset;
		}
		
		public override int Deserialize (byte[] src, XdeUnitJointAdditionalParameters comp, int offset)
		{
			int readStartOffset = offset;
			
			// deserialize version
			int persistedVersion = -1;
			offset += xde_int.deserialize (src, ref persistedVersion, offset);
			
			// Only layout 0 exists. Any other version logs an error naming the runtime type,
			// leaves both limits unchanged and returns only the bytes of the version field.
			if (persistedVersion == 0)
			{
				offset += DeserializeV0 (src, comp, offset);
			}
			else
			{
				Debug.LogError ("Cannot deserialize " + comp.GetType() + " : version " + persistedVersion + " not supported");
			}
			
			return offset - readStartOffset;
		}
		
		private static int DeserializeV0 (byte[] src, XdeUnitJointAdditionalParameters comp, int offset)
		{
			int readStartOffset = offset;

			offset += xde_double.deserialize (src, ref comp.maxVelocity, offset);
			offset += xde_double.deserialize (src, ref comp.maxTorque, offset);

			return offset - readStartOffset;
		}
	}
}
