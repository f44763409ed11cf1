/*
 * Saves and restores the settings of an XdeControlRobotMonitor: the model, body and two frame
 * references; the effort, speed, energy, pressure, contact-area and default torque limits; and a
 * list of per-body maximum torques. Serialize writes the version 2 layout, and Size must count the
 * same fields in the same order. Deserialize reads the version and picks the matching reader, so
 * data in the version 0 and 1 layouts can be read too; the three readers differ in which fields
 * are present. Unlike XdeControlRobotMonitorRecorder, the torque list is rebuilt from a count
 * stored in the stream.
 */
using UnityEngine;

using xde_types;
using almedor.serialization.msgpack;

using RalmeTor.Control;
using RalmeTor.Core;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeControlRobotMonitorSerializer : ComponentSerializer<XdeControlRobotMonitor>
	{
        ///////////////////////
        /// LATEST VERSION ///
        //////////////////////
        private static int version = 2;

        //////////
        /// V2 ///
        //////////
        public override int Size(XdeControlRobotMonitor monitor)
		{
			int size = 0;
			int torques_size = monitor.maxTorques.Count;
			// Twelve fixed elements (version, four component ids, six floats and the torque count)
			// plus two per torque entry, one for the body id and one for the torque: 3 entries
			// give 12 + 2 * 3 = 18.
			size += xsm_headers.headerSize3(12 + 2 * torques_size);
			size += xde_int.size(ref version);
			size += ComponentIdSerializer.Size<XdeControlModel>(monitor.model);
			size += ComponentIdSerializer.Size<XdeRigidBody>(monitor.body);
			size += ComponentIdSerializer.Size<Transform>(monitor.toolFrame);
			size += ComponentIdSerializer.Size<Transform>(monitor.sensorFrame);
			size += xde_float.size(ref monitor.maxEffort);
			size += xde_float.size(ref monitor.maxSpeed);
			size += xde_float.size(ref monitor.maxEnergy);
			size += xde_float.size(ref monitor.maxPressure);
			size += xde_float.size(ref monitor.contactArea);
			size += xde_float.size(ref monitor.defaultMaxTorque);

			// The entry count is also written as its own int, and the readers use that value
			// rather than the array header to know how many pairs follow.
			size += xde_int.size(ref torques_size);
			for (int i = 0; i < torques_size; i++)
            {
				size += ComponentIdSerializer.Size<XdeRigidBody>(monitor.maxTorques[i].body);
				size += xde_double.size(ref monitor.maxTorques[i].torque);
			}

			return size;
		}

		public override int Serialize(byte[] dest, XdeControlRobotMonitor monitor, int offset)
		{
			int start = offset;
			int torques_size = monitor.maxTorques.Count;
			offset += xsm_headers.serializeArrayHeader(dest, 12 + 2 * torques_size, offset);
			offset += xde_int.serialize(dest, version, offset);
			offset += ComponentIdSerializer.Serialize<XdeControlModel>(dest, monitor.model, offset);
			offset += ComponentIdSerializer.Serialize<XdeRigidBody>(dest, monitor.body, offset);
			offset += ComponentIdSerializer.Serialize<Transform>(dest, monitor.toolFrame, offset);
			offset += ComponentIdSerializer.Serialize<Transform>(dest, monitor.sensorFrame, offset);
			offset += xde_float.serialize(dest, monitor.maxEffort, offset);
			offset += xde_float.serialize(dest, monitor.maxSpeed, offset);
			offset += xde_float.serialize(dest, monitor.maxEnergy, offset);
			offset += xde_float.serialize(dest, monitor.maxPressure, offset);
			offset += xde_float.serialize(dest, monitor.contactArea, offset);
			offset += xde_float.serialize(dest, monitor.defaultMaxTorque, offset);

			offset += xde_int.serialize(dest, torques_size, offset);
			for (int i = 0; i < torques_size; i++)
			{
				offset += ComponentIdSerializer.Serialize<XdeRigidBody>(dest, monitor.maxTorques[i].body, offset);
				offset += xde_double.serialize(dest, monitor.maxTorques[i].torque, offset);
			}

			return offset - start;
		}

		public override int Deserialize(byte[] src, XdeControlRobotMonitor monitor, int offset)
		{
			int start = offset;
			int ssize = 0;
			// ssize is read but not used; each reader knows its own field list from the version.
			offset += xsm_headers.deserializeArrayHeader(src, offset, ref ssize);
			int version = 0;
			offset += xde_int.deserialize(src, ref version, offset);
			if (version == 0)
			{
				offset += DeserializeV0(src, monitor, offset);
			}
			else if (version == 1)
			{
				offset += DeserializeV1(src, monitor, offset);
			}
			else if (version == 2)
			{
				offset += DeserializeV2(src, monitor, offset);
			}
			else
			{
				// Unknown versions are logged and leave the monitor unchanged, consuming only the
				// header and version.
				Debug.LogError("Cannot deserialize XdeControlRobotMonitor : version " + version + " not supported");
			}
			return offset - start;
		}

		/// <summary>
		/// Version 0 layout: the component references and the effort, speed and energy limits only.
		/// The pressure, contact area, default torque and torque list keep whatever values the
		/// monitor already has.
		/// </summary>
		private static int DeserializeV0(byte[] src, XdeControlRobotMonitor monitor, int offset)
		{
			int start = offset;
			offset += ComponentIdSerializer.Deserialize<XdeControlModel>(src, ref monitor.model, offset);
			offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref monitor.body, offset);
			offset += ComponentIdSerializer.Deserialize<Transform>(src, ref monitor.toolFrame, offset);
			offset += ComponentIdSerializer.Deserialize<Transform>(src, ref monitor.sensorFrame, offset);
			offset += xde_float.deserialize(src, ref monitor.maxEffort, offset);
			offset += xde_float.deserialize(src, ref monitor.maxSpeed, offset);
			offset += xde_float.deserialize(src, ref monitor.maxEnergy, offset);
			// A monitor loaded from version 0 also gets an XdeControlRobotMonitorExporter if its
			// GameObject has none, pointed at this monitor with a sampling period of 0.05; an
			// existing exporter is left as it is.
			if (monitor.gameObject.GetComponent<XdeControlRobotMonitorExporter>() == null)
			{
				XdeControlRobotMonitorExporter exporter = monitor.gameObject.AddComponent<XdeControlRobotMonitorExporter>();
				exporter.monitor = monitor;
				exporter.samplingPeriod = 0.05;
			}

			return offset - start;
		}
		/// <summary>
		/// Version 1 layout: version 0 plus the default maximum torque and the per-body torque
		/// list, but without pressure or contact area, which keep their current values. No exporter
		/// is added.
		/// </summary>
		private static int DeserializeV1(byte[] src, XdeControlRobotMonitor monitor, int offset)
        {
			int start = offset;
			offset += ComponentIdSerializer.Deserialize<XdeControlModel>(src, ref monitor.model, offset);
			offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref monitor.body, offset);
			offset += ComponentIdSerializer.Deserialize<Transform>(src, ref monitor.toolFrame, offset);
			offset += ComponentIdSerializer.Deserialize<Transform>(src, ref monitor.sensorFrame, offset);
			offset += xde_float.deserialize(src, ref monitor.maxEffort, offset);
			offset += xde_float.deserialize(src, ref monitor.maxSpeed, offset);
			offset += xde_float.deserialize(src, ref monitor.maxEnergy, offset);
			offset += xde_float.deserialize(src, ref monitor.defaultMaxTorque, offset);

			int torques_size = 0;
			offset += xde_int.deserialize(src, ref torques_size, offset);
			// The list is cleared and rebuilt from the stream, so its previous entries never
			// survive a load.
			monitor.maxTorques.Clear();
			for (int i = 0; i < torques_size; i++)
            {
				XdeRigidBody rb = null;
				// The body id is resolved to an XdeRigidBody in a fresh local before each pair is
				// added.
				offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref rb, offset);

				double maxTorque = 0.0;
				offset += xde_double.deserialize(src, ref maxTorque, offset);

				monitor.maxTorques.Add(new XdeControlRobotMonitor.PairRBDouble(rb, maxTorque));
			}

			return offset - start;
		}
		/// <summary>
		/// Current layout, the exact mirror of Serialize: pressure and contact area sit between the
		/// energy limit and the default torque.
		/// </summary>
		private static int DeserializeV2(byte[] src, XdeControlRobotMonitor monitor, int offset)
        {
			int start = offset;
			offset += ComponentIdSerializer.Deserialize<XdeControlModel>(src, ref monitor.model, offset);
			offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref monitor.body, offset);
			offset += ComponentIdSerializer.Deserialize<Transform>(src, ref monitor.toolFrame, offset);
			offset += ComponentIdSerializer.Deserialize<Transform>(src, ref monitor.sensorFrame, offset);
			offset += xde_float.deserialize(src, ref monitor.maxEffort, offset);
			offset += xde_float.deserialize(src, ref monitor.maxSpeed, offset);
			offset += xde_float.deserialize(src, ref monitor.maxEnergy, offset);
			offset += xde_float.deserialize(src, ref monitor.maxPressure, offset);
			offset += xde_float.deserialize(src, ref monitor.contactArea, offset);
			offset += xde_float.deserialize(src, ref monitor.defaultMaxTorque, offset);

			int torques_size = 0;
			offset += xde_int.deserialize(src, ref torques_size, offset);
			monitor.maxTorques.Clear();
			for (int i = 0; i < torques_size; i++)
			{
				XdeRigidBody rb = null;
				offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref rb, offset);

				double maxTorque = 0.0;
				offset += xde_double.deserialize(src, ref maxTorque, offset);

				monitor.maxTorques.Add(new XdeControlRobotMonitor.PairRBDouble(rb, maxTorque));
			}

			return offset - start;
		}
	}

}
