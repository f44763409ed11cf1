/*
 * Saves and restores an XdeRobot as one byte record: its root rigid body reference, its array of
 * robot bodies, and its semantic layer. Each robot body carries a segment name, three flags and
 * initial joint positions, and the semantic layer holds female slots, male slots and runtime
 * connections. Each array is written as an int count followed by its entries, and object
 * references become GameObject instance IDs, with -1 for null. Size sums the encoded sizes for
 * buffer allocation, and Serialize writes at a caller-given offset and returns the bytes written.
 * Deserialize chooses the outer layout from GameObjectSerializer.deserializedVersion, then
 * DeserializeV60 rebuilds every array and resolves IDs through SceneSerializer.oldUidToNewGO.
 */
using xde_types;
using UnityEngine;
using RalmeTor.Studio.SerializerV8;
using System;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Studio;

namespace RalmeTor.Studio.SerializerV6
{
    public class XdeRobotSerializer : ComponentSerializer<XdeRobot>
    {
        /// <summary>
        /// Record format version; the readers accept only 0. It is kept in a field so it can be
        /// passed by ref to xde_int.size.
        /// </summary>
        static int version = 0;

        public override int Size(XdeRobot robot)
        {
            int size = 0;

            size += xde_int.size(ref version);

            //unity root
            int uid = robot.root != null ? robot.root.gameObject.GetInstanceID() : -1;
            size += xde_int.size(ref uid);

            //robotbodies
            int nRobotBodies = robot.robotBodies.Length;
            size += xde_int.size(ref nRobotBodies);
            for (int i = 0; i < robot.robotBodies.Length; i++)
            {
                // uid is reused for each body's ID, replacing the root's ID computed above.
                uid = robot.robotBodies[i].body != null ? robot.robotBodies[i].body.gameObject.GetInstanceID() : -1;

                size += xde_int.size(ref uid);
                size += xde_string.size(ref robot.robotBodies[i].segment);
                // One bool size stands for three bools. Serialize writes trimmed, frozen and
                // weldedJoint back to back, so the size of trimmed times 3 covers all of them.
                size += xde_bool.size(ref robot.robotBodies[i].trimmed) * 3;

                // A null initialPosition counts as zero DOFs, matching Serialize, which then
                // writes 0 and no doubles. On load such a body comes back with an empty array, not
                // null.
                int nDof = robot.robotBodies[i].initialPosition != null ? robot.robotBodies[i].initialPosition.Length : 0;
                size += xde_int.size(ref nDof);
                for (int j = 0; j < nDof; j++)
                {
                    size += xde_double.size(ref robot.robotBodies[i].initialPosition[j]);
                }
            }

            //female slots
            int count = robot.semanticLayer.femaleSlots.Length;
            size += xde_int.size(ref count);
            // Each slot adds its name, its xde_displacementf position and its support's instance
            // ID (-1 when there is no support).
            foreach (var item in robot.semanticLayer.femaleSlots)
            {
                size += xde_string.size(ref item.name);
                size += xde_displacementf.size(ref item.position);
                int supportUid = item.support != null ? item.support.gameObject.GetInstanceID() : -1;
                size += xde_int.size(ref supportUid);
            }
            //male slots
            count = robot.semanticLayer.maleSlots.Length;
            size += xde_int.size(ref count);
            foreach (var item in robot.semanticLayer.maleSlots)
            {
                size += xde_string.size(ref item.name);
                size += xde_displacementf.size(ref item.position);
                int supportUid = item.support != null ? item.support.gameObject.GetInstanceID() : -1;
                size += xde_int.size(ref supportUid);
            }
            //runtimeConenctions
            count = robot.semanticLayer.maleSlots.Length;
            size += xde_int.size(ref count);
            // Each runtime connection adds its connector name and the instance ID of its child
            // robot's GameObject.
            foreach (var item in robot.semanticLayer.runtimeConnections)
            {
                size += xde_string.size(ref item.connectorName);
                int childRobotUid = item.childRobot != null ? item.childRobot.gameObject.GetInstanceID() : -1;
                size += xde_int.size(ref childRobotUid);
            }

            return size;
        }

