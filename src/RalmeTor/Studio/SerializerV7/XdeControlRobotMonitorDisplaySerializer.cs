/*
 * Saves and restores an XdeControlRobotMonitorDisplay as a versioned byte record: a version int,
 * the monitor reference as a GameObject instance id, six display flags, six scales and nine
 * colours. Size and Serialize walk the same fields in the same order, and Size's total must equal
 * the bytes Serialize writes into dest. Deserialize reads the version and hands the rest to
 * DeserializeV1 for the current layout or to DeserializeV0 for an older one, resolving saved ids
 * through SceneSerializer.oldUidToNewGO. The V0 path also deletes three indicator objects and adds
 * an XdeControlRobotMonitorComplement to the display's GameObject.
 */
using RalmeTor.Control;
using RalmeTor.Core;
using RalmeTor.Studio.SerializerV8;
using System;
using UnityEngine;

namespace RalmeTor.Studio.SerializerV7 {
    public class XdeControlRobotMonitorDisplaySerializer : ComponentSerializer<XdeControlRobotMonitorDisplay> {

        /// <summary>
        /// Returns the byte count of the record Serialize would write, computed field by field with
        /// the same helpers. Any field added to Serialize must be added here in the same place, or
        /// the buffer size and the write length disagree.
        /// </summary>
        public override int Size(XdeControlRobotMonitorDisplay display) {
            int size = 0;
            size += xde_types.xde_int.size(ref version);

            // A missing or destroyed monitor tests false under Unity's object comparison, so -1 is
            // used in place of an id, as Serialize does.
            int monitor_uid = -1;
            if(display.monitor)
                monitor_uid = display.monitor.gameObject.GetInstanceID();
            size += xde_types.xde_int.size(ref monitor_uid);

            size += xde_types.xde_bool.size(ref display.manipDisplay);
            size += xde_types.xde_bool.size(ref display.massDisplay);
            size += xde_types.xde_bool.size(ref display.effortDisplay);
            size += xde_types.xde_bool.size(ref display.projectedMassDisplay);
            size += xde_types.xde_bool.size(ref display.kineticEnergyDisplay);
            size += xde_types.xde_bool.size(ref display.toolFrameVelocityDisplay);

            size += xde_types.xde_float.size(ref display.manipScale);
            size += xde_types.xde_float.size(ref display.massScale);
            size += xde_types.xde_float.size(ref display.effortScale);
            size += xde_types.xde_float.size(ref display.projectedMassScale);
            size += xde_types.xde_float.size(ref display.kineticEnergyScale);
            size += xde_types.xde_float.size(ref display.toolFrameVelocityScale);

            // Colours go through MeshSerializer in a fixed order: first the four manip, mass and
            // effort colours, then the five projected-mass, energy and speed colours.
            // DeserializeV1 reads them back in this exact order.
            size += MeshSerializer.Size(display.manipColor);
            size += MeshSerializer.Size(display.massColor);
            size += MeshSerializer.Size(display.effortSafetyColor);
            size += MeshSerializer.Size(display.effortDangerousColor);

            size += MeshSerializer.Size(display.projectedMassColor);
            size += MeshSerializer.Size(display.energySafetyColor);
            size += MeshSerializer.Size(display.energyDangerousColor);
            size += MeshSerializer.Size(display.speedSafetyColor);
            size += MeshSerializer.Size(display.speedDangerousColor);
            return size;
        }

