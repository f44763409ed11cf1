/*
 * Writes and reads a manipulator complement as a flat run of xde values: a version int, then the
 * fields in one fixed order. Size adds up the byte length of each value, Serialize writes them at
 * an offset, and Deserialize reads them back into an existing component; each returns the number
 * of bytes it covers, so callers can move on to the next value. The robot link is the only field
 * stored by identity rather than by value, and it is turned back into a reference through the map
 * SceneSerializer keeps of loaded objects.
 */
using UnityEngine;
using xde_types;

namespace RalmeTor.Studio
{
    /// <summary>
    /// A manipulator's complement after a version: its type, description, camera, the robot it
    /// drives (the instance id saved, -1 for none, resolved through SceneSerializer.oldUidToNewGO
    /// on load), claw angles, buttons and trigger. Field order must match across Size, Serialize
    /// and Deserialize.
    /// </summary>
    public class XdeManipulatorComplementSerializer : SerializerV8.ComponentSerializer<XdeManipulatorComplement>
    {
        /// <summary>
        /// This is the only layout written, and Deserialize rejects any other number.
        /// </summary>
        static int version = 0;

        /// <summary>
        /// Gives the instance id of the robot's GameObject rather than of the Transform held;
        /// Deserialize takes the transform of the GameObject found under that id.
        /// </summary>
        static int Robot(XdeManipulatorComplement c) => c.robotConfiguration == null ? -1 : c.robotConfiguration.gameObject.GetInstanceID();

        /// <summary>
        /// Goes through the same values as Serialize, so its result equals the number of bytes
        /// Serialize writes for the same component.
        /// </summary>
        public override int Size(XdeManipulatorComplement c)
        {
            // The enums and the robot id are copied into int locals because the size calls take a
            // ref argument of type int; description and the plain int and float fields are passed
            // by ref directly.
            int type = (int)c.type, cameraType = (int)c.cameraType, cameraFrame = (int)c.cameraFrame, robot = Robot(c);
            return xde_int.size(ref version) + xde_int.size(ref type) + xde_string.size(ref c.description)
                 + xde_int.size(ref cameraType) + xde_int.size(ref c.cameraIndex) + xde_int.size(ref cameraFrame)
                 + xde_int.size(ref robot) + xde_float.size(ref c.closeAngle) + xde_float.size(ref c.openAngle)
                 + xde_int.size(ref c.positiveRotationButton) + xde_int.size(ref c.negativeRotationButton)
                 + xde_int.size(ref c.triggerSource) + xde_int.size(ref c.triggerIndex);
        }

        public override int Serialize(byte[] dest, XdeManipulatorComplement c, int offset)
        {
            int initialOffset = offset;
            offset += xde_int.serialize(dest, version, offset);
            offset += xde_int.serialize(dest, (int)c.type, offset);
            offset += xde_string.serialize(dest, c.description, offset);
            offset += xde_int.serialize(dest, (int)c.cameraType, offset);
            offset += xde_int.serialize(dest, c.cameraIndex, offset);
            offset += xde_int.serialize(dest, (int)c.cameraFrame, offset);
            offset += xde_int.serialize(dest, Robot(c), offset);
            offset += xde_float.serialize(dest, c.closeAngle, offset);
            offset += xde_float.serialize(dest, c.openAngle, offset);
            offset += xde_int.serialize(dest, c.positiveRotationButton, offset);
            offset += xde_int.serialize(dest, c.negativeRotationButton, offset);
            offset += xde_int.serialize(dest, c.triggerSource, offset);
            offset += xde_int.serialize(dest, c.triggerIndex, offset);
            // Returns the number of bytes written, not the new offset.
            return offset - initialOffset;
        }

        public override int Deserialize(byte[] src, XdeManipulatorComplement c, int offset)
        {
            int initialOffset = offset;
            int loadedVersion = 0, type = 0, cameraType = 0, cameraFrame = 0, robot = -1;
            offset += xde_int.deserialize(src, ref loadedVersion, offset);
            // Any other version leaves c untouched and reports only the version's bytes as read.
            if (loadedVersion != 0)
            {
                Debug.LogError("Cannot deserialize XdeManipulatorComplement : version " + loadedVersion + " not supported");
                return offset - initialOffset;
            }
            offset += xde_int.deserialize(src, ref type, offset);
            // An int with no named MANIPULATOR_TYPE member still casts, so the field can end up
            // holding a value outside the enum's names.
            c.type = (ManipulatorManager.MANIPULATOR_TYPE)type;
            offset += xde_string.deserialize(src, ref c.description, offset);
            offset += xde_int.deserialize(src, ref cameraType, offset);
            c.cameraType = (XdeManipulatorComplement.CAMERA_TYPE)cameraType;
            offset += xde_int.deserialize(src, ref c.cameraIndex, offset);
            offset += xde_int.deserialize(src, ref cameraFrame, offset);
            c.cameraFrame = (XdeManipulatorComplement.CAMERA_FRAME)cameraFrame;
            offset += xde_int.deserialize(src, ref robot, offset);
            // An id that is not in the map leaves robotConfiguration as it was rather than
            // clearing it.
            if (SceneSerializer.oldUidToNewGO.ContainsKey(robot))
                c.robotConfiguration = SceneSerializer.oldUidToNewGO[robot].transform;
            offset += xde_float.deserialize(src, ref c.closeAngle, offset);
            offset += xde_float.deserialize(src, ref c.openAngle, offset);
            offset += xde_int.deserialize(src, ref c.positiveRotationButton, offset);
            offset += xde_int.deserialize(src, ref c.negativeRotationButton, offset);
            offset += xde_int.deserialize(src, ref c.triggerSource, offset);
            offset += xde_int.deserialize(src, ref c.triggerIndex, offset);
            return offset - initialOffset;
        }
    }
}

namespace RalmeTor.Studio.SerializerV7
{
    /// <summary>V7 scene files hold the manipulator complement in the same layout.</summary>
    public class XdeManipulatorComplementSerializer : Studio.XdeManipulatorComplementSerializer { }
}
