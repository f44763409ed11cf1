/*
 * Saves and restores an XdeRobotSimpleController as one byte record. The record holds a version
 * int, the instance IDs of the GameObjects behind its core and gripper XdeRobot references (-1
 * when null), and the connectAtStartup flag. Size gives the byte count that Serialize writes at a
 * given offset; both return lengths, not offsets. Deserialize branches on
 * GameObjectSerializer.deserializedVersion, and DeserializeV60 maps the stored IDs back through
 * SceneSerializer.oldUidToNewGO, so the referenced objects must be registered there first.
 */
using xde_types;
using UnityEngine;
using RalmeTor.Studio.SerializerV8;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Studio;

namespace RalmeTor.Studio.SerializerV6
{
    public class XdeRobotSimpleControllerSerializer : ComponentSerializer<XdeRobotSimpleController>
    {
        /// <summary>
        /// Record format version; the readers accept only 0. It is a field so it can be passed by
        /// ref to xde_int.size.
        /// </summary>
        static int version = 0;

        public override int Size(XdeRobotSimpleController robot)
        {
            int size = 0;
            size += xde_int.size(ref version);

            // References become instance IDs, or -1 for null, the same way Serialize writes them.
            // They sit in locals because xde_int.size takes its argument by ref.
            int core = robot.core != null ? robot.core.gameObject.GetInstanceID() : -1;
            int gripper = robot.gripper != null ? robot.gripper.gameObject.GetInstanceID() : -1;

            size += xde_int.size(ref core);
            size += xde_int.size(ref gripper);
            size += xde_bool.size(ref robot.connectAtStartup);

            return size;
        }

        public override int Serialize(byte[] dest, XdeRobotSimpleController cont, int offset)
        {
            int start = offset;

            offset += xde_int.serialize(dest, version, offset);

            offset += xde_int.serialize(dest, cont.core != null ? cont.core.gameObject.GetInstanceID() : -1, offset);
            offset += xde_int.serialize(dest, cont.gripper != null ? cont.gripper.gameObject.GetInstanceID() : -1, offset);

            // The flag closes the record, so readers take it after both IDs.
            offset += xde_bool.serialize(dest, cont.connectAtStartup, offset);

            return offset - start;
        }

        public override int Deserialize(byte[] src, XdeRobotSimpleController value, int offset)
        {
            // A deserializedVersion of 0 selects the layout with an extra leading int; any other
            // value selects the version-first layout.
            if (GameObjectSerializer.deserializedVersion == 0)
            {
                return DeserializeV0(src, value, offset);
            }
            else
            {
                return DeserializeV1(src, value, offset);
            }
        }

        public static int DeserializeV0(byte[] src, XdeRobotSimpleController value, int offset)
        {
            int start = offset;

            int uid = -1;
            // This leading int exists only in this layout and is read and discarded.
            offset += xde_int.deserialize(src, ref uid, offset);

            int version = -1;
            offset += xde_int.deserialize(src, ref version, offset);

            // For any version other than 0, only the error is logged. The controller keeps its
            // current values, and only the two ints are counted as consumed.
            if (version == 0)
            {
                offset += DeserializeV60(src, value, offset);
            }
            else
            {
                Debug.LogError("Cannot deserialize XdeRobotSimpleController : version " + version + " not supported");
            }

            return offset - start;
        }

        public static int DeserializeV1(byte[] src, XdeRobotSimpleController value, int offset)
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
                Debug.LogError("Cannot deserialize XdeRobotSimpleController : version " + version + " not supported");
            }

            return offset - start;
        }

        static int DeserializeV60(byte[] src, XdeRobotSimpleController cont, int offset)
        {
            int start = offset;

            var uid = -1;
            offset += xde_int.deserialize(src, ref uid, offset);
            // core is assigned only for an ID that is not -1 and is found in the map; otherwise
            // core keeps its current value.
            if (uid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(uid))
            {
                cont.core = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRobot>();
            }
            // uid is reused, so this read replaces the core's ID with the gripper's ID.
            offset += xde_int.deserialize(src, ref uid, offset);
            if (uid != -1 && SceneSerializer.oldUidToNewGO.ContainsKey(uid))
            {
                cont.gripper = SceneSerializer.oldUidToNewGO[uid].GetComponent<XdeRobot>();
            }

            bool cal = false;
            // The flag is read last, matching the order Serialize wrote it, and then copied into
            // connectAtStartup.
            offset += xde_bool.deserialize(src, ref cal, offset);
            cont.connectAtStartup = cal;

            return offset - start;
        }
    }
}
