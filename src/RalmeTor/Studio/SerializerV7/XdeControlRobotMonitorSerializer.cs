/*
 * Saves and restores the setup of an XdeControlRobotMonitor as a versioned record. The record
 * holds references to its model, body, tool frame and sensor frame as GameObject instance ids,
 * then the maxEffort, maxSpeed and maxEnergy limits. Size counts exactly what Serialize writes,
 * field by field. Deserialize reads the version and dispatches to DeserializeV1 for the current
 * layout, or to DeserializeV0 for an older one that stops after the tool frame id. Saved ids are
 * turned back into objects through SceneSerializer.oldUidToNewGO.
 */
using RalmeTor.Control;
using RalmeTor.Core;
using RalmeTor.Studio.SerializerV8;
using UnityEngine;

namespace RalmeTor.Studio.SerializerV7
{
    public class XdeControlRobotMonitorSerializer : ComponentSerializer<XdeControlRobotMonitor>
    {
        /// <summary>
        /// Must stay in step with Serialize: the same four ids, computed the same way, followed by
        /// the same three floats.
        /// </summary>
        public override int Size(XdeControlRobotMonitor monitor)
        {
            int size = 0;
            size += xde_types.xde_int.size(ref version);

            // A null or destroyed reference counts as -1, exactly as Serialize writes it.
            int model_uid = -1;
            if (monitor.model)
            {
                model_uid = monitor.model.gameObject.GetInstanceID();
            }
            size += xde_types.xde_int.size(ref model_uid);

            int body_uid = -1;
            if (monitor.body)
            {
                body_uid = monitor.body.gameObject.GetInstanceID();
            }
            size += xde_types.xde_int.size(ref body_uid);

            int toolFrame_uid = -1;
            if (monitor.toolFrame)
            {
                toolFrame_uid = monitor.toolFrame.gameObject.GetInstanceID();
            }
            size += xde_types.xde_int.size(ref toolFrame_uid);

            int sensorFrame_uid = -1;
            if (monitor.sensorFrame)
            {
                sensorFrame_uid = monitor.sensorFrame.gameObject.GetInstanceID();
            }
            size += xde_types.xde_int.size(ref sensorFrame_uid);

            size += xde_types.xde_float.size(ref monitor.maxEffort);
            size += xde_types.xde_float.size(ref monitor.maxSpeed);
            size += xde_types.xde_float.size(ref monitor.maxEnergy);
            return size;
        }

        /// <summary>
        /// This is the version Serialize stamps on every record. Readers for 0 and 1 both remain,
        /// so old saves still load.
        /// </summary>
        private static int version = 1;
        public override int Serialize(byte[] dest, XdeControlRobotMonitor monitor, int offset)
        {
            int offset_init = offset;

            offset += xde_types.xde_int.serialize(dest, version, offset);

            // Components and transforms alike are saved as the instance id of their GameObject.
            // The reader fetches the matching component or transform from the mapped GameObject.
            int model_uid = -1;
            if (monitor.model)
            {
                model_uid = monitor.model.gameObject.GetInstanceID();
            }
            offset += xde_types.xde_int.serialize(dest, model_uid, offset);

            int body_uid = -1;
            if (monitor.body)
            {
                body_uid = monitor.body.gameObject.GetInstanceID();
            }
            offset += xde_types.xde_int.serialize(dest, body_uid, offset);

            int toolFrame_uid = -1;
            if (monitor.toolFrame)
            {
                toolFrame_uid = monitor.toolFrame.gameObject.GetInstanceID();
            }
            offset += xde_types.xde_int.serialize(dest, toolFrame_uid, offset);

            int sensorFrame_uid = -1;
            if (monitor.sensorFrame)
            {
                sensorFrame_uid = monitor.sensorFrame.gameObject.GetInstanceID();
            }
            offset += xde_types.xde_int.serialize(dest, sensorFrame_uid, offset);

            offset += xde_types.xde_float.serialize(dest, monitor.maxEffort, offset);
            offset += xde_types.xde_float.serialize(dest, monitor.maxSpeed, offset);
            offset += xde_types.xde_float.serialize(dest, monitor.maxEnergy, offset);

            return offset - offset_init;
        }

