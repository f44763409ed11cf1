/*
 * Writes and reads the computed state of an XdeControlRobotMonitor as a flat record with no
 * version and no list lengths. The record holds the manipulability and mass eigenvalues and
 * eigenvectors, then kinetic energy, effective effort, effective mass and tool frame velocity.
 * Size, Serialize and Deserialize walk these in the same order. Deserialize overwrites the
 * monitor's existing list entries in place, so the record only lines up when the reading monitor's
 * four lists have the same counts as the writer's.
 */
using UnityEngine;
using RalmeTor.Control;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio.SerializerV7
{
    public class XdeControlRobotMonitorRecorder : ComponentSerializer<XdeControlRobotMonitor>
    {
        public override int Size(XdeControlRobotMonitor monitor)
        {
            int size = 0;
            // Each element is copied into a local because a list indexer cannot be passed by ref
            // to the size helper.
            for (int i = 0; i < monitor.manipulatibilityEigenValues.Count; i ++)
            {
                var val = monitor.manipulatibilityEigenValues[i];
                size += xde_types.xde_double.size(ref val);
            }

            for (int i = 0; i < monitor.manipulatibilityEigenVectors.Count; i++)
            {
                var val = monitor.manipulatibilityEigenVectors[i];
                size += xde_types.xde_vector3f.size(ref val);
            }

            for (int i = 0; i < monitor.massEigenValues.Count; i++)
            {
                var val = monitor.massEigenValues[i];
                size += xde_types.xde_double.size(ref val);
            }

            for (int i = 0; i < monitor.massEigenVectors.Count; i++)
            {
                var val = monitor.massEigenVectors[i];
                size += xde_types.xde_vector3f.size(ref val);
            }

            // The trailing fields are a double, a float vector, a double and a twist, in the same
            // order Serialize writes them.
            size += xde_types.xde_double.size(ref monitor.kineticEnergy);
            size += xde_types.xde_vector3f.size(ref monitor.effectiveEffort);
            size += xde_types.xde_double.size(ref monitor.effectiveMass);
            size += xde_types.xde_twistd.size(ref monitor.toolFrameVelocity);
            return size;
        }
        /// <summary>
        /// No element count is written before each list, so the record's layout depends on the
        /// counts at write time. For example, 3 eigenvalues and 3 eigenvectors write 3 doubles
        /// followed by 3 vectors.
        /// </summary>
        public override int Serialize(byte[] dest, XdeControlRobotMonitor monitor, int offset)
        {
            int offset_init = offset;

            for (int i = 0; i < monitor.manipulatibilityEigenValues.Count; i++)
            {
                offset += xde_types.xde_double.serialize(dest, monitor.manipulatibilityEigenValues[i], offset);
            }

            for (int i = 0; i < monitor.manipulatibilityEigenVectors.Count; i++)
            {
                offset += xde_types.xde_vector3f.serialize(dest, monitor.manipulatibilityEigenVectors[i], offset);
            }

            for (int i = 0; i < monitor.massEigenValues.Count; i++)
            {
                offset += xde_types.xde_double.serialize(dest, monitor.massEigenValues[i], offset);
            }

            for (int i = 0; i < monitor.massEigenVectors.Count; i++)
            {
                offset += xde_types.xde_vector3f.serialize(dest, monitor.massEigenVectors[i], offset);
            }

            offset += xde_types.xde_double.serialize(dest, monitor.kineticEnergy, offset);
            offset += xde_types.xde_vector3f.serialize(dest, monitor.effectiveEffort, offset);
            offset += xde_types.xde_double.serialize(dest, monitor.effectiveMass, offset);
            offset += xde_types.xde_twistd.serialize(dest, monitor.toolFrameVelocity, offset);
            return offset - offset_init;
        }

        public override int Deserialize(byte[] src, XdeControlRobotMonitor monitor, int offset)
        {
            int offset_init = offset;

            // Loops run over the target's current Count and assign by index, so they neither grow
            // nor shrink the lists. A list that is empty on the reading side reads nothing for its
            // block, which shifts every later field.
            for (int i = 0; i < monitor.manipulatibilityEigenValues.Count; i++)
            {
                // Each value is read into a local and then stored, since an indexed list element
                // cannot be a ref target.
                var val = (double)0;
                offset += xde_types.xde_double.deserialize(src, ref val, offset);
                monitor.manipulatibilityEigenValues[i] = val;
            }

            for (int i = 0; i < monitor.manipulatibilityEigenVectors.Count; i++)
            {
                var val = Vector3.zero;
                offset += xde_types.xde_vector3f.deserialize(src, ref val, offset);
                monitor.manipulatibilityEigenVectors[i] = val;
            }

            for (int i = 0; i < monitor.massEigenValues.Count; i++)
            {
                var val = (double)0;
                offset += xde_types.xde_double.deserialize(src, ref val, offset);
                monitor.massEigenValues[i] = val;
            }

            for (int i = 0; i < monitor.massEigenVectors.Count; i++)
            {
                var val = Vector3.zero;
                offset += xde_types.xde_vector3f.deserialize(src, ref val, offset);
                monitor.massEigenVectors[i] = val;
            }

            // The four scalar fields follow the lists and are deserialized straight into the
            // monitor's fields by ref.
            offset += xde_types.xde_double.deserialize(src, ref monitor.kineticEnergy, offset);
            offset += xde_types.xde_vector3f.deserialize(src, ref monitor.effectiveEffort, offset);
            offset += xde_types.xde_double.deserialize(src, ref monitor.effectiveMass, offset);
            offset += xde_types.xde_twistd.deserialize(src, ref monitor.toolFrameVelocity, offset);
            return offset - offset_init;
        }
    }
}