        public override int Serialize(byte[] dest, XdeRobot robot, int offset)
        {
            int start = offset;

            offset += xde_int.serialize(dest, version, offset);

            //unity root
            offset += xde_int.serialize(dest, robot.root != null ? robot.root.gameObject.GetInstanceID() : -1, offset);
            //robotbodies
            offset += xde_int.serialize(dest, robot.robotBodies.Length, offset);
            // Example: two bodies, where the first has three DOFs. The record holds count 2, then
            // for body 0 its ID, segment, trimmed, frozen, weldedJoint, the int 3 and three
            // doubles, then body 1 in the same pattern.
            for (int i = 0; i < robot.robotBodies.Length; i++)
            {
                offset += xde_int.serialize(dest, robot.robotBodies[i].body != null ? robot.robotBodies[i].body.gameObject.GetInstanceID() : -1, offset);
                offset += xde_string.serialize(dest, robot.robotBodies[i].segment, offset);
                // The three flags go in this fixed order, and DeserializeV60 reads them back in
                // the same order.
                offset += xde_bool.serialize(dest, robot.robotBodies[i].trimmed, offset);
                offset += xde_bool.serialize(dest, robot.robotBodies[i].frozen, offset);
                offset += xde_bool.serialize(dest, robot.robotBodies[i].weldedJoint, offset);
                int nDof = robot.robotBodies[i].initialPosition != null ? robot.robotBodies[i].initialPosition.Length : 0;
                offset += xde_int.serialize(dest, nDof, offset);
                for (int j = 0; j < nDof; j++)
                {
                    offset += xde_double.serialize(dest, robot.robotBodies[i].initialPosition[j], offset);
                }
            }
            //female slots
            offset += xde_int.serialize(dest, robot.semanticLayer.femaleSlots.Length, offset);
            // Slots are written in array order, and the loader rebuilds them at the same indexes.
            for (int i = 0; i < robot.semanticLayer.femaleSlots.Length; i++)
            {
                offset += xde_string.serialize(dest, robot.semanticLayer.femaleSlots[i].name, offset);
                offset += xde_displacementf.serialize(dest, robot.semanticLayer.femaleSlots[i].position, offset);
                offset += xde_int.serialize(dest, robot.semanticLayer.femaleSlots[i].support != null ? robot.semanticLayer.femaleSlots[i].support.gameObject.GetInstanceID() : -1, offset);

            }
            //male slots
            offset += xde_int.serialize(dest, robot.semanticLayer.maleSlots.Length, offset);
            for (int i = 0; i < robot.semanticLayer.maleSlots.Length; i++)
            {
                offset += xde_string.serialize(dest, robot.semanticLayer.maleSlots[i].name, offset);
                offset += xde_displacementf.serialize(dest, robot.semanticLayer.maleSlots[i].position, offset);
                offset += xde_int.serialize(dest, robot.semanticLayer.maleSlots[i].support != null ? robot.semanticLayer.maleSlots[i].support.gameObject.GetInstanceID() : -1, offset);
            }
            //runtimeConnections
            offset += xde_int.serialize(dest, robot.semanticLayer.runtimeConnections.Length, offset);
            // Connections come last in the record, each as a connector name followed by the child
            // robot's ID.
            for (int i = 0; i < robot.semanticLayer.runtimeConnections.Length; i++)
            {
                offset += xde_string.serialize(dest, robot.semanticLayer.runtimeConnections[i].connectorName, offset);
                offset += xde_int.serialize(dest, robot.semanticLayer.runtimeConnections[i].childRobot != null ? robot.semanticLayer.runtimeConnections[i].childRobot.gameObject.GetInstanceID() : -1, offset);
            }

            return offset - start;
        }

        public override int Deserialize(byte[] src, XdeRobot value, int offset)
        {
            // deserializedVersion is shared loader state. A value of 0 selects the layout with an
            // extra int before the version.
            if (GameObjectSerializer.deserializedVersion == 0)
            {
                return DeserializeV0(src, value, offset);
            }
            else
            {
                return DeserializeV1(src, value, offset);
            }
        }

