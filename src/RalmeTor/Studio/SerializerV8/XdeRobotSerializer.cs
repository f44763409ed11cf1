/*
 * Serializes XdeRobot into one flat array: the format version, the root body's component id and
 * the list of robot bodies. After these come the semantic layer's female slots, male slots and
 * runtime connections. Each list is written as its count followed by a fixed-size record for every
 * entry, so the header's element count grows linearly with the four list lengths. Size computes
 * the byte total in the same order that Serialize writes. DeserializeV0 rebuilds every array and
 * record object from the stored counts and replaces the robot's semantic layer with a new one. The
 * three methods must stay in step field by field.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;

namespace RalmeTor.Studio.SerializerV8
{
    public class XdeRobotSerializer : ComponentSerializer<XdeRobot>
    {
        /// <summary>
        /// Written first after the header; Deserialize reads only layout 0.
        /// </summary>
        static int version = 0;
        public override int Size(XdeRobot robot)
        {
            int size = 0;
            // robotBodies and all three semantic layer arrays must be non-null, since their
            // lengths are read before anything else.
            int nRobotBodies = robot.robotBodies.Length;
            int nFemaleSlots = robot.semanticLayer.femaleSlots.Length;
            int nMaleSlots = robot.semanticLayer.maleSlots.Length;
            int nConnections = robot.semanticLayer.runtimeConnections.Length;

            // The count is six fixed entries (version, root id, four counts) plus 5 per body, 3
            // per slot and 2 per connection. A robot with 2 bodies, 1 female slot, no male slots
            // and 1 connection gives 6 + 10 + 3 + 0 + 2 = 21.
            size += almedor.serialization.msgpack.xsm_headers.headerSize3(6 + nRobotBodies * 5 + nFemaleSlots * 3 + nMaleSlots * 3 + nConnections * 2);
            size += xde_types.xde_int.size(ref version);
            size += ComponentIdSerializer.Size(robot.root);

            size += xde_types.xde_int.size(ref nRobotBodies);
            for (int i = 0; i < nRobotBodies; i++) {
                // Each body record is its rigid body id, its segment string and the trimmed,
                // frozen and weldedJoint flags, which makes the 5 per body in the header count.
                size += ComponentIdSerializer.Size(robot.robotBodies[i].body);
                size += xde_types.xde_string.size(ref robot.robotBodies[i].segment);
                size += xde_types.xde_bool.size(ref robot.robotBodies[i].trimmed);
                size += xde_types.xde_bool.size(ref robot.robotBodies[i].frozen);
                size += xde_types.xde_bool.size(ref robot.robotBodies[i].weldedJoint);
            }


            size += xde_types.xde_int.size(ref nFemaleSlots);
            // Each slot record is name, position and supporting body id; female and male slots
            // share this 3-element layout.
            foreach (XdeRobot.Slot slot in robot.semanticLayer.femaleSlots) {
                size += xde_types.xde_string.size(ref slot.name);
                size += xde_types.xde_displacementf.size(ref slot.position);
                size += ComponentIdSerializer.Size(slot.support);
            }

            size += xde_types.xde_int.size(ref nMaleSlots);
            foreach (XdeRobot.Slot slot in robot.semanticLayer.maleSlots) {
                size += xde_types.xde_string.size(ref slot.name);
                size += xde_types.xde_displacementf.size(ref slot.position);
                size += ComponentIdSerializer.Size(slot.support);
            }

            size += xde_types.xde_int.size(ref nConnections);
            // Each connection record is the connector name and the child robot's id, giving 2
            // elements per connection.
            foreach (XdeRobot.RuntimeConnection conn in robot.semanticLayer.runtimeConnections) {
                size += xde_types.xde_string.size(ref conn.connectorName);
                size += ComponentIdSerializer.Size(conn.childRobot);
            }

            return size;
        }

        public override int Serialize(byte[] dest, XdeRobot robot, int offset)
        {
            int beginOffset = offset;

            int nRobotBodies = robot.robotBodies.Length;
            int nFemaleSlots = robot.semanticLayer.femaleSlots.Length;
            int nMaleSlots = robot.semanticLayer.maleSlots.Length;
            int nConnections = robot.semanticLayer.runtimeConnections.Length;
            // This must equal the count computed in Size for the same robot.
            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6 + nRobotBodies * 5 + nFemaleSlots * 3 + nMaleSlots * 3 + nConnections * 2, offset);

            offset += xde_types.xde_int.serialize(dest, version, offset);
            offset += ComponentIdSerializer.Serialize(dest, robot.root, offset);

            offset += xde_types.xde_int.serialize(dest, nRobotBodies, offset);
            for (int i = 0; i < nRobotBodies; i++) {
                // Body fields go out in the same order that Size counts them and DeserializeV0
                // reads them.
                offset += ComponentIdSerializer.Serialize(dest, robot.robotBodies[i].body, offset);
                offset += xde_types.xde_string.serialize(dest, robot.robotBodies[i].segment, offset);
                offset += xde_types.xde_bool.serialize(dest, robot.robotBodies[i].trimmed, offset);
                offset += xde_types.xde_bool.serialize(dest, robot.robotBodies[i].frozen, offset);
                offset += xde_types.xde_bool.serialize(dest, robot.robotBodies[i].weldedJoint, offset);
            }

            offset += xde_types.xde_int.serialize(dest, nFemaleSlots, offset);
            for (int i = 0; i < nFemaleSlots; i++) {
                offset += xde_types.xde_string.serialize(dest, robot.semanticLayer.femaleSlots[i].name, offset);
                offset += xde_types.xde_displacementf.serialize(dest, robot.semanticLayer.femaleSlots[i].position, offset);
                offset += ComponentIdSerializer.Serialize(dest, robot.semanticLayer.femaleSlots[i].support, offset);
            }


            offset += xde_types.xde_int.serialize(dest, nMaleSlots, offset);
            for (int i = 0; i < nMaleSlots; i++) {
                offset += xde_types.xde_string.serialize(dest, robot.semanticLayer.maleSlots[i].name, offset);
                offset += xde_types.xde_displacementf.serialize(dest, robot.semanticLayer.maleSlots[i].position, offset);
                offset += ComponentIdSerializer.Serialize(dest, robot.semanticLayer.maleSlots[i].support, offset);
            }

            offset += xde_types.xde_int.serialize(dest, nConnections, offset);
            for (int i = 0; i < nConnections; i++) {
                offset += xde_types.xde_string.serialize(dest, robot.semanticLayer.runtimeConnections[i].connectorName, offset);
                offset += ComponentIdSerializer.Serialize(dest, robot.semanticLayer.runtimeConnections[i].childRobot, offset);
            }

            return offset - beginOffset;
        }

        public override int Deserialize(byte[] src, XdeRobot value, int offset)
        {
            int beginOffset = offset;

            int arraySize = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref arraySize);

            int serVersion = -1;
            offset += xde_types.xde_int.deserialize(src, ref serVersion, offset);

            // Versions other than 0 are logged and skipped. Only the header and version bytes are
            // counted as consumed.
            if (serVersion == 0) {
                offset += DeserializeV0(src, value, offset);
            }
            else {
                Debug.LogError("Cannot deserialize XdeRobot : version " + serVersion + " not supported");
            }

            return offset - beginOffset;
        }

        static int DeserializeV0(byte[] src, XdeRobot robot, int offset)
        {
            int beginOffset = offset;

            // The type argument gives the component type each id is read as: XdeRigidBody for the
            // root, the body entries and the slot supports, and XdeRobot for connected child
            // robots.
            offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref robot.root, offset);

            int nRobotBodies = 0;
            offset += xde_types.xde_int.deserialize(src, ref nRobotBodies, offset);
            // Bodies are rebuilt from scratch with a new array of the stored length and a new
            // XdeRobotBody per entry, so previous entries are discarded.
            robot.robotBodies = new XdeRobot.XdeRobotBody[nRobotBodies];
            for (int i = 0; i < nRobotBodies; ++i) {
                robot.robotBodies[i] = new XdeRobot.XdeRobotBody();
                offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref robot.robotBodies[i].body, offset);
                offset += xde_types.xde_string.deserialize(src, ref robot.robotBodies[i].segment, offset);
                offset += xde_types.xde_bool.deserialize(src, ref robot.robotBodies[i].trimmed, offset);
                offset += xde_types.xde_bool.deserialize(src, ref robot.robotBodies[i].frozen, offset);
                offset += xde_types.xde_bool.deserialize(src, ref robot.robotBodies[i].weldedJoint, offset);
            }

            // A new semantic layer replaces the existing one before its arrays are filled, so
            // nothing from the previous layer survives.
            robot.semanticLayer = new XdeRobot.SemanticLayer();
            // nSlots is reused for the female count, the male count and then the connection count;
            // each is read just before its array is allocated.
            int nSlots = 0;
            offset += xde_types.xde_int.deserialize(src, ref nSlots, offset);
            robot.semanticLayer.femaleSlots = new XdeRobot.Slot[nSlots];
            for (int i = 0; i < nSlots; ++i) {
                robot.semanticLayer.femaleSlots[i] = new XdeRobot.Slot();
                offset += xde_types.xde_string.deserialize(src, ref robot.semanticLayer.femaleSlots[i].name, offset);
                offset += xde_types.xde_displacementf.deserialize(src, ref robot.semanticLayer.femaleSlots[i].position, offset);
                offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref robot.semanticLayer.femaleSlots[i].support, offset);
            }

            offset += xde_types.xde_int.deserialize(src, ref nSlots, offset);
            robot.semanticLayer.maleSlots = new XdeRobot.Slot[nSlots];
            for (int i = 0; i < nSlots; ++i) {
                robot.semanticLayer.maleSlots[i] = new XdeRobot.Slot();
                offset += xde_types.xde_string.deserialize(src, ref robot.semanticLayer.maleSlots[i].name, offset);
                offset += xde_types.xde_displacementf.deserialize(src, ref robot.semanticLayer.maleSlots[i].position, offset);
                offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref robot.semanticLayer.maleSlots[i].support, offset);
            }

            offset += xde_types.xde_int.deserialize(src, ref nSlots, offset);
            robot.semanticLayer.runtimeConnections = new XdeRobot.RuntimeConnection[nSlots];
            // The loop is bounded by the array length, which equals the connection count just
            // read.
            for (int i = 0; i < robot.semanticLayer.runtimeConnections.Length; ++i) {
                robot.semanticLayer.runtimeConnections[i] = new XdeRobot.RuntimeConnection();
                offset += xde_types.xde_string.deserialize(src, ref robot.semanticLayer.runtimeConnections[i].connectorName, offset);
                offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref robot.semanticLayer.runtimeConnections[i].childRobot, offset);
            }

            return offset - beginOffset;
        }
    }
}
