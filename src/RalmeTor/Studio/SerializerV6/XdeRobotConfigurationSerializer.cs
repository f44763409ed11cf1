/*
 * Saves and restores an XdeRobotConfiguration component as a flat byte record. The record holds an
 * int format version, then the instance IDs of the GameObjects behind the target rigid body and
 * the gripper support (-1 when either is null), then the segment name and six doubles. Size
 * returns the byte count, and Serialize fills the buffer with the same fields in the same order;
 * each returns a length so the caller can advance its own offset. On load, Deserialize picks the
 * outer layout from GameObjectSerializer.deserializedVersion. DeserializeV60 then maps the stored
 * IDs to new objects through SceneSerializer.oldUidToNewGO, so that map must already hold the
 * scene's GameObjects.
 */
using xde_types;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;

namespace RalmeTor.Studio.SerializerV6
{
    public class XdeRobotConfigurationSerializer : RalmeTor.Studio.SerializerV8.ComponentSerializer<RalmeTor.Studio.XdeRobotConfiguration>
    {
        /// <summary>
        /// Format version written at the head of every record; both readers accept only 0. It is a
        /// field and not a literal because xde_int.size takes its argument by ref.
        /// </summary>
        static int version = 0;

        public override int Size(XdeRobotConfiguration robot)
        {
            int size = 0;
            size += xde_int.size(ref version);

            // References are reduced to the referenced GameObject's instance ID, or -1 for null,
            // exactly as Serialize writes them. They go into locals because the size helpers need
            // something passed by ref.
            int targetUid = robot.target != null ? robot.target.gameObject.GetInstanceID() : -1;
            int gripperSupportUid = robot.gripperSupport != null ? robot.gripperSupport.gameObject.GetInstanceID() : -1;
            size += xde_int.size(ref targetUid);
            size += xde_int.size(ref gripperSupportUid);
            size += xde_string.size(ref robot.segmentName);
            size += xde_double.size(ref robot.kt);
            size += xde_double.size(ref robot.kr);
            size += xde_double.size(ref robot.bt);
            size += xde_double.size(ref robot.br);
            size += xde_double.size(ref robot.forceFactor);
            size += xde_double.size(ref robot.speedFactor);
            return size;
        }

        /// <summary>
        /// Writes the fields in the order Size counted them, starting at offset, so dest must hold
        /// at least offset plus Size(conf) bytes. It returns the number of bytes written, not the
        /// new offset.
        /// </summary>
        public override int Serialize(byte[] dest, XdeRobotConfiguration conf, int offset)
        {
            int start = offset;

            offset += xde_int.serialize(dest, version, offset);

            offset += xde_int.serialize(dest, conf.target != null ? conf.target.gameObject.GetInstanceID() : -1, offset);
            offset += xde_int.serialize(dest, conf.gripperSupport != null ? conf.gripperSupport.gameObject.GetInstanceID() : -1, offset);
            offset += xde_string.serialize(dest, conf.segmentName, offset);
            offset += xde_double.serialize(dest, conf.kt, offset);
            offset += xde_double.serialize(dest, conf.kr, offset);
            offset += xde_double.serialize(dest, conf.bt, offset);
            offset += xde_double.serialize(dest, conf.br, offset);
            offset += xde_double.serialize(dest, conf.forceFactor, offset);
            offset += xde_double.serialize(dest, conf.speedFactor, offset);

            return offset - start;
        }

        public override int Deserialize(byte[] src, XdeRobotConfiguration value, int offset)
        {
            // deserializedVersion is shared state read from the GameObject loader. A value of 0
            // selects the layout that has an extra int ahead of the version.
            if (GameObjectSerializer.deserializedVersion == 0)
            {
                return DeserializeV0(src, value, offset);
            }
            else
            {
                return DeserializeV1(src, value, offset);
            }
        }

        public static int DeserializeV0(byte[] src, XdeRobotConfiguration value, int offset)
        {
            int start = offset;

            // This leading int exists only in this layout. It is read only to step past it, then
            // dropped.
            int uid = -1;
            offset += xde_int.deserialize(src, ref uid, offset);

            int version = -1;
            offset += xde_int.deserialize(src, ref version, offset);

            // For any version other than 0, only the error is logged. The method returns just the
            // bytes of the two ints it read, the payload stays unread, and the component keeps its
            // current values.
            if (version == 0)
            {
                offset += DeserializeV60(src, value, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize XdeRobotConfiguration : version " + version + " not supported");
            }

            return offset - start;
        }

        public static int DeserializeV1(byte[] src, XdeRobotConfiguration value, int offset)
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
                Debug.LogError("Cannot deserialize XdeRobotConfiguration : version " + version + " not supported");
            }

            return offset - start;
        }

        /// <summary>
        /// Payload reader shared by both layouts. A reference is assigned only when the ID is not
        /// -1 and is a key in oldUidToNewGO; otherwise the field keeps whatever it held. Unity's
        /// GetComponent gives null if the mapped GameObject lacks that component.
        /// </summary>
        static int DeserializeV60(byte[] src, XdeRobotConfiguration conf, int offset)
        {
            int start = offset;

            var uid = -1;
            offset += xde_int.deserialize(src, ref uid, offset);
            if (uid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(uid))
            {
                conf.target = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRigidBody>();
            }
            // uid is reused, so this read overwrites the target's ID with the gripper support's
            // ID.
            offset += xde_int.deserialize(src, ref uid, offset);
            if (uid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(uid))
            {
                conf.gripperSupport = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRobot>();
            }
            // The remaining fields are read in exactly the order Serialize wrote them. Any change
            // to one side must be mirrored in the other and in Size.
            offset += xde_string.deserialize(src, ref conf.segmentName, offset);
            offset += xde_double.deserialize(src, ref conf.kt, offset);
            offset += xde_double.deserialize(src, ref conf.kr, offset);
            offset += xde_double.deserialize(src, ref conf.bt, offset);
            offset += xde_double.deserialize(src, ref conf.br, offset);
            offset += xde_double.deserialize(src, ref conf.forceFactor, offset);
            offset += xde_double.deserialize(src, ref conf.speedFactor, offset);

            return offset - start;
        }
    }
}