        public static int DeserializeV0(byte[] src, XdeRobot value, int offset)
        {
            int start = offset;

            // This leading int exists only in this layout and is read and discarded.
            int uid = -1;
            offset += xde_int.deserialize(src, ref uid, offset);

            int version = -1;
            offset += xde_int.deserialize(src, ref version, offset);

            // For any version other than 0, only the error is logged. The bytes of the two ints
            // are returned, and the robot's payload is left unread.
            if (version == 0)
            {
                offset += DeserializeV60(src, value, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize XdeRobot : version " + version + " not supported");
            }

            return offset - start;
        }

        public static int DeserializeV1(byte[] src, XdeRobot value, int offset)
        {
            int start = offset;
            int version = -1;
            offset += xde_int.deserialize(src, ref version, offset);

            if (version == 0)
            {
                offset += DeserializeV60(src, value, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize XdeRobot : version " + version + " not supported");
            }

            return offset - start;
        }

        /// <summary>
        /// Replaces rather than merges: robotBodies, semanticLayer and each of its three arrays are
        /// newly allocated from counts in the stream. ID lookups here make no separate check for
        /// -1; an ID is resolved only if oldUidToNewGO has it as a key. When the root ID is not
        /// found, robot.root keeps its prior value.
        /// </summary>
        static int DeserializeV60(byte[] src, XdeRobot robot, int offset)
        {
            int start = offset;

            int uid = -1;
            //unity root
            offset += xde_int.deserialize(src, ref uid, offset);
            if (SceneSerializer.oldUidToNewGO.ContainsKey(uid))
            {
                robot.root = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRigidBody>();
            }



            //robotbodies
            int nRobotBodies = 0;
            offset += xde_int.deserialize(src, ref nRobotBodies, offset);
            // The stream count sizes the array. Each entry is created fresh before its fields are
            // read into it by ref.
            robot.robotBodies = new XdeRobot.XdeRobotBody[nRobotBodies];
            for (int i = 0; i < nRobotBodies; i++)
            {
                uid = -1;
                robot.robotBodies[i] = new XdeRobot.XdeRobotBody();
                offset += xde_int.deserialize(src, ref uid, offset);
                if (SceneSerializer.oldUidToNewGO.ContainsKey(uid))
                {
                    GameObject go = SceneSerializer.oldUidToNewGO[uid];
                    robot.robotBodies[i].body = go.GetComponent<XdeRigidBody>();
                }
                offset += xde_string.deserialize(src, ref robot.robotBodies[i].segment, offset);
                offset += xde_bool.deserialize(src, ref robot.robotBodies[i].trimmed, offset);
                offset += xde_bool.deserialize(src, ref robot.robotBodies[i].frozen, offset);
                offset += xde_bool.deserialize(src, ref robot.robotBodies[i].weldedJoint, offset);
                int nDof = 0;
                offset += xde_int.deserialize(src, ref nDof, offset);
                // The array is allocated for every body, so a body saved with a null
                // initialPosition loads with a zero-length one.
                robot.robotBodies[i].initialPosition = new double[nDof];
                for (int j = 0; j < nDof; j++)
                {
                    offset += xde_double.deserialize(src, ref robot.robotBodies[i].initialPosition[j], offset);
                }
            }

            // A fresh SemanticLayer replaces the existing one before any slot array is filled.
            robot.semanticLayer = new XdeRobot.SemanticLayer();
            //female slots
            int count = 0;
            offset += xde_int.deserialize(src, ref count, offset);
            robot.semanticLayer.femaleSlots = new XdeRobot.Slot[count];
            for (int i = 0; i < count; i++)
            {
                robot.semanticLayer.femaleSlots[i] = new XdeRobot.Slot();
                offset += xde_string.deserialize(src, ref robot.semanticLayer.femaleSlots[i].name, offset);
                offset += xde_displacementf.deserialize(src, ref robot.semanticLayer.femaleSlots[i].position, offset);
                // When SceneSerializer.Version is 7.0 or higher, the position just read is passed
                // to SceneSerializer.SwapDisplacement. Lower versions keep the position as read.
                if (SceneSerializer.Version >= 7.0f)
                {
                    SceneSerializer.SwapDisplacement(ref robot.semanticLayer.femaleSlots[i].position);
                }

                uid = -1;
                offset += xde_int.deserialize(src, ref uid, offset);
                if (SceneSerializer.oldUidToNewGO.ContainsKey(uid))
                {
                    robot.semanticLayer.femaleSlots[i].support = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRigidBody>();
                }
            }
            //male slots
            offset += xde_int.deserialize(src, ref count, offset);
            // count is reused, so this read replaces the female slot count with the male slot
            // count.
            robot.semanticLayer.maleSlots = new XdeRobot.Slot[count];
            for (int i = 0; i < count; i++)
            {
                robot.semanticLayer.maleSlots[i] = new XdeRobot.Slot();
                offset += xde_string.deserialize(src, ref robot.semanticLayer.maleSlots[i].name, offset);
                offset += xde_displacementf.deserialize(src, ref robot.semanticLayer.maleSlots[i].position, offset);
                // Male slot positions get the same version check as female slots.
                if (SceneSerializer.Version >= 7.0f)
                {
                    SceneSerializer.SwapDisplacement(ref robot.semanticLayer.maleSlots[i].position);
                }

                uid = -1;
                offset += xde_int.deserialize(src, ref uid, offset);
                if (SceneSerializer.oldUidToNewGO.ContainsKey(uid))
                {
                    robot.semanticLayer.maleSlots[i].support = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRigidBody>();
                }

            }
            //runtimeConnections
            offset += xde_int.deserialize(src, ref count, offset);
            // The loop bound uses the new array's length, which equals the count just read.
            robot.semanticLayer.runtimeConnections = new XdeRobot.RuntimeConnection[count];
            for (int i = 0; i < robot.semanticLayer.runtimeConnections.Length; i++)
            {
                robot.semanticLayer.runtimeConnections[i] = new XdeRobot.RuntimeConnection();
                offset += xde_string.deserialize(src, ref robot.semanticLayer.runtimeConnections[i].connectorName, offset);
                uid = -1;
                offset += xde_int.deserialize(src, ref uid, offset);
                if (SceneSerializer.oldUidToNewGO.ContainsKey(uid))
                {
                    // childRobot resolves to the XdeRobot on the mapped GameObject, so a
                    // connection points at a robot rather than a rigid body.
                    robot.semanticLayer.runtimeConnections[i].childRobot = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRobot>();
                }
            }

            return offset - start;
        }
    }
}