        /// <summary>
        /// Returns the bytes consumed from src, with the version int included.
        /// </summary>
        public override int Deserialize(byte[] src, XdeControlRobotMonitor monitor, int offset)
        {
            int offset_init = offset;

            // This local shadows the static version field, so reading an old record leaves the
            // write version unchanged. Any version other than 0 or 1 is only logged, and the
            // returned count covers just the version int.
            int version = 0;
            offset += xde_types.xde_int.deserialize(src, ref version, offset);
            if (version == 1)
            {
                offset += DeserializeV1(src, monitor, offset);
            }
            else if (version == 0)
            {
                offset += DeserializeV0(src, monitor, offset);
            }
            else
            {
                Debug.LogError($"Cannot deserialize XdeControlRobotMonitor : version {version} not supported");
            }

            return offset - offset_init;
        }

        /// <summary>
        /// Reads the older layout, which holds only the model, body and tool frame ids.
        /// sensorFrame, maxEffort, maxSpeed and maxEnergy are absent, so they keep whatever values
        /// the monitor already has.
        /// </summary>
        private static int DeserializeV0(byte[] src, XdeControlRobotMonitor monitor, int offset)
        {
            int offset_init = offset;

            int model_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref model_uid, offset);
            // If the id has no entry in the map, the field is left as it was and a message is
            // logged. If the mapped GameObject lacks an XdeControlModel, GetComponent leaves model
            // null.
            if (SceneSerializer.oldUidToNewGO.ContainsKey(model_uid))
            {
                monitor.model = SceneSerializer.oldUidToNewGO[model_uid].GetComponent<XdeControlModel>();
            }
            else
            {
                Debug.Log($"There was a missing model reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }

            int body_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref body_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(body_uid))
            {
                monitor.body = SceneSerializer.oldUidToNewGO[body_uid].GetComponent<XdeRigidBody>();
            }
            else
            {
                Debug.Log($"There was a missing body reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }

            int toolFrame_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref toolFrame_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(toolFrame_uid))
            {
                // The tool frame is the mapped GameObject's transform, so no component lookup is
                // involved.
                monitor.toolFrame = SceneSerializer.oldUidToNewGO[toolFrame_uid].transform;
            }
            else
            {
                Debug.Log($"There was a missing frame reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }
            return offset - offset_init;
        }

        /// <summary>
        /// Reads the layout Serialize writes: the three ids of version 0, then the sensor frame id
        /// and the three limits. Reading continues past a missing id, so the offset stays aligned
        /// with the following fields.
        /// </summary>
        private static int DeserializeV1(byte[] src, XdeControlRobotMonitor monitor, int offset)
        {
            int offset_init = offset;

            int model_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref model_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(model_uid))
            {
                monitor.model = SceneSerializer.oldUidToNewGO[model_uid].GetComponent<XdeControlModel>();
            }
            else
            {
                Debug.Log($"There was a missing model reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }

            int body_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref body_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(body_uid))
            {
                monitor.body = SceneSerializer.oldUidToNewGO[body_uid].GetComponent<XdeRigidBody>();
            }
            else
            {
                Debug.Log($"There was a missing body reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }

            int toolFrame_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref toolFrame_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(toolFrame_uid))
            {
                monitor.toolFrame = SceneSerializer.oldUidToNewGO[toolFrame_uid].transform;
            }
            else
            {
                Debug.Log($"There was a missing frame reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }

            // The sensor frame is the one reference added in version 1. It is resolved like the
            // tool frame, to the mapped GameObject's transform.
            int sensorFrame_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref sensorFrame_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(sensorFrame_uid))
            {
                monitor.sensorFrame = SceneSerializer.oldUidToNewGO[sensorFrame_uid].transform;
            }
            else
            {
                Debug.Log($"There was a missing sensor reference when deserializing XdeControlRobotMonitor {monitor.name}");
            }

            // The limits are read directly into the monitor's fields, in the order maxEffort,
            // maxSpeed, maxEnergy.
            offset += xde_types.xde_float.deserialize(src, ref monitor.maxEffort, offset);
            offset += xde_types.xde_float.deserialize(src, ref monitor.maxSpeed, offset);
            offset += xde_types.xde_float.deserialize(src, ref monitor.maxEnergy, offset);
            return offset - offset_init;
        }
    }
}