        /// <summary>
        /// This is the version Serialize writes. Deserialize still reads layout 0, so raising this
        /// number needs a new DeserializeVn branch while the older ones are kept.
        /// </summary>
        static int version = 1;
        public override int Serialize(byte[] dest, XdeControlRobotMonitorDisplay display, int offset) {
            int offset_init = offset;

            offset += xde_types.xde_int.serialize(dest, version, offset);

            // The monitor is saved as the instance id of its GameObject, not of the component.
            // Readers map that id to the new GameObject and fetch the XdeControlRobotMonitor from
            // it.
            int monitor_uid = -1;
            if (display.monitor)
                monitor_uid = display.monitor.gameObject.GetInstanceID();
            offset += xde_types.xde_int.serialize(dest, monitor_uid, offset);

            offset += xde_types.xde_bool.serialize(dest, display.manipDisplay, offset);
            offset += xde_types.xde_bool.serialize(dest, display.massDisplay, offset);
            offset += xde_types.xde_bool.serialize(dest, display.effortDisplay, offset);
            offset += xde_types.xde_bool.serialize(dest, display.projectedMassDisplay, offset);
            offset += xde_types.xde_bool.serialize(dest, display.kineticEnergyDisplay, offset);
            offset += xde_types.xde_bool.serialize(dest, display.toolFrameVelocityDisplay, offset);

            offset += xde_types.xde_float.serialize(dest, display.manipScale, offset);
            offset += xde_types.xde_float.serialize(dest, display.massScale, offset);
            offset += xde_types.xde_float.serialize(dest, display.effortScale, offset);
            offset += xde_types.xde_float.serialize(dest, display.projectedMassScale, offset);
            offset += xde_types.xde_float.serialize(dest, display.kineticEnergyScale, offset);
            offset += xde_types.xde_float.serialize(dest, display.toolFrameVelocityScale, offset);

            offset += MeshSerializer.Serialize(dest, display.manipColor, offset);
            offset += MeshSerializer.Serialize(dest, display.massColor, offset);
            offset += MeshSerializer.Serialize(dest, display.effortSafetyColor, offset);
            offset += MeshSerializer.Serialize(dest, display.effortDangerousColor, offset);

            offset += MeshSerializer.Serialize(dest, display.projectedMassColor, offset);
            offset += MeshSerializer.Serialize(dest, display.energySafetyColor, offset);
            offset += MeshSerializer.Serialize(dest, display.energyDangerousColor, offset);
            offset += MeshSerializer.Serialize(dest, display.speedSafetyColor, offset);
            offset += MeshSerializer.Serialize(dest, display.speedDangerousColor, offset);

            return offset - offset_init;
        }


        /// <summary>
        /// Returns the number of bytes consumed from src starting at offset: the version int plus
        /// whatever the chosen reader consumed.
        /// </summary>
        public override int Deserialize(byte[] src, XdeControlRobotMonitorDisplay display, int offset) {
            int offset_init = offset;

            // This local shadows the static version field, so reading an old record never changes
            // the version Serialize writes.
            int version = 0;
            offset += xde_types.xde_int.deserialize(src, ref version, offset);
            if(version == 1)
            {
                offset += DeserializeV1(src, display, offset);
            }
            else if(version == 0)
            {
                offset += DeserializeV0(src, display, offset);
            }
            else
            {
                // An unknown version is only logged. The display keeps its current values, and the
                // returned count covers just the version int.
                Debug.LogError($"Cannot deserialize XdeControlRobotMonitorDisplay : version {version} not supported");
            }

            return offset - offset_init;
        }

        /// <summary>
        /// Reads the older layout: the monitor id, three indicator ids resolved to MeshRenderers,
        /// three flags and two scales. The projected-mass, kinetic-energy and tool-frame-velocity
        /// fields, manipScale and all the colours are not in this layout, so they keep their
        /// current values.
        /// </summary>
        private static int DeserializeV0(byte[] src, XdeControlRobotMonitorDisplay display, int offset)
        {
            int offset_init = offset;

            int monitor_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref monitor_uid, offset);
            // A uid with no entry in the map leaves display.monitor as it was and only logs a
            // message. Reading continues, so the following offsets stay aligned.
            if (SceneSerializer.oldUidToNewGO.ContainsKey(monitor_uid))
            {
                display.monitor = SceneSerializer.oldUidToNewGO[monitor_uid].GetComponent<XdeControlRobotMonitor>();
            }
            else
            {
                Debug.Log($"There was a missing monitor reference when deserializing XdeControlRobotMonitorDisplay {display.name}");
            }

            // The three indicator ids are read and resolved onto manipIndicator, massIndicator and
            // effortIndicator. GetComponent gives null when the mapped GameObject has no
            // MeshRenderer.
            int manip_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref manip_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(manip_uid))
            {
                display.manipIndicator = SceneSerializer.oldUidToNewGO[manip_uid].GetComponent<MeshRenderer>();
            }
            else
            {
                Debug.Log($"There was a missing manip reference when deserializing XdeControlRobotMonitorDisplay {display.name}");
            }

