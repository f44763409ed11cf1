/*
 * Records these values of an XdeControlRobotMonitor: its manipulability and mass eigenvalues and
 * eigenvectors, then kinetic energy, effective effort, effective mass and tool-frame velocity.
 * Every eigenvalue and eigenvector is its own element of a single flat array, and no list lengths
 * are written. Deserialize therefore takes the lengths from the target monitor's lists and
 * overwrites their items by index. A read only lines up when the target's four lists already have
 * the counts the writer had, because the lists are never resized here.
 */
using UnityEngine;

using xde_types;
using almedor.serialization.msgpack;

using RalmeTor.Control;
using RalmeTor.Core;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeControlRobotMonitorRecorder : ComponentSerializer<XdeControlRobotMonitor>
    {
        private static int version = 0;

		//////////
		/// V0 ///
		//////////
		public override int Size(XdeControlRobotMonitor monitor)
		{
			int size = 0;
			int m_size = monitor.manipulatibilityEigenValues.Count;
			int me_size = monitor.manipulatibilityEigenVectors.Count;
			int mass_size = monitor.massEigenValues.Count;
			int mvec_size = monitor.massEigenVectors.Count;
			// Five fixed elements (version, kinetic energy, effective effort, effective mass,
			// tool-frame velocity) plus one per list item: with 3 values and 3 vectors in each
			// pair of lists, the count is 5 + 3 + 3 + 3 + 3 = 17.
			size += xsm_headers.headerSize3(5 + m_size + me_size + mass_size + mvec_size);
			size += xde_int.size(ref version);
			for (int i = 0; i < m_size; i++)
            {
				// Copied to a local because size takes its argument by ref, and a list indexer
				// cannot be passed by ref.
				double mv = monitor.manipulatibilityEigenValues[i];
				size += xde_double.size(ref mv);
			}
			for (int i = 0; i < me_size; i++)
            {
				Vector3 mev = monitor.manipulatibilityEigenVectors[i];
				size += xde_vector3f.size(ref mev);
            }
			for (int i = 0; i < mass_size; i++)
			{
				double me = monitor.massEigenValues[i];
				size += xde_double.size(ref me);
			}
			for (int i = 0; i < mvec_size; i++)
			{
				Vector3 mev = monitor.massEigenVectors[i];
				size += xde_vector3f.size(ref mev);
			}
			size += xde_double.size(ref monitor.kineticEnergy);
			size += xde_vector3f.size(ref monitor.effectiveEffort);
			size += xde_double.size(ref monitor.effectiveMass);
			size += xde_twistd.size(ref monitor.toolFrameVelocity);

			return size;
		}

		public override int Serialize(byte[] dest, XdeControlRobotMonitor monitor, int offset)
		{
			int start = offset;
			int ev_size = monitor.manipulatibilityEigenValues.Count;
			int et_size = monitor.manipulatibilityEigenVectors.Count;
			int me_size = monitor.massEigenValues.Count;
			int met_size = monitor.massEigenVectors.Count;
			// Same element count as Size, built from the same four list lengths.
			offset += xsm_headers.serializeArrayHeader(dest, 5 + ev_size + et_size + me_size + met_size, offset);
			offset += xde_int.serialize(dest, version, offset);
			for (int i = 0; i < ev_size; i++)
			{
				offset += xde_double.serialize(dest, monitor.manipulatibilityEigenValues[i], offset);
			}
			for (int i = 0; i < et_size; i++)
			{
				offset += xde_vector3f.serialize(dest, monitor.manipulatibilityEigenVectors[i], offset);
			}
			for (int i = 0; i < me_size; i++)
			{
				offset += xde_double.serialize(dest, monitor.massEigenValues[i], offset);
			}
			for (int i = 0; i < met_size; i++)
			{
				offset += xde_vector3f.serialize(dest, monitor.massEigenVectors[i], offset);
			}
			offset += xde_double.serialize(dest, monitor.kineticEnergy, offset);
			offset += xde_vector3f.serialize(dest, monitor.effectiveEffort, offset);
			offset += xde_double.serialize(dest, monitor.effectiveMass, offset);
			offset += xde_twistd.serialize(dest, monitor.toolFrameVelocity, offset);

			return offset - start;
		}

		public override int Deserialize(byte[] src, XdeControlRobotMonitor monitor, int offset)
		{
			int start = offset;
			int ssize = 0;
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			int version = 0;
			offset += xde_int.deserialize(src, ref version, offset);
			if (version == 0)
			{
				offset += DeserializeV0(src, monitor, offset);
			}
			else
			{
				Debug.LogError("Cannot deserialize XdeControlRobotMonitor : version " + version + " not supported");
			}
			return offset - start;
		}

		private static int DeserializeV0(byte[] src, XdeControlRobotMonitor monitor, int offset)
		{
			int start = offset;
			// Loop bounds come from the target's lists, not the stream, and each slot is replaced
			// in place, so a target list longer or shorter than the written one shifts all later
			// values.
			for (int i = 0; i < monitor.manipulatibilityEigenValues.Count; i++)
            {
				double ev = 0.0;
				offset += xde_double.deserialize(src, ref ev, offset);
				monitor.manipulatibilityEigenValues[i] = ev;
			}
			for (int i = 0; i < monitor.manipulatibilityEigenVectors.Count; i++)
			{
				Vector3 evt = Vector3.zero;
				offset += xde_vector3f.deserialize(src, ref evt, offset);
				monitor.manipulatibilityEigenVectors[i] = evt;
			}
			for (int i = 0; i < monitor.massEigenValues.Count; i++)
			{
				double me = 0.0;
				offset += xde_double.deserialize(src, ref me, offset);
				monitor.massEigenValues[i] = me;
			}
			for (int i = 0; i < monitor.massEigenVectors.Count; i++)
			{
				Vector3 met = Vector3.zero;
				offset += xde_vector3f.deserialize(src, ref met, offset);
				monitor.massEigenVectors[i] = met;
			}
			// The four scalars are read straight into the monitor's fields in the order Serialize
			// wrote them.
			offset += xde_double.deserialize(src, ref monitor.kineticEnergy, offset);
			offset += xde_vector3f.deserialize(src, ref monitor.effectiveEffort, offset);
			offset += xde_double.deserialize(src, ref monitor.effectiveMass, offset);
			offset += xde_twistd.deserialize(src, ref monitor.toolFrameVelocity, offset);

			return offset - start;
		}
	}
}