            int mass_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref mass_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(mass_uid))
            {
                display.massIndicator = SceneSerializer.oldUidToNewGO[mass_uid].GetComponent<MeshRenderer>();
            }
            else
            {
                Debug.Log($"There was a missing mass reference when deserializing XdeControlRobotMonitorDisplay {display.name}");
            }

            int effort_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref effort_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(effort_uid))
            {
                display.effortIndicator = SceneSerializer.oldUidToNewGO[effort_uid].GetComponent<MeshRenderer>();
            }
            else
            {
                Debug.Log($"There was a missing effort reference when deserializing XdeControlRobotMonitorDisplay {display.name}");
            }

            offset += xde_types.xde_bool.deserialize(src, ref display.manipDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.massDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.effortDisplay, offset);

            // Only massScale and effortScale are stored in this layout, in that order; there is no
            // manipScale here.
            offset += xde_types.xde_float.deserialize(src, ref display.massScale, offset);
            offset += xde_types.xde_float.deserialize(src, ref display.effortScale, offset);

            // Once all fields are read, each indicator that resolved has its whole GameObject
            // removed at once with DestroyImmediate. As a result, the restored scene no longer
            // holds these objects.
            if (display.manipIndicator)
            {
                UnityEngine.Object.DestroyImmediate(display.manipIndicator.gameObject);
            }
            if (display.massIndicator)
            {
                UnityEngine.Object.DestroyImmediate(display.massIndicator.gameObject);
            }
            if (display.effortIndicator)
            {
                UnityEngine.Object.DestroyImmediate(display.effortIndicator.gameObject);
            }
            // A V0 record ends by adding an XdeControlRobotMonitorComplement to the display's
            // GameObject. The added component gets no data here, since nothing of it is read from
            // src.
            display.gameObject.AddComponent<XdeControlRobotMonitorComplement>();
            return offset - offset_init;
        }

        /// <summary>
        /// Reads the current layout written by Serialize, field for field after the version:
        /// monitor id, six flags, six scales, nine colours. Any change to Serialize's order must be
        /// mirrored here.
        /// </summary>
        private static int DeserializeV1(byte[] src, XdeControlRobotMonitorDisplay display, int offset)
        {
            int offset_init = offset;

            int monitor_uid = -1;
            offset += xde_types.xde_int.deserialize(src, ref monitor_uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(monitor_uid))
            {
                display.monitor = SceneSerializer.oldUidToNewGO[monitor_uid].GetComponent<XdeControlRobotMonitor>();
            }
            else
            {
                Debug.Log($"There was a missing monitor reference when deserializing XdeControlRobotMonitorDisplay {display.name}");
            }

            // Flags and scales come in the same order as the display features they belong to:
            // manip, mass, effort, projected mass, kinetic energy, tool frame velocity.
            offset += xde_types.xde_bool.deserialize(src, ref display.manipDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.massDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.effortDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.projectedMassDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.kineticEnergyDisplay, offset);
            offset += xde_types.xde_bool.deserialize(src, ref display.toolFrameVelocityDisplay, offset);

            offset += xde_types.xde_float.deserialize(src, ref display.manipScale, offset);
            offset += xde_types.xde_float.deserialize(src, ref display.massScale, offset);
            offset += xde_types.xde_float.deserialize(src, ref display.effortScale, offset);
            offset += xde_types.xde_float.deserialize(src, ref display.projectedMassScale, offset);
            offset += xde_types.xde_float.deserialize(src, ref display.kineticEnergyScale, offset);
            offset += xde_types.xde_float.deserialize(src, ref display.toolFrameVelocityScale, offset);

            // Colours are passed by ref so MeshSerializer.Deserialize can assign the display
            // fields directly.
            offset += MeshSerializer.Deserialize(src, ref display.manipColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.massColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.effortSafetyColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.effortDangerousColor, offset);

            offset += MeshSerializer.Deserialize(src, ref display.projectedMassColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.energySafetyColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.energyDangerousColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.speedSafetyColor, offset);
            offset += MeshSerializer.Deserialize(src, ref display.speedDangerousColor, offset);

            return offset - offset_init;
        }
    }
}
